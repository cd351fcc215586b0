// Stand-in for Unity's Instantiate: deep copy of a GameObject tree with its components' serialized fields, references into the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		internal static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		class Context
		{
			public readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			public readonly Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if( original == null ) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if( src == null && original is Component ) src = ((Component)original).gameObject;
			if( src == null ) return CloneAsset(original);

			bool wasAsset = EngineHost.s_CreatingAsset;
			EngineHost.s_CreatingAsset = false;
			EngineHost.BeginBatch();
			Object result;
			try
			{
				Context ctx = new Context();
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				GameObject clone = CloneTree(src, ctx, pairs);
				clone.m_Name = src.m_Name + "(Clone)";
				foreach( var p in pairs ) CopyFields(p.Key, p.Value, ctx);

				Transform st = src.m_Transform, t = clone.m_Transform;
				if( position.HasValue )
				{
					if( parent != null ) t.SetParent(parent, false);
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else if( parent != null )
				{
					if( worldPositionStays )
					{
						t.m_LocalPosition = st.position;
						t.m_LocalRotation = st.rotation;
						t.m_LocalScale = st.lossyScale;
						t.SetParent(parent, true);
					}
					else t.SetParent(parent, false);
				}
				else
				{
					t.m_LocalPosition = st.position;
					t.m_LocalRotation = st.rotation;
				}
				result = original is Component ? ctx.map[original] : clone;
			}
			finally
			{
				EngineHost.s_CreatingAsset = wasAsset;
				EngineHost.EndBatch();
			}
			return result;
		}

		/// <summary>An asset (material, texture, text...): its copy constructor if it has one, else a field copy.</summary>
		static Object CloneAsset(Object original)
		{
			Type t = original.GetType();
			ConstructorInfo copyCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { t }, null);
			Object o;
			if( copyCtor != null ) o = (Object)copyCtor.Invoke(new object[] { original });
			else
			{
				o = (Object)CreateInstance(t);
				Context ctx = new Context();
				CopyObjectFields(original, o, ctx, true, typeof(Object));
			}
			o.m_Name = original.m_Name + "(Clone)";
			return o;
		}

		static object CreateInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch( MissingMethodException ) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		static GameObject CloneTree(GameObject src, Context ctx, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.m_Name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform st = src.m_Transform, dt = go.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			ctx.map[src] = go;
			ctx.map[st] = dt;
			foreach( Component c in src.m_Components )
			{
				if( c is Transform || c.m_Destroyed ) continue;
				Component n = (Component)CreateInstance(c.GetType());
				Behaviour b = c as Behaviour;
				if( b != null ) ((Behaviour)n).m_Enabled = b.m_Enabled;
				go.AttachComponent(n);
				ctx.map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach( Transform child in st.m_Children )
			{
				if( child.m_Destroyed ) continue;
				GameObject cc = CloneTree(child.m_GameObject, ctx, pairs);
				cc.m_Transform.m_Parent = dt;
				dt.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static void CopyFields(Component src, Component dst, Context ctx)
		{
			CopyObjectFields(src, dst, ctx, false, typeof(MonoBehaviour));
		}

		/// <summary>Copy the fields declared below 'stop': all of them for engine types, the serialized ones for scripts.</summary>
		static void CopyObjectFields(object src, object dst, Context ctx, bool allFields, Type stop)
		{
			for( Type t = src.GetType(); t != null && t != typeof(object) && t != stop && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType )
			{
				bool engine = allFields || t.Assembly == s_EngineAssembly;
				foreach( FieldInfo f in t.GetFields(kFields) )
				{
					if( !IsCopied(f, engine) ) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), ctx));
				}
			}
		}

		/// <summary>Unity's rule for a script field: public or [SerializeField], not [NonSerialized] or readonly, of a serializable type.</summary>
		internal static bool IsSerializedField(FieldInfo f)
		{
			if( f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) ) return false;
			if( !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) ) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsCopied(FieldInfo f, bool engine)
		{
			if( engine ) return !f.IsStatic && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType);
			return IsSerializedField(f);
		}

		internal static bool IsSerializableType(Type t)
		{
			if( t.IsPrimitive || t.IsEnum || t == typeof(string) ) return true;
			if( typeof(Object).IsAssignableFrom(t) ) return true;
			if( typeof(Delegate).IsAssignableFrom(t) ) return false;
			// Nested collections such as int[][] or List<List<int>> count as serializable here,
			// unlike Unity, which does not serialize a collection of collections.
			if( t.IsArray ) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if( t.IsGenericType )
			{
				if( t.GetGenericTypeDefinition() == typeof(List<>) ) return IsSerializableType(t.GetGenericArguments()[0]);
				return false;
			}
			if( t.Assembly == s_EngineAssembly ) return true;
			if( t.Assembly == typeof(object).Assembly ) return false;
			if( t.IsAbstract || t.IsInterface ) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Context ctx)
		{
			// A null field stays null here, even one of a [Serializable] class type, which Unity's
			// copy fills with a new default instance.
			if( v == null ) return null;
			Object o = v as Object;
			if( o != null )
			{
				Object mapped;
				return ctx.map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if( t.IsPrimitive || t.IsEnum || v is string || v is Delegate ) return v is Delegate ? null : v;
			if( t.IsArray )
			{
				Array a = (Array)v;
				if( a.Rank != 1 ) return a.Clone();
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for( int i = 0; i < a.Length; i++ ) n.SetValue(CopyValue(a.GetValue(i), ctx), i);
				return n;
			}
			if( t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) )
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach( object item in (IList)v ) l.Add(CopyValue(item, ctx));
				return l;
			}
			if( t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>) )
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(t);
				foreach( DictionaryEntry e in (IDictionary)v ) d[e.Key] = CopyValue(e.Value, ctx);
				return d;
			}
			if( t.IsValueType )
			{
				if( t.Assembly == s_EngineAssembly || t.Assembly == typeof(object).Assembly ) return v;
				object s = RuntimeHelpers.GetObjectValue(v);
				CopyObjectFields(v, s, ctx, false, typeof(object));
				return s;
			}
			object done;
			// An object reached twice shares one copy here, unlike Unity, which serializes such
			// classes inline, so each field gets its own copy.
			if( ctx.visited.TryGetValue(v, out done) ) return done;
			bool engine = t.Assembly == s_EngineAssembly;
			if( !engine && (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) ) return v;
			object c = CreateInstance(t);
			ctx.visited[v] = c;
			CopyObjectFields(v, c, ctx, engine, typeof(object));
			return c;
		}
	}
}
