// Stand-in for UnityEngine.Object: names, instance ids, Unity's fake null after Destroy, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public class Object
	{
		static int s_NextInstanceID = 1;

		internal bool m_Destroyed;
		internal string m_Name = string.Empty;
		readonly int m_InstanceID;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
		}

		/// <summary>Component names are their GameObject's name.</summary>
		public string name
		{
			get
			{
				Component c = this as Component;
				if( c != null && c.m_GameObject != null ) return c.m_GameObject.m_Name;
				return m_Name;
			}
			set
			{
				Component c = this as Component;
				if( c != null && c.m_GameObject != null ) c.m_GameObject.m_Name = value ?? string.Empty;
				else m_Name = value ?? string.Empty;
			}
		}

		public int GetInstanceID() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if( xn || yn ) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		// ---- Instantiate ----

		public static Object Instantiate(Object original) { return ObjectCloner.Instantiate(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return ObjectCloner.Instantiate(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return ObjectCloner.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return ObjectCloner.Instantiate(original, null, false, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return ObjectCloner.Instantiate(original, parent, false, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)ObjectCloner.Instantiate(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)ObjectCloner.Instantiate(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)ObjectCloner.Instantiate(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)ObjectCloner.Instantiate(original, null, false, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)ObjectCloner.Instantiate(original, parent, false, position, rotation); }

		// ---- Destroy ----

		/// <summary>Destroyed at the end of the current frame (or after t seconds).</summary>
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if( IsNull(obj) ) return;
			EngineHost.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if( IsNull(obj) ) return;
			// allowDestroyingAssets is ignored, so any object is destroyed at once, unlike Unity,
			// which refuses to destroy an asset unless it is true.
			EngineHost.DestroyNow(obj);
		}

		/// <summary>The root of the target's hierarchy survives scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if( IsNull(target) ) return;
			GameObject go = target as GameObject;
			if( go == null && target is Component ) go = ((Component)target).gameObject;
			if( go == null ) return;
			// A child's root is marked as well, unlike Unity, which only accepts root objects or
			// their components and warns for any other.
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach( Object o in EngineHost.EnumerateSceneObjects(type, false) ) return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(EngineHost.EnumerateSceneObjects(type, false)).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach( Object o in EngineHost.EnumerateSceneObjects(typeof(T), false) ) list.Add((T)o);
			return list.ToArray();
		}
	}
}
