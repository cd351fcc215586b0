// Stand-in for Unity's coroutine types: Coroutine, the yield instructions and the asynchronous operations a coroutine can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it).</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal IEnumerator m_Routine;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_YieldFrame;
		internal bool m_YieldedInEndOfFrame;
		internal bool m_Done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>Waits while keepWaiting is true; also usable as a nested enumerator.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_End;
		public WaitForSecondsRealtime(float time) { m_End = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_End; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_IsDone ? 1f : m_Progress; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; }

		public AsyncOperation() { allowSceneActivation = true; }

		internal void SetDone() { m_IsDone = true; m_Progress = 1f; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] m_Assets;
		public Object asset { get { return m_Assets != null && m_Assets.Length > 0 ? m_Assets[0] : null; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_AssetBundle;
		public AssetBundle assetBundle { get { return m_AssetBundle; } }
	}
}
