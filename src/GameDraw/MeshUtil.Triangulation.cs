using System.Collections;
using System.Collections.Generic;
using Poly2Tri;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Outline triangulation (through Poly2Tri) and vertex splitting.
	/// </summary>
	public static partial class MeshUtil
	{
		/// <summary>
		/// Triangulates a closed outline of Vector2 (or Vector3 x,y) points lying in the XZ plane at the
		/// given height: vertex i is point i at (x, height, y). The faces look up (+Y), or down when flip
		/// is set; twoSided adds the reversed copy of every triangle on the same vertices.
		/// </summary>
		public static void Triangulate(ArrayList points, ref Mesh mesh, bool flip, bool twoSided = false, float height = 0f)
		{
			TriangulateWithHoles(points, null, ref mesh, flip, twoSided, height);
		}

		/// <summary>
		/// As Triangulate; the hole outlines follow the outer one in the vertex list, in order.
		/// </summary>
		public static void TriangulateWithHoles(ArrayList points, List<ArrayList> holes, ref Mesh mesh, bool flip, bool twoSided, float height = 0f)
		{
			List<Vector2> all = new List<Vector2>();
			Dictionary<TriangulationPoint, int> index = new Dictionary<TriangulationPoint, int>();
			Polygon poly = new Polygon(Outline(points, all, index));
			if (holes != null)
				foreach (ArrayList hole in holes)
				{
					List<PolygonPoint> h = Outline(hole, all, index);
					if (h.Count >= 3) poly.AddHole(new Polygon(h));
				}

			List<int> tris = new List<int>();
			if (index.Count >= 3)
			{
				P2T.Triangulate(poly);
				foreach (DelaunayTriangle t in poly.Triangles)
				{
					// Poly2Tri gives counter-clockwise (x,y) triangles; Unity's front faces are clockwise,
					// so (a,c,b) looks up (+Y) once (x,y) lies on (x,z).
					int a = index[t.Points[0]], b = index[t.Points[1]], c = index[t.Points[2]];
					if (flip) tris.AddRange(new int[] { a, b, c });
					else tris.AddRange(new int[] { a, c, b });
				}
			}
			if (twoSided)
			{
				int n = tris.Count;
				for (int i = 0; i < n; i += 3)
					tris.AddRange(new int[] { tris[i], tris[i + 2], tris[i + 1] });
			}

			Vector3[] vertices = new Vector3[all.Count];
			Vector3[] normals = new Vector3[all.Count];
			Vector2[] uv = new Vector2[all.Count];
			Rect r = Bounds2D(all);
			for (int i = 0; i < all.Count; i++)
			{
				vertices[i] = new Vector3(all[i].x, height, all[i].y);
				normals[i] = flip ? Vector3.down : Vector3.up;
				uv[i] = new Vector2(r.width > 0 ? (all[i].x - r.x) / r.width : 0f, r.height > 0 ? (all[i].y - r.y) / r.height : 0f);
			}
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uv;
			mesh.triangles = tris.ToArray();
			mesh.RecalculateBounds();
		}

		/// <summary>
		/// Reads an outline into the shared point list; a repeated closing point is dropped.
		/// </summary>
		static List<PolygonPoint> Outline(ArrayList points, List<Vector2> all, Dictionary<TriangulationPoint, int> index)
		{
			List<PolygonPoint> outline = new List<PolygonPoint>();
			int n = points.Count;
			if (n > 1 && ToVector2(points[0]) == ToVector2(points[n - 1])) n--;
			for (int i = 0; i < n; i++)
			{
				Vector2 p = ToVector2(points[i]);
				PolygonPoint pp = new PolygonPoint(p.x, p.y);
				index[pp] = all.Count;
				all.Add(p);
				outline.Add(pp);
			}
			return outline;
		}

		static Vector2 ToVector2(object o)
		{
			if (o is Vector3)
			{
				Vector3 v = (Vector3)o;
				return new Vector2(v.x, v.y);
			}
			return (Vector2)o;
		}

		static Rect Bounds2D(List<Vector2> pts)
		{
			if (pts.Count == 0) return new Rect(0, 0, 0, 0);
			Vector2 min = pts[0], max = pts[0];
			foreach (Vector2 p in pts)
			{
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		/// <summary>
		/// Gives every triangle corner its own vertex (copying each channel that has one entry per
		/// vertex), so faces can take their own normals and UVs. Submeshes keep their triangles in order.
		/// </summary>
		public static void MakeVerticesUnique(ref Mesh mesh)
		{
			Vector3[] v = mesh.vertices;
			int n = v.Length;
			Vector3[] nrm = mesh.normals;
			Vector4[] tan = mesh.tangents;
			Vector2[] uv = mesh.uv;
			Vector2[] uv2 = mesh.uv2;
			Color[] col = mesh.colors;
			int subCount = mesh.subMeshCount;
			int[][] subs = new int[subCount][];
			int total = 0;
			for (int s = 0; s < subCount; s++)
			{
				subs[s] = mesh.GetTriangles(s);
				total += subs[s].Length;
			}

			Vector3[] nv = new Vector3[total];
			Vector3[] nn = nrm.Length == n ? new Vector3[total] : null;
			Vector4[] nt = tan.Length == n ? new Vector4[total] : null;
			Vector2[] nu = uv.Length == n ? new Vector2[total] : null;
			Vector2[] nu2 = uv2.Length == n ? new Vector2[total] : null;
			Color[] nc = col.Length == n ? new Color[total] : null;
			int w = 0;
			for (int s = 0; s < subCount; s++)
				for (int i = 0; i < subs[s].Length; i++, w++)
				{
					int o = subs[s][i];
					nv[w] = v[o];
					if (nn != null) nn[w] = nrm[o];
					if (nt != null) nt[w] = tan[o];
					if (nu != null) nu[w] = uv[o];
					if (nu2 != null) nu2[w] = uv2[o];
					if (nc != null) nc[w] = col[o];
					subs[s][i] = w;
				}

			mesh.Clear();
			mesh.vertices = nv;
			if (nn != null) mesh.normals = nn;
			if (nt != null) mesh.tangents = nt;
			if (nu != null) mesh.uv = nu;
			if (nu2 != null) mesh.uv2 = nu2;
			if (nc != null) mesh.colors = nc;
			mesh.subMeshCount = subCount;
			for (int s = 0; s < subCount; s++) mesh.SetTriangles(subs[s], s);
			mesh.RecalculateBounds();
		}
	}
}
