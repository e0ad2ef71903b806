// Stand-in for Unity's UnityEngine.Rect, Bounds, Plane and Ray (the host, Unity, cannot run here).

namespace UnityEngine
{
	/// <summary>
	/// Rect keeps a corner and a size, Bounds a centre and half-size, Plane a unit normal with a
	/// signed offset, and Ray an origin with a unit direction.
	/// </summary>
	public struct Rect
	{
		float m_XMin, m_YMin, m_Width, m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public Vector2 center { get { return new Vector2(x + m_Width / 2f, y + m_Height / 2f); } }
		/// <summary>
		/// xMin and yMin are read-only here, unlike Unity, where setting one moves that edge and
		/// changes the width or height so the far edge stays put.
		/// </summary>
		public float xMin { get { return m_XMin; } }
		public float yMin { get { return m_YMin; } }
		public float xMax { get { return m_Width + m_XMin; } }
		public float yMax { get { return m_Height + m_YMin; } }

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
		public bool Contains(Vector3 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }

		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
		public override bool Equals(object other) { return other is Rect && this == (Rect)other; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
	}

	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public override bool Equals(object other) { if (!(other is Bounds)) return false; Bounds o = (Bounds)other; return center.Equals(o.center) && extents.Equals(o.extents); }
		public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = Vector3.Normalize(inNormal); m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a)); m_Distance = -Vector3.Dot(m_Normal, a); }

		public Vector3 normal { get { return m_Normal; } }

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }
		public bool SameSide(Vector3 inPt0, Vector3 inPt1) { float d0 = GetDistanceToPoint(inPt0), d1 = GetDistanceToPoint(inPt1); return (d0 > 0f && d1 > 0f) || (d0 <= 0f && d1 <= 0f); }

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get { return m_Origin; } }
		public Vector3 direction { get { return m_Direction; } }
	}
}
