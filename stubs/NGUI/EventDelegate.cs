// Stands in for the NGUI UI kit: EventDelegate, a callback or a target + method name called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;

		[NonSerialized] object mValue;
		[NonSerialized] bool mHasValue;
		[NonSerialized] public Type expectedType = typeof(void);

		public Parameter() { }
		public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter(object val) { mValue = val; mHasValue = true; }

		// The value passed: a set value, the object itself, or one of its fields or properties.
		public object value
		{
			get
			{
				if (mHasValue) return mValue;
				if (obj == null) return null;
				if (string.IsNullOrEmpty(field)) return obj;
				Type t = obj.GetType();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo fi = t.GetField(field, flags);
				if (fi != null) return fi.GetValue(obj);
				PropertyInfo pi = t.GetProperty(field, flags);
				if (pi != null) return pi.GetValue(obj, null);
				return null;
			}
			set { mValue = value; mHasValue = true; }
		}

		public Type type
		{
			get
			{
				object v = value;
				return v != null ? v.GetType() : expectedType;
			}
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;

	public bool oneShot = false;

	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] bool mRawDelegate = false;
	[NonSerialized] bool mCached = false;
	[NonSerialized] MethodInfo mMethod;
	[NonSerialized] ParameterInfo[] mParameterInfos;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; mRawDelegate = false; mCached = false; mMethod = null; mParameters = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; mRawDelegate = false; mCached = false; mMethod = null; mParameters = null; }
	}

	public Parameter[] parameters
	{
		get
		{
			if (!mCached) Cache();
			return mParameters;
		}
	}

	public bool isValid
	{
		get
		{
			if (!mCached) Cache();
			if (mRawDelegate && mCachedCallback != null) return true;
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	public bool isEnabled
	{
		get
		{
			if (!mCached) Cache();
			if (mRawDelegate && mCachedCallback != null) return true;
			if (mTarget == null) return false;
			return mTarget.enabled;
		}
	}

	void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mRawDelegate = true;
		mCachedCallback = call;
		mMethodName = call.Method.Name;
		mTarget = call.Target as MonoBehaviour;
		mCached = true;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mRawDelegate = false;
		mCachedCallback = null;
		mParameters = null;
		mCached = false;
		mMethod = null;
		mParameterInfos = null;
	}

	// Looks the method up on the target by name (public or not, on the type or its bases).
	void Cache()
	{
		mCached = true;
		if (mRawDelegate) return;
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return;

		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo[] methods = t.GetMethods(flags | BindingFlags.DeclaredOnly);
			for (int i = 0; i < methods.Length; ++i)
			{
				if (methods[i].Name != mMethodName) continue;
				mMethod = methods[i];
				break;
			}
			if (mMethod != null) break;
		}
		if (mMethod == null) return;

		mParameterInfos = mMethod.GetParameters();
		if (mParameterInfos.Length == 0 && mMethod.ReturnType == typeof(void))
		{
			mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mMethod);
			mParameters = null;
			return;
		}

		if (mParameters == null || mParameters.Length != mParameterInfos.Length)
		{
			Parameter[] old = mParameters;
			mParameters = new Parameter[mParameterInfos.Length];
			for (int i = 0; i < mParameters.Length; ++i)
				mParameters[i] = (old != null && i < old.Length && old[i] != null) ? old[i] : new Parameter();
		}
		for (int i = 0; i < mParameters.Length; ++i) mParameters[i].expectedType = mParameterInfos[i].ParameterType;
	}

	public bool Execute()
	{
		if (!mCached) Cache();

		if (mCachedCallback != null)
		{
			if (!mRawDelegate && mTarget == null) return false;
			mCachedCallback();
			return true;
		}

		if (mMethod != null && mTarget != null)
		{
			object[] args = null;
			if (mParameterInfos != null && mParameterInfos.Length > 0)
			{
				args = new object[mParameterInfos.Length];
				for (int i = 0; i < args.Length; ++i)
				{
					object v = (mParameters != null && i < mParameters.Length && mParameters[i] != null) ? mParameters[i].value : null;
					Type pt = mParameterInfos[i].ParameterType;
					if (v == null && pt.IsValueType) v = Activator.CreateInstance(pt);
					args[i] = v;
				}
			}
			mMethod.Invoke(mTarget, args);
			return true;
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback)
		{
			Callback cb = (Callback)obj;
			if (mRawDelegate) return cb.Equals(mCachedCallback);
			return ReferenceEquals(mTarget, cb.Target) && string.Equals(mMethodName, cb.Method.Name);
		}
		if (obj is EventDelegate)
		{
			EventDelegate del = (EventDelegate)obj;
			if (ReferenceEquals(del, this)) return true;
			if (mRawDelegate || del.mRawDelegate)
				return mCachedCallback != null && mCachedCallback.Equals(del.mCachedCallback);
			return ReferenceEquals(mTarget, del.mTarget) && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	/// <summary>
	/// NGUI returns one shared hash for every EventDelegate; this stub hashes the method name
	/// instead, with 0 for a null name.
	/// </summary>
	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		return mRawDelegate ? "[delegate]" : "[none]";
	}

	// Runs every delegate of the list; one-shot ones are removed after they ran.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null) { ++i; continue; }

			// NGUI wraps this call in a try/catch and logs the error, so one throwing delegate
			// does not stop the rest; here the exception ends the loop.
			del.Execute();

			// The callback may have changed the list.
			if (i >= list.Count) break;
			if (list[i] != del) continue;

			if (del.oneShot) list.RemoveAt(i);
			else ++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.isValid) return true;
		}
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d != null && d.Equals(callback)) return d;
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		if (ev.mRawDelegate)
		{
			Add(list, ev.mCachedCallback, oneShot);
			return;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d != null && d.Equals(ev)) return;
		}
		EventDelegate copy = new EventDelegate(ev.mTarget, ev.mMethodName);
		copy.oneShot = oneShot;
		if (ev.mParameters != null && ev.mParameters.Length > 0)
		{
			copy.mParameters = new Parameter[ev.mParameters.Length];
			for (int i = 0; i < ev.mParameters.Length; ++i) copy.mParameters[i] = ev.mParameters[i];
		}
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d != null && d.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d != null && d.Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
