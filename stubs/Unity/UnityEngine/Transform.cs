// Stand-in for Unity's UnityEngine.Transform and Space (the host, Unity, cannot run here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		internal override void OnCloned() { m_Parent = null; m_Children = new List<Transform>(); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value.normalized; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

		// Scale left after taking the world rotation out of the world matrix (diagonal only, as Unity's lossyScale).
		public Vector3 lossyScale
		{
			get
			{
				if (m_Parent == null) return m_LocalScale;
				Matrix4x4 rs = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
				return new Vector3(rs.m00, rs.m11, rs.m22);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Matrix4x4 inv = Matrix4x4.Scale(SafeInverse(m_LocalScale)) * Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) * Matrix4x4.Translate(-m_LocalPosition);
				return m_Parent == null ? inv : inv * m_Parent.worldToLocalMatrix;
			}
		}

		static Vector3 SafeInverse(Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_LocalRotation * Vector3.Scale(position, m_LocalScale) + m_LocalPosition;
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			return Vector3.Scale(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), SafeInverse(m_LocalScale));
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
			return Vector3.Scale(Quaternion.Inverse(m_LocalRotation) * v, SafeInverse(m_LocalScale));
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent) return;
			for (Transform p = parent; p != null; p = p.m_Parent)
				if (p == this) { Debug.LogError("Cannot make a transform a child of itself or of one of its children."); return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null) parent.m_Children.Add(this);
			if (!worldPositionStays) return;
			position = pos;
			rotation = rot;
			Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
			m_LocalScale = Vector3.Scale(scale, SafeInverse(ps));
		}

		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		/// <summary>
		/// Enumerates a copy of the child list, so reparenting children inside a foreach still
		/// visits each of them once. Unity's enumerator reads the live list by index, where the
		/// same loop skips children.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion r = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * r;
			else rotation = r * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
