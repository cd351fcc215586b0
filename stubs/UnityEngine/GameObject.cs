// Stand-in for UnityEngine.GameObject: name, tag, layer, active state, components, messages and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			m_Name = name ?? string.Empty;
			m_IsAsset = EngineHost.s_CreatingAsset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineHost.RegisterGameObject(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach( Type t in components ) AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return m_Tag; }
			// Any string is kept, with null or empty falling back to Untagged; Unity reports an
			// error for a tag not defined in its tag manager.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is kept; Unity accepts only layers 0 to 31 and logs an error otherwise.
			set { m_Layer = value; }
		}

		public bool isStatic { get; set; }

		/// <summary>
		/// A plain string comparison; Unity also logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return m_Tag == tag; }

		// ---- active state ----

		public bool activeSelf { get { return m_ActiveSelf; } }

		/// <summary>Active itself and every parent up to the root (a loaded prefab asset is never in the hierarchy).</summary>
		public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && ActiveChain; } }

		internal bool ActiveChain
		{
			get
			{
				for( Transform t = m_Transform; t != null; t = t.m_Parent )
				{
					if( !t.m_GameObject.m_ActiveSelf ) return false;
				}
				return true;
			}
		}

		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if( m_ActiveSelf == value ) return;
			m_ActiveSelf = value;
			EngineHost.RefreshTree(this);
		}

		[Obsolete] public void SetActiveRecursively(bool state)
		{
			foreach( Transform t in m_Transform.m_Children.ToArray() ) t.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			// DisallowMultipleComponent is not checked, so a second copy is always added, where
			// Unity logs an error and returns null.
			object[] reqs = componentType.GetCustomAttributes(typeof(RequireComponent), true);
			foreach( RequireComponent r in reqs )
			{
				foreach( Type rt in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 } )
				{
					if( rt != null && rt != componentType && GetComponent(rt) == null ) AddComponent(rt);
				}
			}
			// as Unity: the component is bound to its object before its constructor runs
			Component c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(componentType);
			c.m_GameObject = this;
			componentType.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			AttachComponent(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if( mb != null ) EngineHost.Refresh(mb);
			return c;
		}

		/// <summary>Attach without running its lifecycle (used by AddComponent and by cloning).</summary>
		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if( mb != null && !m_IsAsset ) EngineHost.RegisterBehaviour(mb);
		}

		static bool Match(Component c, Type type) { return !c.m_Destroyed && type.IsInstanceOfType(c); }

		internal static Type FindTypeByName(string name) { return EngineHost.FindType(name); }

		public Component GetComponent(Type type)
		{
			foreach( Component c in m_Components ) if( Match(c, type) ) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach( Component c in m_Components ) if( !c.m_Destroyed && c is T ) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach( Component c in m_Components )
			{
				if( c.m_Destroyed ) continue;
				for( Type t = c.GetType(); t != null; t = t.BaseType )
				{
					if( t.Name == type || t.FullName == type ) return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach( Component c in m_Components ) if( Match(c, type) ) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents<T>(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach( Component c in m_Components ) if( !c.m_Destroyed && c is T ) results.Add((T)(object)c);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list, bool firstOnly)
		{
			if( m_Destroyed ) return;
			if( !includeInactive && !ActiveChain ) return;
			foreach( Component c in m_Components )
			{
				if( Match(c, type) ) { list.Add(c); if( firstOnly ) return; }
			}
			foreach( Transform child in m_Transform.m_Children )
			{
				child.m_GameObject.CollectInChildren(type, includeInactive, list, firstOnly);
				if( firstOnly && list.Count > 0 ) return;
			}
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c != null ? (T)(object)c : default(T);
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren<T>(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren<T>(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			foreach( Component c in list ) results.Add((T)(object)c);
		}

		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for( Transform t = m_Transform; t != null; t = t.m_Parent )
			{
				GameObject go = t.m_GameObject;
				if( !includeInactive && !go.ActiveChain ) continue;
				Component c = go.GetComponent(type);
				if( c != null ) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive)
		{
			Component c = GetComponentInParent(typeof(T), includeInactive);
			return c != null ? (T)(object)c : default(T);
		}

		public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			for( Transform t = m_Transform; t != null; t = t.m_Parent )
			{
				GameObject go = t.m_GameObject;
				if( !includeInactive && !go.ActiveChain ) continue;
				list.AddRange(go.GetComponents(type));
			}
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			foreach( Component c in GetComponentsInParent(typeof(T), includeInactive) ) list.Add((T)(object)c);
			return list.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = EngineHost.SendMessageTo(this, methodName, value);
			if( !found && options == SendMessageOptions.RequireReceiver ) Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			for( Transform t = m_Transform; t != null; t = t.m_Parent )
			{
				if( EngineHost.SendMessageTo(t.m_GameObject, methodName, value) ) found = true;
			}
			if( !found && options == SendMessageOptions.RequireReceiver ) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver! (" + name + ")");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool found = Broadcast(methodName, parameter);
			if( !found && options == SendMessageOptions.RequireReceiver ) Debug.LogError("BroadcastMessage " + methodName + " has no receiver! (" + name + ")");
		}

		bool Broadcast(string methodName, object parameter)
		{
			if( m_Destroyed || !m_ActiveSelf ) return false;
			bool found = EngineHost.SendMessageTo(this, methodName, parameter);
			foreach( Transform child in m_Transform.m_Children.ToArray() )
			{
				if( child.m_GameObject.Broadcast(methodName, parameter) ) found = true;
			}
			return found;
		}

		// ---- find ----

		/// <summary>An active object by name, or by path ("a/b", "/root/child").</summary>
		public static GameObject Find(string name)
		{
			if( string.IsNullOrEmpty(name) ) return null;
			if( name.IndexOf('/') < 0 )
			{
				foreach( GameObject go in EngineHost.SceneGameObjects() )
				{
					if( go.m_Name == name && go.activeInHierarchy ) return go;
				}
				return null;
			}
			bool rooted = name[0] == '/';
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach( GameObject go in EngineHost.SceneGameObjects() )
			{
				if( go.m_Name != first ) continue;
				if( rooted && go.m_Transform.m_Parent != null ) continue;
				Transform t = string.IsNullOrEmpty(rest) ? go.m_Transform : go.m_Transform.Find(rest);
				if( t != null && t.m_GameObject.activeInHierarchy ) return t.m_GameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag just gives null here, unlike Unity, which throws a UnityException.
			foreach( GameObject go in EngineHost.SceneGameObjects() )
			{
				if( go.m_Tag == tag && go.activeInHierarchy ) return go;
			}
			return null;
		}
	}
}
