// Stand-in for UnityEngine.MonoBehaviour: script base whose messages (Awake, Start, Update...) the player loop calls; coroutines and Invoke.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_OnEnabled;
		internal bool m_Started;
		internal bool m_Registered;

		public bool useGUILayout { get; set; }

		public MonoBehaviour() { useGUILayout = true; }

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine gives null here, unlike Unity, which throws NullReferenceException.
			if( routine == null ) return null;
			if( m_GameObject == null || !m_GameObject.activeInHierarchy )
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineHost.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineHost.FindMethod(GetType(), methodName, value != null ? 1 : -1);
			if( m == null )
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object r = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
			IEnumerator e = r as IEnumerator;
			if( e == null ) return null;
			// An inactive object gives null with no error here, unlike Unity, which logs that the
			// game object is inactive.
			if( m_GameObject == null || !m_GameObject.activeInHierarchy ) return null;
			return EngineHost.StartCoroutine(this, e, methodName);
		}

		// ---- invoke ----

		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
		public void CancelInvoke() { EngineHost.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { EngineHost.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return EngineHost.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return EngineHost.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
