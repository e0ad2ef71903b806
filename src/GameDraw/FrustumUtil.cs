using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Box selection: the four rays through the corners of the dragged box bound a pyramid;
	/// frustum holds the inward normals of its four sides, matching rays[i] to rays[i + 1].
	/// </summary>
	public static class FrustumUtil
	{
		public static Vector3[] frustum;
		public static Ray[] rays;
		public static Matrix4x4 localmatrix = Matrix4x4.identity;

		/// <summary>
		/// Moves rays and planes into the space that toLocal maps to, so mesh-space positions
		/// can be tested directly.
		/// </summary>
		public static void ApplyMatrix(Matrix4x4 toLocal, Matrix4x4 toWorld)
		{
			for (int i = 0; i < rays.Length; i++)
			{
				Vector3 origin = Transform(toLocal, rays[i].origin, 1f);
				Vector3 direction = Transform(toLocal, rays[i].direction, 0f);
				rays[i] = new Ray(origin, direction);
			}
			if (frustum != null)
				frustum = SideNormals(rays);
		}

		public static bool PointInFrustum(GDMesh.Vertex v)
		{
			return Inside(v.Traits.pos);
		}

		public static bool LineInFrustum(GDMesh.Edge e)
		{
			return Inside(e.Vertex0.Traits.pos) && Inside(e.Vertex1.Traits.pos);
		}

		public static bool ElementInFrustum(GDMesh.Element element)
		{
			if (element.Faces.Count == 0) return false;
			foreach (GDMesh.Face f in element.Faces)
				foreach (GDMesh.Vertex v in f.Vertices)
					if (!Inside(v.Traits.pos)) return false;
			return true;
		}

		/// <summary>
		/// A box of no width or height has zero normals and so holds nothing.
		/// </summary>
		static bool Inside(Vector3 p)
		{
			for (int i = 0; i < 4; i++)
				if (Vector3.Dot(frustum[i], p - rays[i].origin) <= 0f) return false;
			return true;
		}

		internal static Vector3[] SideNormals(Ray[] rays)
		{
			var normals = new Vector3[4];
			Vector3 center = Vector3.zero;
			for (int i = 0; i < 4; i++) center += rays[i].origin + rays[i].direction;
			center /= 4f;
			for (int i = 0; i < 4; i++)
			{
				Ray a = rays[i], b = rays[(i + 1) % 4];
				Vector3 n = Vector3.Cross(a.direction, b.origin + b.direction - a.origin);
				if (n.sqrMagnitude < 1e-12f) continue;
				n = n.normalized;
				if (Vector3.Dot(n, center - a.origin) < 0f) n = -n;
				normals[i] = n;
			}
			return normals;
		}

		static Vector3 Transform(Matrix4x4 m, Vector3 p, float w)
		{
			return new Vector3(
				m[0, 0] * p.x + m[0, 1] * p.y + m[0, 2] * p.z + m[0, 3] * w,
				m[1, 0] * p.x + m[1, 1] * p.y + m[1, 2] * p.z + m[1, 3] * w,
				m[2, 0] * p.x + m[2, 1] * p.y + m[2, 2] * p.z + m[2, 3] * w);
		}
	}
}
