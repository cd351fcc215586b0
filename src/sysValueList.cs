/*
 * Keeps an ordered list of keyed sysValue fields and offers typed add, set and get helpers over
 * it, plus grouping by an integer group number and JSON export and import. Every key lookup is a
 * linear scan that stops at the first matching key, so when duplicates exist the earliest one
 * wins. AddField appends only when the key is absent, and SetField writes into an existing field
 * or falls back to AddField. The typed getters return a default for a missing key. Group 0 fields
 * are left alone by DisableGroupObject and included with every group by GetGroupValueListAll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//============================================================================================================
[System.Serializable]
public class sysValueList {
    //------------------------------------------------------------------------------------------------------------
    [SerializeField]
    private List<sysValue> m_Fields = new List<sysValue>();


    //============================================================================================================
    public sysValueList() {
    }

    /// <summary>
    /// Stores the given list itself rather than copying it, so changes made through this object or
    /// through the caller's reference show up in both; GetGroupValueList relies on this to wrap a
    /// freshly built list.
    /// </summary>
    public sysValueList(List<sysValue> array) {
        m_Fields = array;
    }

    /// <summary>
    /// Appends into the empty list created by the field initializer; List.AddRange throws
    /// ArgumentNullException if array is null.
    /// </summary>
    public sysValueList(sysValue[] array) {
        m_Fields.AddRange(array);
    }

    public sysValueList(IList json) {
        // Import returns before clearing when json is null or has no elements, so the new list
        // then stays empty.
        Import(json);
    }

    public sysValueList(sysJson json) {
        Import(json);
    }


    //============================================================================================================
    public List<sysValue> list {
        // Returns the live backing list, so adding or removing through it changes this object
        // directly.
        get { return m_Fields; }
    }

    public int Count {
        // Counts every entry, including duplicate keys and fields with empty keys.
        get { return m_Fields.Count; }
    }

    //------------------------------------------------------------------------------------------------------------
    public sysValue[] ToArray() {
        // Returns a new array, so later adds and removes do not change it, though the sysValue
        // objects inside are the same instances.
        return m_Fields.ToArray();
    }

    //------------------------------------------------------------------------------------------------------------
    public void Initialize() {
        // Resets each field in place and removes none, so Count is unchanged.
        for ( int i = 0; i < m_Fields.Count; ++i ) {
            m_Fields[i].Reset();
        }
    }

    public void Release() {
    }

    /// <summary>
    /// Does the same as Initialize: fields are reset but kept, so use RemoveField to shrink the
    /// list.
    /// </summary>
    public void Clear() {
        for ( int i = 0; i < m_Fields.Count; ++i ) {
            m_Fields[i].Reset();
        }
    }


    public void RemoveField( sysValue value ) {
        // Removes the first element List.Remove finds equal to value; nothing happens when value
        // is not in the list.
        m_Fields.Remove( value );
    }

    public void RemoveField( string key ) {
        // Only the first field with this key is removed, so duplicates added through NewField or
        // Add remain. A missing key leaves the list unchanged.
        int index = m_Fields.FindIndex( ( sysValue o ) => {
            return o.key == key;
        } );
        if ( index != -1 ) {
            m_Fields.RemoveAt( index );
        }
    }

    //------------------------------------------------------------------------------------------------------------
    public sysValue NewField( sysValue value ) {
        // Appends without checking for an existing key, so this can create duplicates that
        // GetField hides behind the earliest one.
        m_Fields.Add( value );
        return value;
    }

    public sysValue NewField( sysValue.Type type, string key ) {
        sysValue field = new sysValue( type, key );
        m_Fields.Add( field );
        return field;
    }

    //------------------------------------------------------------------------------------------------------------
    public void Add( sysValueList list ) {
        // Appends the other list's sysValue instances themselves, in order, with no key check;
        // both lists then hold the same objects, so a change through one shows in the other.
        sysValue[] vs = list.ToArray();
        if ( vs != null ) {
            for ( int i = 0; i < vs.Length; ++i ) {
                m_Fields.Add( vs[i] );
            }
        }
    }

    public sysValue AddField( sysValue value ) {
        // Returns the field that already has value.key, or null when none existed and a new
        // sysValue built from value was appended. Callers that want the new field must call
        // GetField afterwards.
        sysValue f = GetField( value.key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( value ) );
        }
        return f;
    }

    public sysValue AddField( sysValue.Type type, string key ) {
        // An existing field of any type with this key is returned as is, and no field of the
        // requested type is made.
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( type, key ) );
        }
        return f;
    }

    public sysValue AddField( sysValue.Type type, string key, GameObject obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }


    public sysValue AddField( string key, bool obj ) {
        // Like every AddField overload, an existing value is left untouched: AddField("hp", 5)
        // when hp already holds 3 returns that field still holding 3.
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, int obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, float obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, string obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, Vector2 obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, Vector3 obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, Vector4 obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, GameObject obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    public sysValue AddField( string key, UILabel obj ) {
        sysValue f = GetField( key );
        if ( f == null ) {
            m_Fields.Add( new sysValue( key, obj ) );
        }
        return f;
    }

    //------------------------------------------------------------------------------------------------------------
    public void SetField( string key, bool value ) {
        // Overwrites only the bool member of the first field with this key; a missing key appends
        // a new field through AddField. For a non-empty key, SetField therefore never adds a
        // second field under the same key.
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_bool = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, int value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_int = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, float value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_float = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, string value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_string = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, Vector2 value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_Vector2 = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, Vector3 value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_Vector3 = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, Vector4 value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_Vector4 = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, GameObject value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_GameObject = value;
        } else {
            AddField( key, value );
        }
    }

    public void SetField( string key, UILabel value ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            field.v_UILabel = value;
        } else {
            AddField( key, value );
        }
    }

    //------------------------------------------------------------------------------------------------------------
    public GameObject SetActive( string key, bool sw ) {
        // Only fields typed GameObject, UILabel or UIButton qualify, and all three are switched
        // through v_GameObject. Returns the toggled object, or null when the key is missing, the
        // type does not qualify or no object is stored.
        sysValue field = GetField( key );
        if ( field != null ) {
            if ( field.type == sysValue.Type.GameObject ||
                 field.type == sysValue.Type.UILabel ||
                 field.type == sysValue.Type.UIButton ) {
                GameObject obj = field.v_GameObject;
                if ( obj != null ) {
                    obj.SetActive( sw );
                    return obj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Also writes label into the object's UILabel component when it has one; an object without
    /// that component is still toggled and returned.
    /// </summary>
    public GameObject SetActive( string key, bool sw, string label ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            if ( field.type == sysValue.Type.GameObject ||
                 field.type == sysValue.Type.UILabel ||
                 field.type == sysValue.Type.UIButton ) {
                GameObject obj = field.v_GameObject;
                if ( obj != null ) {
                    obj.SetActive( sw );
                    UILabel label2 = obj.GetComponent<UILabel>();
                    if ( label2 != null ) {
                        label2.text = label;
                    }
                    return obj;
                }
            }
        }
        return null;
    }

    //------------------------------------------------------------------------------------------------------------
    public sysValue GetField( string key ) {
        // A null or empty key returns null without scanning, so fields stored under an empty key
        // can't be reached here.
        if ( !string.IsNullOrEmpty( key ) ) {
            return m_Fields.Find( ( sysValue o ) => {
                return o.key == key;
            } );
        }
        return null;
    }

    public bool TryGetField( string key, out sysValue field ) {
        // Same search as GetField; field is set to null on every path that returns false.
        if ( !string.IsNullOrEmpty( key ) ) {
            field = m_Fields.Find( ( sysValue o ) => {
                return o.key == key;
            } );
            if ( field != null ) {
                return true;
            }
        }
        field = null;
        return false;
    }


    /// <summary>
    /// The ref overloads always assign result, so a missing key overwrites the caller's variable
    /// with the default: GetField("flag", ref b) with no such field sets b to false.
    /// </summary>
    public void GetField( string key, ref bool result ) {
        result = GetFieldBool( key );
    }

    public void GetField( string key, ref bool result, bool defaultValue ) {
        result = GetFieldBool( key, defaultValue );
    }

    public bool GetFieldBool( string key ) {
        return GetFieldBool( key, false );
    }

    /// <summary>
    /// Reads v_bool with no type check; the default is returned only when no field has this key.
    /// </summary>
    public bool GetFieldBool( string key, bool defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_bool;
        }
        return defaultValue;
    }


    public void GetField( string key, ref int result ) {
        result = GetFieldInt( key );
    }

    public void GetField( string key, ref int result, int defaultValue ) {
        result = GetFieldInt( key, defaultValue );
    }

    public int GetFieldInt( string key ) {
        return GetFieldInt( key, 0 );
    }

    public int GetFieldInt( string key, int defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_int;
        }
        return defaultValue;
    }


    public void GetField( string key, ref float result ) {
        // Passes 0.0f directly instead of going through the one-argument GetFieldFloat, with the
        // same result.
        result = GetFieldFloat( key, 0.0f );
    }

    public void GetField( string key, ref float result, float defaultValue ) {
        result = GetFieldFloat( key, defaultValue );
    }

    public float GetFieldFloat( string key ) {
        return GetFieldFloat( key, 0.0f );
    }

    public float GetFieldFloat( string key, float defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_float;
        }
        return defaultValue;
    }


    public void GetField( string key, ref string result ) {
        result = GetFieldString( key );
    }

    public void GetField( string key, ref string result, string defaultValue ) {
        result = GetFieldString( key, defaultValue );
    }

    public string GetFieldString( string key ) {
        return GetFieldString( key, string.Empty );
    }

    /// <summary>
    /// A missing key yields defaultValue, which is string.Empty, not null, through the one-argument
    /// overload.
    /// </summary>
    public string GetFieldString( string key, string defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_string;
        }
        return defaultValue;
    }


    public void GetField( string key, ref Vector2 result ) {
        result = GetFieldVector2( key );
    }

    public void GetField( string key, ref Vector2 result, Vector2 defaultValue ) {
        result = GetFieldVector2( key, defaultValue );
    }

    public Vector2 GetFieldVector2( string key ) {
        return GetFieldVector2( key, Vector2.zero );
    }

    public Vector2 GetFieldVector2( string key, Vector2 defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_Vector2;
        }
        return defaultValue;
    }


    public void GetField( string key, ref Vector3 result ) {
        result = GetFieldVector3( key );
    }

    public void GetField( string key, ref Vector3 result, Vector3 defaultValue ) {
        result = GetFieldVector3( key, defaultValue );
    }

    public Vector3 GetFieldVector3( string key ) {
        return GetFieldVector3( key, Vector3.zero );
    }

    public Vector3 GetFieldVector3( string key, Vector3 defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_Vector3;
        }
        return defaultValue;
    }


    public void GetField( string key, ref Vector4 result ) {
        result = GetFieldVector4( key );
    }

    public void GetField( string key, ref Vector4 result, Vector4 defaultValue ) {
        result = GetFieldVector4( key, defaultValue );
    }

    public Vector4 GetFieldVector4( string key ) {
        return GetFieldVector4( key, Vector4.zero );
    }

    public Vector4 GetFieldVector4( string key, Vector4 defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_Vector4;
        }
        return defaultValue;
    }


    public void GetField( string key, ref GameObject result ) {
        result = GetFieldGameObject( key );
    }

    public void GetField( string key, ref GameObject result, GameObject defaultValue ) {
        result = GetFieldGameObject( key, defaultValue );
    }

    public GameObject GetFieldGameObject( string key ) {
        return GetFieldGameObject( key, null );
    }

    /// <summary>
    /// The default applies only when the key is absent; an existing field whose object is null
    /// still returns null.
    /// </summary>
    public GameObject GetFieldGameObject( string key, GameObject defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_GameObject;
        }
        return defaultValue;
    }


    public void GetField( string key, ref UILabel result ) {
        result = GetFieldUILabel( key );
    }

    public void GetField( string key, ref UILabel result, UILabel defaultValue ) {
        result = GetFieldUILabel( key, defaultValue );
    }

    public UILabel GetFieldUILabel( string key ) {
        return GetFieldUILabel( key, null );
    }

    public UILabel GetFieldUILabel( string key, UILabel defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_UILabel;
        }
        return defaultValue;
    }


    public void GetField( string key, ref UIButton result ) {
        result = GetFieldUIButton( key );
    }

    public void GetField( string key, ref UIButton result, UIButton defaultValue ) {
        result = GetFieldUIButton( key, defaultValue );
    }

    public UIButton GetFieldUIButton( string key ) {
        return GetFieldUIButton( key, null );
    }

    /// <summary>
    /// This class has no AddField or SetField overload for UIButton, so such fields enter through
    /// NewField, Add or Import.
    /// </summary>
    public UIButton GetFieldUIButton( string key, UIButton defaultValue ) {
        sysValue field = GetField( key );
        if ( field != null ) {
            return field.v_UIButton;
        }
        return defaultValue;
    }


    public bool HasField( string key ) {
        // Unlike GetField, this has no empty-key guard, so null or empty keys are compared
        // directly against stored keys.
        return !( m_Fields.FindIndex( ( sysValue o ) => {
            return o.key == key;
        } ) == -1 );
    }


    //------------------------------------------------------------------------------------------------------------
    public bool IsGroup() {
        // True as soon as any field has a nonzero group; an empty list gives false.
        for ( int i = 0; i < list.Count; ++i ) {
            if ( list[i].group != 0 ) {
                return true;
            }
        }
        return false;
    }

    public List<Group> GetGroupList() {
        // Buckets fields by group number, including group 0, keeping list order inside each
        // bucket, then sorts the buckets by ascending index. Fields f0 to f3 with groups 2, 0, 2,
        // 1 give buckets 0:[f1], 1:[f3] and 2:[f0, f2].
        List<Group> groupList = new List<Group>();
        for ( int i = 0; i < list.Count; ++i ) {
            // The lambda runs synchronously inside Find, so capturing the loop variable i reads
            // the current element.
            Group group = groupList.Find( ( Group g ) => { return ( g.index == list[i].group ); } );
            if ( group == null ) {
                group = new Group();
                group.index = list[i].group;
                group.list.Add( list[i] );
                groupList.Add( group );
            } else {
                group.list.Add( list[i] );
            }
        }
        // Group indices are unique after bucketing, so the order is fully determined even though
        // List.Sort is not stable.
        groupList.Sort( ( Group p1, Group p2 ) => { return p1.index.CompareTo( p2.index ); } );
        return groupList;
    }

    public sysValueList GetGroupValueList( int group ) {
        // Wraps a new list holding the same sysValue instances whose group equals the argument, so
        // edits to those fields show here too; passing 0 picks only group 0 fields.
        List<sysValue> groupList = new List<sysValue>();
        for ( int i = 0; i < list.Count; ++i ) {
            if ( list[i].group == group ) {
                groupList.Add( list[i] );
            }
        }
        return new sysValueList( groupList );
    }

    public sysValueList GetGroupValueListAll( int group ) {
        // Adds group 0 fields alongside the requested group and keeps the original order: with
        // groups 2, 0, 2, 1, asking for group 1 returns the fields at positions 1 and 3.
        List<sysValue> groupList = new List<sysValue>();
        for ( int i = 0; i < list.Count; ++i ) {
            if ( list[i].group == 0 || list[i].group == group ) {
                groupList.Add( list[i] );
            }
        }
        return new sysValueList( groupList );
    }

    public void DisableGroupObject() {
        // Hides the objects of every field with a nonzero group and leaves group 0 objects as they
        // are; calling EnableGroupObject afterwards then shows one group among the grouped ones.
        for ( int i = 0, max = m_Fields.Count; i < max; ++i ) {
            sysValue field = m_Fields[i];
            if ( field.group != 0 ) {
                if ( field.type == sysValue.Type.GameObject ||
                     field.type == sysValue.Type.UILabel ||
                     field.type == sysValue.Type.UIButton ) {
                    GameObject obj = m_Fields[i].v_GameObject;
                    if ( obj != null ) {
                        obj.SetActive( false );
                    }
                }
            }
        }
    }

    public void EnableGroupObjectAll() {
        // Activates every qualifying object whatever its group, including group 0.
        for ( int i = 0, max = m_Fields.Count; i < max; ++i ) {
            sysValue field = m_Fields[i];
            if ( field.type == sysValue.Type.GameObject ||
                 field.type == sysValue.Type.UILabel ||
                 field.type == sysValue.Type.UIButton ) {
                GameObject obj = m_Fields[i].v_GameObject;
                if ( obj != null ) {
                    obj.SetActive( true );
                }
            }
        }
    }

    public void EnableGroupObject( int group ) {
        // Only activates, so objects of other groups keep whatever state they had; switching
        // groups needs DisableGroupObject first.
        for ( int i = 0, max = m_Fields.Count; i < max; ++i ) {
            sysValue field = m_Fields[i];
            if ( field.group == group ) {
                if ( field.type == sysValue.Type.GameObject ||
                     field.type == sysValue.Type.UILabel ||
                     field.type == sysValue.Type.UIButton ) {
                    GameObject obj = m_Fields[i].v_GameObject;
                    if ( obj != null ) {
                        obj.SetActive( true );
                    }
                }
            }
        }
    }

    //------------------------------------------------------------------------------------------------------------
    public sysJson Export() {
        // Produces a JSON array with one entry per non-null field, in list order; an empty list
        // yields an empty array.
        sysJson json = new sysJson( sysJson.Type.ARRAY );
        for ( int i = 0; i < m_Fields.Count; ++i ) {
            sysValue field = m_Fields[i];
            if ( field != null ) {
                json.Add( field.Export() );
            }
        }
        return json;
    }

    public bool Import( IList json ) {
        // Returns false and keeps the current fields when json is null or empty; otherwise the
        // existing fields are discarded before rebuilding.
        if ( json == null || json.Count == 0 ) { return false; }

        m_Fields.Clear();
        for ( int i = 0; i < json.Count; ++i ) {
            // Each element must be an IDictionary; any other non-null element makes the cast throw
            // InvalidCastException after the old fields were cleared and earlier elements already
            // added.
            m_Fields.Add( new sysValue( (IDictionary)json[i] ) );
        }
        return true;
    }

    public bool Import( sysJson json ) {
        if ( json == null || json.count == 0 ) { return false; }

        m_Fields.Clear();
        sysJson[] jsons = json.ToArray();
        // Guards against ToArray giving back null, even though json.count was already checked as
        // nonzero.
        if ( jsons != null ) {
            for ( int i = 0; i < jsons.Length; ++i ) {
                m_Fields.Add( new sysValue( jsons[i] ) );
            }
        }
        return true;
    }

    /// <summary>
    /// Bucket produced by GetGroupList: index is the shared group number and list holds the member
    /// fields in their original order.
    /// </summary>
    public class Group {
        public int index;
        public List<sysValue> list = new List<sysValue>();
    }
}

//============================================================================================================
//end.
