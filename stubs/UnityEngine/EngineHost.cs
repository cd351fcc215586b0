// Stand-in for Unity's player loop and scene loading; the host API that the runner (playing Unity's part) calls.
//
// Use from the runner:
//   EngineHost.RegisterScene("title", () => { new GameObject("Scene").AddComponent<appTitleScene>(); });
//       A scene is a builder that creates its objects with the ordinary API; Awake/OnEnable run after it returns.
//   EngineHost.LoadScene("splash");      loads now (Application.LoadLevel from the game loads at the end of the frame).
//   EngineHost.Step(1f / 30f);           one frame: Start, Update, Invoke, coroutines, LateUpdate, end of frame,
//                                        Destroy, pending scene load. Time advances by the given step.
//   EngineHost.SetMouse(x, y, pressed); EngineHost.AddTouch(fingerId, x, y, TouchPhase.Began); EngineHost.SetKey(KeyCode.Escape, true);
//       input for the next Step (touches last one frame; mouse and keys stay as set).
//   EngineHost.SendApplicationPause(true); EngineHost.SetScreenSize(w, h); EngineHost.quitRequested (after Application.Quit).
//   EngineHost.GetRootObjects() (every root, inactive too, to find UI by path); EngineHost.Reset() (destroy all, for tests).
//   Settings by environment: UNITY_PERSISTENT_DATA_PATH, UNITY_TEMPORARY_CACHE_PATH, UNITY_RESOURCES_PATH (see Application, Resources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		class Batch
		{
			public readonly List<GameObject> list = new List<GameObject>();
			public readonly HashSet<GameObject> set = new HashSet<GameObject>();
		}

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float rate;
			public bool cancelled;
		}

		class DestroyEntry
		{
			public Object obj;
			public float at;
		}

		internal static bool s_CreatingAsset;
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> s_DestroyQueue = new List<DestroyEntry>();
		static readonly Stack<Batch> s_Batches = new Stack<Batch>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly List<string> s_SceneOrder = new List<string>();
		static string s_PendingScene;
		static bool s_PendingAdditive;
		static AsyncOperation s_PendingOp;
		static bool s_InEndOfFrame;

		internal static string s_LoadedLevelName = string.Empty;
		internal static int s_LoadedLevel = -1;

		/// <summary>Set by Application.Quit; the runner ends when it sees it.</summary>
		public static bool quitRequested { get; internal set; }

		/// <summary>Number of frames stepped so far.</summary>
		public static int frameCount { get { return Time.s_FrameCount; } }

		// ---- scenes ----

		/// <summary>Register a scene by the name the game loads; its index is the order of registration.</summary>
		public static void RegisterScene(string name, Action builder)
		{
			if( !s_Scenes.ContainsKey(name) ) s_SceneOrder.Add(name);
			s_Scenes[name] = builder;
		}

		public static bool HasScene(string name) { return s_Scenes.ContainsKey(name); }
		internal static int SceneCount { get { return s_SceneOrder.Count; } }
		internal static string SceneName(int index) { return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null; }

		/// <summary>Load a scene now: objects not kept by DontDestroyOnLoad are destroyed, the builder runs, OnLevelWasLoaded is sent.</summary>
		public static bool LoadScene(string name) { return LoadScene(name, false); }

		public static bool LoadScene(string name, bool additive)
		{
			Action builder;
			if( name == null || !s_Scenes.TryGetValue(name, out builder) )
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return false;
			}
			if( !additive )
			{
				foreach( GameObject go in s_GameObjects.ToArray() )
				{
					if( !go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad ) DestroyNow(go);
				}
				s_LoadedLevelName = name;
				s_LoadedLevel = s_SceneOrder.IndexOf(name);
				Time.s_LevelLoadTime = Time.s_Time;
			}
			BeginBatch();
			try { builder(); }
			catch( Exception e ) { Debug.LogException(e); }
			EndBatch();
			int level = s_SceneOrder.IndexOf(name);
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy ) Call(mb, "OnLevelWasLoaded", level);
			}
			return true;
		}

		/// <summary>Asked by the game (Application.LoadLevel...): done at the end of the current frame.</summary>
		internal static AsyncOperation RequestScene(string name, bool additive)
		{
			if( name == null || !s_Scenes.ContainsKey(name) )
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return null;
			}
			s_PendingScene = name;
			s_PendingAdditive = additive;
			s_PendingOp = new AsyncOperation();
			return s_PendingOp;
		}

		internal static bool isLoadingLevel { get { return s_PendingScene != null; } }

		// ---- frames ----

		/// <summary>Run one frame with the given time step (seconds).</summary>
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();

			// A frame here has no FixedUpdate or OnGUI pass. Unity also calls FixedUpdate on its
			// fixed timestep and OnGUI for GUI events.
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( mb.m_Destroyed || !mb.m_OnEnabled || mb.m_Started ) continue;
				mb.m_Started = true;
				IEnumerator e = Call(mb, "Start") as IEnumerator;
				if( e != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy ) StartCoroutine(mb, e, "Start");
			}
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_OnEnabled && mb.m_Started ) Call(mb, "Update");
			}
			ProcessInvokes();
			ProcessCoroutines(false);
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_OnEnabled && mb.m_Started ) Call(mb, "LateUpdate");
			}
			// The end-of-frame pass follows LateUpdate directly, with nothing rendered in between.
			// In Unity, WaitForEndOfFrame resumes only after the frame has been rendered.
			s_InEndOfFrame = true;
			ProcessCoroutines(true);
			s_InEndOfFrame = false;
			ProcessDestroyQueue();

			// A requested scene is built whole, inside this one call at the end of the frame it
			// was asked for. The operation's progress therefore goes straight to done, or holds at
			// 0.9 while activation is not allowed. Unity's asynchronous loads spread the work over
			// several frames and report progress along the way.
			if( s_PendingScene != null && (s_PendingOp == null || s_PendingOp.allowSceneActivation) )
			{
				string name = s_PendingScene;
				AsyncOperation op = s_PendingOp;
				s_PendingScene = null;
				s_PendingOp = null;
				LoadScene(name, s_PendingAdditive);
				if( op != null ) op.SetDone();
			}
			else if( s_PendingOp != null )
			{
				s_PendingOp.m_Progress = 0.9f;
			}

			s_GameObjects.RemoveAll(go => go.m_Destroyed);
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			Input.EndFrame();
		}

		/// <summary>Send OnApplicationPause(paused) to every active script (and OnApplicationFocus(!paused)).</summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy ) Call(mb, "OnApplicationPause", paused);
			}
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy ) Call(mb, "OnApplicationFocus", !paused);
			}
		}

		internal static void SendApplicationQuit()
		{
			foreach( MonoBehaviour mb in s_Behaviours.ToArray() )
			{
				if( !mb.m_Destroyed && mb.m_Awoken ) Call(mb, "OnApplicationQuit");
			}
		}

		// ---- input and screen (see Input) ----

		public static void SetMouse(float x, float y, bool pressed) { Input.SetMouse(x, y, pressed); }
		public static void SetMouseButton(int button, bool pressed) { Input.SetMouseButton(button, pressed); }
		public static void AddTouch(int fingerId, float x, float y, TouchPhase phase) { Input.AddTouch(fingerId, x, y, phase); }
		public static void SetKey(KeyCode key, bool pressed) { Input.SetKey(key, pressed); }
		public static void SetScreenSize(int width, int height) { Screen.s_Width = width; Screen.s_Height = height; }

		/// <summary>The scene's root objects (active or not), in creation order; for finding UI objects by path.</summary>
		public static GameObject[] GetRootObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach( GameObject go in SceneGameObjects() ) if( go.m_Transform.m_Parent == null ) list.Add(go);
			return list.ToArray();
		}

		/// <summary>Destroy every object (DontDestroyOnLoad ones too) and forget pending work; scenes stay registered.</summary>
		public static void Reset()
		{
			foreach( GameObject go in s_GameObjects.ToArray() )
			{
				if( !go.m_Destroyed && go.m_Transform.m_Parent == null ) DestroyNow(go);
			}
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_PendingScene = null;
			s_PendingOp = null;
			s_LoadedLevelName = string.Empty;
			s_LoadedLevel = -1;
			quitRequested = false;
		}

		// ---- registries ----

		internal static void RegisterGameObject(GameObject go)
		{
			if( go.m_IsAsset ) return;
			s_GameObjects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			if( mb.m_Registered ) return;
			mb.m_Registered = true;
			s_Behaviours.Add(mb);
			if( s_Batches.Count > 0 ) AddToBatch(mb.m_GameObject);
		}

		/// <summary>Scene objects in creation order (destroyed ones skipped).</summary>
		internal static IEnumerable<GameObject> SceneGameObjects()
		{
			for( int i = 0; i < s_GameObjects.Count; i++ )
			{
				GameObject go = s_GameObjects[i];
				if( !go.m_Destroyed ) yield return go;
			}
		}

		internal static IEnumerable<Object> EnumerateSceneObjects(Type type, bool includeInactive)
		{
			for( int i = 0; i < s_GameObjects.Count; i++ )
			{
				GameObject go = s_GameObjects[i];
				if( go.m_Destroyed ) continue;
				if( !includeInactive && !go.activeInHierarchy ) continue;
				if( type.IsInstanceOfType(go) ) yield return go;
				for( int j = 0; j < go.m_Components.Count; j++ )
				{
					Component c = go.m_Components[j];
					if( !c.m_Destroyed && type.IsInstanceOfType(c) ) yield return c;
				}
			}
		}

		internal static int RootIndex(Transform t)
		{
			int index = 0;
			foreach( GameObject go in SceneGameObjects() )
			{
				if( go.m_Transform.m_Parent != null ) continue;
				if( go.m_Transform == t ) return index;
				index++;
			}
			return -1;
		}

		/// <summary>Move a subtree in or out of the asset (not in the scene) state.</summary>
		internal static void SetAssetTree(GameObject go, bool isAsset)
		{
			go.m_IsAsset = isAsset;
			if( !isAsset )
			{
				if( !s_GameObjects.Contains(go) ) s_GameObjects.Add(go);
				foreach( Component c in go.m_Components )
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if( mb != null ) RegisterBehaviour(mb);
				}
			}
			foreach( Transform child in go.m_Transform.m_Children ) SetAssetTree(child.m_GameObject, isAsset);
		}

		// ---- lifecycle ----

		internal static void BeginBatch() { s_Batches.Push(new Batch()); }

		internal static void EndBatch()
		{
			Batch b = s_Batches.Pop();
			foreach( GameObject go in b.list )
			{
				if( go.m_Destroyed ) continue;
				foreach( Component c in go.m_Components.ToArray() )
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if( mb != null ) Refresh(mb);
				}
			}
		}

		static void AddToBatch(GameObject go)
		{
			Batch b = s_Batches.Peek();
			if( b.set.Add(go) ) b.list.Add(go);
		}

		/// <summary>Bring a script's Awake/OnEnable/OnDisable in line with its enabled and active state.</summary>
		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			if( mb.m_Destroyed || go == null || go.m_Destroyed || go.m_IsAsset ) return;
			if( s_Batches.Count > 0 ) { AddToBatch(go); return; }
			bool active = go.activeInHierarchy;
			if( active && !mb.m_Awoken )
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
				if( mb.m_Destroyed || go.m_Destroyed ) return;
				active = go.activeInHierarchy;
			}
			bool on = active && mb.m_Enabled && mb.m_Awoken;
			if( on && !mb.m_OnEnabled )
			{
				mb.m_OnEnabled = true;
				Call(mb, "OnEnable");
			}
			else if( !on && mb.m_OnEnabled )
			{
				mb.m_OnEnabled = false;
				Call(mb, "OnDisable");
			}
			if( !go.activeInHierarchy ) StopCoroutines(mb, null, null, null);
		}

		internal static void RefreshTree(GameObject go)
		{
			if( go.m_Destroyed ) return;
			foreach( Component c in go.m_Components.ToArray() )
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb != null ) Refresh(mb);
			}
			foreach( Transform child in go.m_Transform.m_Children.ToArray() ) RefreshTree(child.m_GameObject);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t)
		{
			DestroyEntry e = new DestroyEntry();
			e.obj = obj;
			e.at = Time.s_Time + Math.Max(0f, t);
			s_DestroyQueue.Add(e);
		}

		static void ProcessDestroyQueue()
		{
			List<DestroyEntry> due = new List<DestroyEntry>();
			foreach( DestroyEntry e in s_DestroyQueue ) if( e.at <= Time.s_Time ) due.Add(e);
			foreach( DestroyEntry e in due ) s_DestroyQueue.Remove(e);
			foreach( DestroyEntry e in due ) if( !e.obj.m_Destroyed ) DestroyNow(e.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if( obj.m_Destroyed ) return;
			GameObject go = obj as GameObject;
			if( go != null )
			{
				DestroyCallbacks(go);
				go.m_Transform.Unlink();
				MarkDestroyed(go);
				return;
			}
			if( obj is Transform )
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if( c != null )
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb != null ) ComponentDestroyCallbacks(mb);
				if( c.m_GameObject != null ) c.m_GameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
				return;
			}
			obj.m_Destroyed = true;
		}

		static void ComponentDestroyCallbacks(MonoBehaviour mb)
		{
			if( mb.m_Destroyed ) return;
			if( mb.m_OnEnabled )
			{
				mb.m_OnEnabled = false;
				Call(mb, "OnDisable");
			}
			if( mb.m_Awoken ) Call(mb, "OnDestroy");
		}

		static void DestroyCallbacks(GameObject go)
		{
			foreach( Component c in go.m_Components.ToArray() )
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb != null ) ComponentDestroyCallbacks(mb);
			}
			foreach( Transform child in go.m_Transform.m_Children.ToArray() ) DestroyCallbacks(child.m_GameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach( Transform child in go.m_Transform.m_Children.ToArray() ) MarkDestroyed(child.m_GameObject);
			foreach( Component c in go.m_Components ) c.m_Destroyed = true;
			go.m_Destroyed = true;
		}

		// ---- messages ----

		static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>();

		/// <summary>A method of any visibility by name: argCount 0 or 1, or -1 for "0 preferred, else 1".</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
			MethodInfo found;
			if( s_MethodCache.TryGetValue(key, out found) ) return found;
			MethodInfo zero = null, one = null;
			for( Type t = type; t != null && t != typeof(MonoBehaviour) && (zero == null || one == null); t = t.BaseType )
			{
				foreach( MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) )
				{
					if( m.Name != name || m.IsGenericMethodDefinition ) continue;
					int n = m.GetParameters().Length;
					if( n == 0 && zero == null ) zero = m;
					if( n == 1 && one == null ) one = m;
				}
			}
			if( argCount == 0 ) found = zero;
			else if( argCount == 1 ) found = one ?? zero;
			else found = zero ?? one;
			s_MethodCache[key] = found;
			return found;
		}

		/// <summary>Call a message on a script if it has it; exceptions are logged like Unity does.</summary>
		internal static object Call(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length > 0 ? 1 : 0);
			if( m == null ) return null;
			return InvokeMethod(mb, m, args.Length > 0 ? args[0] : null, args.Length > 0);
		}

		static object InvokeMethod(MonoBehaviour mb, MethodInfo m, object arg, bool hasArg)
		{
			object[] a = null;
			ParameterInfo[] ps = m.GetParameters();
			if( ps.Length == 1 )
			{
				Type pt = ps[0].ParameterType;
				if( arg == null && pt.IsValueType ) arg = Activator.CreateInstance(pt);
				a = new object[] { arg };
			}
			try
			{
				return m.Invoke(mb, a);
			}
			catch( TargetInvocationException e )
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch( ArgumentException e )
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			bool found = false;
			foreach( Component c in go.m_Components.ToArray() )
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb == null || mb.m_Destroyed ) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, value != null ? 1 : -1);
				if( m == null ) continue;
				found = true;
				object r = InvokeMethod(mb, m, value, value != null);
				IEnumerator e = r as IEnumerator;
				if( e != null && go.activeInHierarchy ) StartCoroutine(mb, e, name);
			}
			return found;
		}

		internal static Type FindType(string name)
		{
			Type found;
			if( s_TypeCache.TryGetValue(name, out found) ) return found;
			foreach( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type t = asm.GetType(name, false);
				if( t != null ) { found = t; break; }
			}
			if( found == null )
			{
				foreach( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
				{
					Type[] types;
					try { types = asm.GetTypes(); }
					catch( ReflectionTypeLoadException e ) { types = e.Types; }
					foreach( Type t in types )
					{
						if( t != null && t.Name == name ) { found = t; break; }
					}
					if( found != null ) break;
				}
			}
			s_TypeCache[name] = found;
			return found;
		}

		// ---- invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = mb;
			e.method = method;
			e.due = Time.s_Time + time;
			e.rate = rate;
			s_Invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			foreach( InvokeEntry e in s_Invokes )
			{
				if( e.owner == mb && (method == null || e.method == method) ) e.cancelled = true;
			}
			s_Invokes.RemoveAll(e => e.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			foreach( InvokeEntry e in s_Invokes )
			{
				if( !e.cancelled && e.owner == mb && (method == null || e.method == method) ) return true;
			}
			return false;
		}

		static void ProcessInvokes()
		{
			foreach( InvokeEntry e in s_Invokes.ToArray() )
			{
				if( e.cancelled ) continue;
				if( e.owner.m_Destroyed ) { e.cancelled = true; continue; }
				if( Time.s_Time < e.due ) continue;
				if( e.rate > 0f ) e.due += e.rate;
				else if( e.rate == 0f ) e.due = Time.s_Time;
				else e.cancelled = true;
				MethodInfo m = FindMethod(e.owner.GetType(), e.method, 0);
				if( m == null ) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
				InvokeMethod(e.owner, m, null, false);
			}
			s_Invokes.RemoveAll(e => e.cancelled);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_MethodName = methodName;
			c.m_Routine = routine;
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
		}

		static void Advance(Coroutine c)
		{
			while( c.m_Stack.Count > 0 )
			{
				if( c.m_Done ) return;
				if( c.m_Owner.m_Destroyed ) { Finish(c); return; }
				IEnumerator top = c.m_Stack.Peek();
				bool has;
				try
				{
					has = top.MoveNext();
				}
				catch( Exception e )
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if( c.m_Done ) return;
				if( !has ) { c.m_Stack.Pop(); continue; }
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if( nested != null ) { c.m_Stack.Push(nested); continue; }
				WaitForSeconds w = y as WaitForSeconds;
				if( w != null ) c.m_WaitUntil = Time.s_Time + w.m_Seconds;
				c.m_Wait = y;
				c.m_YieldFrame = Time.s_FrameCount;
				c.m_YieldedInEndOfFrame = s_InEndOfFrame;
				return;
			}
			Finish(c);
		}

		static bool IsReady(Coroutine c, bool endOfFrame)
		{
			object w = c.m_Wait;
			if( w is WaitForEndOfFrame ) return endOfFrame && (c.m_YieldFrame < Time.s_FrameCount || !c.m_YieldedInEndOfFrame);
			if( endOfFrame ) return false;
			if( c.m_YieldFrame >= Time.s_FrameCount ) return false;
			if( w == null ) return true;
			if( w is WaitForSeconds ) return Time.s_Time >= c.m_WaitUntil;
			Coroutine cc = w as Coroutine;
			if( cc != null ) return cc.m_Done;
			AsyncOperation ao = w as AsyncOperation;
			if( ao != null ) return ao.isDone;
			// WaitForFixedUpdate, like any other yielded object not tested above, resumes as yield
			// null does: on the next frame's pass after Update. Unity resumes WaitForFixedUpdate
			// after the next FixedUpdate instead.
			return true;
		}

		static void ProcessCoroutines(bool endOfFrame)
		{
			foreach( Coroutine c in s_Coroutines.ToArray() )
			{
				if( c.m_Done ) continue;
				if( c.m_Owner.m_Destroyed ) { Finish(c); continue; }
				if( IsReady(c, endOfFrame) ) Advance(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine, string methodName)
		{
			foreach( Coroutine c in s_Coroutines )
			{
				if( c.m_Done || c.m_Owner != owner ) continue;
				if( routine != null && c.m_Routine != routine ) continue;
				if( coroutine != null && c != coroutine ) continue;
				if( methodName != null && c.m_MethodName != methodName ) continue;
				Finish(c);
			}
		}
	}
}
