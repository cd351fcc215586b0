/*
 * Holds an optional asset file name and a list of load names, and uses them to attach JSON-driven
 * behaviours to a GameObject. It also writes those two settings to JSON and reads them back. Setup
 * takes the asset loader and loaded info from the request, or from the shared sysAsset loader when
 * there is no request. A set file name overrides the request's loaded info. For each load name it
 * reads a text asset, decodes it and hands the result to sysJsonBehaviour.AddComponent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class sysComponent {
    //------------------------------------------------------------------------------------------------------------
    public string m_File = string.Empty;
    public List<string> m_Loads;

    //============================================================================================================
    public void Setup( GameObject gameObject, sysAssetLoader.RequestInfo req, string id ) {
        // With no load names there is nothing to attach, so the loader is never touched.
        if ( m_Loads == null || m_Loads.Count == 0 ) { return; }
        sysAssetLoader loader = ( req == null ) ? sysAsset.instance.GetLoader() : req.loader;
        sysAssetLoader.LoadedInfo loadedInfo = ( req == null ) ? null : req.info;
        // A non-empty m_File replaces the request's info with a lookup by that name; if the lookup
        // gives null, nothing is loaded.
        if ( !string.IsNullOrEmpty( m_File ) ) {
            loadedInfo = loader.GetLoadedInfo( m_File );
        }
        if ( loadedInfo != null ) {
            foreach ( string load in m_Loads ) {
                string f = id + "@" + load + ".txt";
                TextAsset text = null;
                text = loader.LoadObject<TextAsset>( loadedInfo, f );
                // A missing text asset is skipped without an error, and the remaining load names
                // are still tried.
                if (text != null) {
                    Debug.Log("loaded > " + load);
                    this.AddComponent( gameObject, (IDictionary)MiniJSONUtil.Decode( text.text ) );
                }
            }
        }
    }
    
    public void SetFile( string file ) {
        m_File = file;
    }

    public void AddLoadFile( string file ) {
        if ( m_Loads == null ) {
            m_Loads = new List<string>();
        }
        m_Loads.Add( file );
    }


    public sysJsonBehaviour AddComponent( GameObject gameObject, IDictionary json ) {
        return ( sysJsonBehaviour.AddComponent( gameObject, json ) );
    }

    //------------------------------------------------------------------------------------------------------------
    public sysJson Export() {
        sysJson json = new sysJson( sysJson.Type.OBJECT );
        // The file entry is written only when set, and load only when at least one non-empty name
        // remains, so an unset component exports an empty object.
        if ( !string.IsNullOrEmpty( m_File ) ) {
            json.AddField( "file", m_File );
        }
        if ( m_Loads != null ) {
            sysJson loads = new sysJson( sysJson.Type.ARRAY );
            for ( int i = 0; i < m_Loads.Count; ++i ) {
                if ( !string.IsNullOrEmpty( m_Loads[i] ) ) {
                    loads.Add( m_Loads[i] );
                }
            }
            if ( loads.count > 0 ) {
                json.AddField( "load", loads );
            }
        }
        return json;
    }

    public bool Import( IDictionary json ) {
        if ( json == null || json.Count == 0 ) { return false; }
        // m_File is overwritten from json even when the key is absent, but m_Loads is replaced
        // only when a non-empty load list is present. Earlier load names therefore survive an
        // import that has none.
        m_File = MiniJSONUtil.GetSafeString( json, "file" );
        IList loads = MiniJSONUtil.GetSafeList( json, "load" );
        if ( loads != null && loads.Count > 0 ) {
            m_Loads = new List<string>();
            for ( int i = 0; i < loads.Count; ++i ) {
                m_Loads.Add( MiniJSONUtil.GetString( loads, i ) );
            }
        }
        return true;
    }

    public bool Import( sysJson json ) {
        if ( json == null || json.count == 0 ) { return false; }
        m_File = json.GetFieldString( "file" );
        sysJson loads = json.GetField( "load" );
        if ( loads != null && loads.count > 0 ) {
            m_Loads = new List<string>();
            sysJson[] j = loads.ToArray();
            for ( int i = 0; i < j.Length; ++i ) {
                m_Loads.Add( j[i].str );
            }
        }
        return true;
    }
}
//============================================================================================================
//end.
