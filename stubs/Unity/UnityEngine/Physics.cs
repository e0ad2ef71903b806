// Stand-in for Unity's colliders, Rigidbody, PhysicMaterial, Physics and RaycastHit (the host, Unity, cannot run here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// This enum has no members in this stub, unlike Unity's, which defines None and the position
	/// and rotation freeze flags.
	/// </summary>
	public enum RigidbodyConstraints { }

	public class PhysicMaterial : Object { }

	// No simulation runs in the editor, so a body never moves and is always asleep.
	public class Rigidbody : Component
	{
		public float sleepVelocity;
		public float sleepAngularVelocity;
		public bool IsSleeping() { return true; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public int triangleIndex;
		public Vector2 textureCoord;
		public Collider collider;
	}

	public class Collider : Component
	{
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = ray.direction.normalized;
			if (dir == Vector3.zero) return false;
			return Hit(ray.origin, dir, maxDistance, ref hitInfo);
		}

		// Ray in world space with a unit direction; fills point, normal, distance (and triangle data for meshes).
		internal virtual bool Hit(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit) { return false; }

		internal bool Finish(Vector3 origin, Vector3 dir, float t, Vector3 normal, float maxDistance, ref RaycastHit hit)
		{
			if (t < 0f || t > maxDistance) return false;
			hit.collider = this;
			hit.distance = t;
			hit.point = origin + dir * t;
			hit.normal = normal.normalized;
			hit.triangleIndex = -1;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void OnAdded()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null && f.sharedMesh != null) { center = f.sharedMesh.bounds.center; size = f.sharedMesh.bounds.size; }
		}

		// Slab test in the box's local space; t stays the world distance since the local direction is not renormalised.
		internal override bool Hit(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
		{
			Transform tr = transform;
			Vector3 o = tr.InverseTransformPoint(origin) - center, d = tr.InverseTransformVector(dir), e = size * 0.5f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-12f) { if (o[i] < -e[i] || o[i] > e[i]) return false; continue; }
				float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tMin) { tMin = t1; axis = i; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			if (tMin < 0f || axis < 0) return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			Vector3 wn = tr.localToWorldMatrix.inverse.transpose.MultiplyVector(n);
			return Finish(origin, dir, tMin, wn, maxDistance, ref hit);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override void OnAdded()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null && f.sharedMesh != null) { Bounds b = f.sharedMesh.bounds; center = b.center; radius = Mathf.Max(b.extents.x, b.extents.y, b.extents.z); }
		}

		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }

		internal override bool Hit(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
		{
			Vector3 c = transform.TransformPoint(center);
			float t = Physics.RaySphere(origin, dir, c, WorldRadius);
			if (t < 0f) return false;
			return Finish(origin, dir, t, origin + dir * t - c, maxDistance, ref hit);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override void OnAdded()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null && f.sharedMesh != null) { Bounds b = f.sharedMesh.bounds; center = b.center; height = b.size.y; radius = Mathf.Max(b.extents.x, b.extents.z); }
		}

		void Segment(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = transform.lossyScale, axis = Vector3.zero;
			axis[direction] = 1f;
			float rs = 0f;
			for (int i = 0; i < 3; i++) if (i != direction) rs = Mathf.Max(rs, Mathf.Abs(s[i]));
			r = radius * rs;
			float half = Mathf.Max(height * 0.5f * Mathf.Abs(s[direction]) - r, 0f);
			Vector3 c = transform.TransformPoint(center), wAxis = transform.TransformDirection(axis);
			a = c - wAxis * half;
			b = c + wAxis * half;
		}

		// Nearest of the two end spheres and the side cylinder.
		internal override bool Hit(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
		{
			Vector3 a, b; float r;
			Segment(out a, out b, out r);
			float best = -1f;
			Vector3 bestN = Vector3.zero;
			foreach (Vector3 c in new Vector3[] { a, b })
			{
				float t = Physics.RaySphere(origin, dir, c, r);
				if (t >= 0f && (best < 0f || t < best)) { best = t; bestN = origin + dir * t - c; }
			}
			Vector3 ax = b - a;
			float len = ax.magnitude;
			if (len > 1e-6f)
			{
				ax /= len;
				Vector3 oc = origin - a;
				Vector3 dp = dir - ax * Vector3.Dot(dir, ax), op = oc - ax * Vector3.Dot(oc, ax);
				float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f)
				{
					float sq = Mathf.Sqrt(disc);
					foreach (float t in new float[] { (-qb - sq) / (2f * qa), (-qb + sq) / (2f * qa) })
					{
						if (t < 0f) continue;
						Vector3 p = origin + dir * t;
						float along = Vector3.Dot(p - a, ax);
						if (along < 0f || along > len) continue;
						if (best < 0f || t < best) { best = t; bestN = p - (a + ax * along); }
						break;
					}
				}
			}
			if (best < 0f) return false;
			return Finish(origin, dir, best, bestN, maxDistance, ref hit);
		}
	}

	public class MeshCollider : Collider
	{
		Mesh m_Mesh;
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		/// <summary>
		/// Hit never reads this flag in this stub, so a convex collider is still hit-tested
		/// triangle by triangle, unlike Unity, where a convex MeshCollider is tested against its
		/// convex hull.
		/// </summary>
		public bool convex;

		internal override void OnAdded()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null) sharedMesh = f.sharedMesh;
		}

		// Like Unity, the collider keeps the shape the mesh had when it was assigned; reassign to pick up edits.
		public Mesh sharedMesh
		{
			// Only a setter exists in this stub, and the same holds for mesh below, so the
			// assigned mesh cannot be read back, unlike Unity, where both are readable properties.
			set
			{
				m_Mesh = value;
				m_Vertices = value != null ? value.vertices : new Vector3[0];
				m_Triangles = value != null ? value.triangles : new int[0];
			}
		}

		public Mesh mesh { set { sharedMesh = value; } }

		// Triangles are one-sided (Unity's raycasts do not hit back faces); the nearest front face wins.
		internal override bool Hit(Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
		{
			Transform tr = transform;
			Vector3 o = tr.InverseTransformPoint(origin), d = tr.InverseTransformVector(dir);
			bool mirrored = tr.localToWorldMatrix.determinant < 0f;
			float best = float.PositiveInfinity, bu = 0f, bv = 0f;
			int bestTri = -1;
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				Vector3 v0 = m_Vertices[m_Triangles[i]], v1 = m_Vertices[m_Triangles[i + 1]], v2 = m_Vertices[m_Triangles[i + 2]];
				Vector3 e1 = v1 - v0, e2 = v2 - v0;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				// det = -Dot(d, Cross(e1, e2)): positive when the ray meets the front (clockwise) side.
				if (mirrored ? det >= -1e-12f : det <= 1e-12f) continue;
				float inv = 1f / det;
				Vector3 s = o - v0;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) * inv;
				if (v < 0f || u + v > 1f) continue;
				float t = Vector3.Dot(e2, q) * inv;
				if (t < 0f || t >= best) continue;
				best = t; bu = u; bv = v; bestTri = i / 3;
			}
			if (bestTri < 0) return false;
			int a = m_Triangles[bestTri * 3], b = m_Triangles[bestTri * 3 + 1], c = m_Triangles[bestTri * 3 + 2];
			Vector3 w0 = tr.TransformPoint(m_Vertices[a]), w1 = tr.TransformPoint(m_Vertices[b]), w2 = tr.TransformPoint(m_Vertices[c]);
			Vector3 n = Vector3.Cross(w1 - w0, w2 - w0);
			if (!Finish(origin, dir, best, n, maxDistance, ref hit)) return false;
			hit.triangleIndex = bestTri;
			if (m_Mesh != null && m_Mesh.vertexCount == m_Vertices.Length)
			{
				Vector2[] uv = m_Mesh.uv;
				if (uv.Length == m_Vertices.Length) hit.textureCoord = uv[a] * (1f - bu - bv) + uv[b] * bu + uv[c] * bv;
			}
			return true;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		internal static float RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r)
		{
			Vector3 oc = origin - c;
			float b = Vector3.Dot(oc, dir), cc = Vector3.Dot(oc, oc) - r * r;
			float disc = b * b - cc;
			if (disc < 0f || cc < 0f) return -1f;
			float t = -b - Mathf.Sqrt(disc);
			return t >= 0f ? t : -1f;
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return hits;
			GameObject[] all;
			lock (HostScene.All) all = HostScene.All.ToArray();
			foreach (GameObject go in all)
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					RaycastHit h = new RaycastHit();
					if (c.Hit(origin, dir, distance, ref h)) hits.Add(h);
				}
			}
			return hits.OrderBy(h => h.distance).ToList();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = Cast(origin, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo); }

		// One hit per collider, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return Cast(origin, direction, distance, layerMask).ToArray(); }
	}
}
