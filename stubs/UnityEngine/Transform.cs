// Stand-in for UnityEngine.Transform: the parent/child tree, sibling order, local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public bool hasChanged { get; set; }

		// ---- tree ----

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while( t.m_Parent != null ) t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index) { return m_Children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if( parent == this ) return;
			for( Transform p = parent; p != null; p = p.m_Parent ) if( p == this ) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			if( m_Parent != null ) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if( parent != null )
			{
				parent.m_Children.Add(this);
				if( parent.m_GameObject.m_IsAsset != m_GameObject.m_IsAsset ) EngineHost.SetAssetTree(m_GameObject, parent.m_GameObject.m_IsAsset);
			}
			if( worldPositionStays )
			{
				position = pos;
				rotation = rot;
				Vector3 ps = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if( wasActive != m_GameObject.activeInHierarchy ) EngineHost.RefreshTree(m_GameObject);
		}

		/// <summary>Detach from the tree without touching positions (destruction).</summary>
		internal void Unlink()
		{
			if( m_Parent != null ) m_Parent.m_Children.Remove(this);
			m_Parent = null;
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform is left in place here, while Unity reorders root objects within the
			// scene.
			if( m_Parent == null ) return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if( index < 0 ) index = 0;
			if( index > list.Count ) index = list.Count;
			list.Insert(index, this);
		}

		/// <summary>A descendant by name or by path "a/b/c" ("..": the parent).</summary>
		public Transform Find(string name)
		{
			if( name == null ) return null;
			Transform t = this;
			foreach( string part in name.Split('/') )
			{
				if( part.Length == 0 ) continue;
				if( part == ".." ) { t = t.m_Parent; if( t == null ) return null; continue; }
				Transform next = null;
				foreach( Transform c in t.m_Children )
				{
					if( !c.m_Destroyed && c.m_GameObject.m_Name == part ) { next = c; break; }
				}
				if( next == null ) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		// ---- local values ----

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- world values ----

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			// Multiplies scales axis by axis and ignores rotation. Under a rotated child of a
			// non-uniformly scaled parent, this differs from Unity's lossyScale, which is derived
			// from the full world matrix.
			get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 position)
		{
			// Scales by lossyScale before the world rotation, which differs from Unity once a
			// rotated child sits under a non-uniformly scaled parent. With parent scale (2, 1, 1)
			// and a child turned 90 degrees about z, child point (1, 0, 0) gives (0, 2, 0) here
			// but (0, 1, 0) in Unity.
			Vector3 p = rotation * Vector3.Scale(lossyScale, position);
			return this.position + p;
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			// Inverts TransformPoint above, so it differs from Unity in the same way under rotated
			// children of non-uniformly scaled parents.
			Vector3 p = Quaternion.Inverse(rotation) * (position - this.position);
			Vector3 s = lossyScale;
			return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

		// ---- movement ----

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			if( relativeTo == Space.World ) position += translation;
			else position += TransformDirection(translation);
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if( relativeTo != null ) position += relativeTo.TransformDirection(translation);
			else position += translation;
		}

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if( relativeTo == Space.Self ) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if( relativeTo == Space.Self ) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void LookAt(Transform target) { if( target != null ) LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { if( target != null ) LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if( dir.sqrMagnitude > 0f ) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
