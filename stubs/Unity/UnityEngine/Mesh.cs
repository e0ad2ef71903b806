// Stand-in for Unity's UnityEngine.Mesh and CombineInstance (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals;
		Vector4[] m_Tangents;
		Vector2[] m_UV;
		Vector2[] m_UV2;
		Color[] m_Colors;
		List<int[]> m_Indices = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Mesh() { }

		internal override Object CloneAsset()
		{
			Mesh m = (Mesh)base.CloneAsset();
			m.m_Vertices = Copy(m_Vertices);
			m.m_Normals = Copy(m_Normals);
			m.m_Tangents = Copy(m_Tangents);
			m.m_UV = Copy(m_UV);
			m.m_UV2 = Copy(m_UV2);
			m.m_Colors = Copy(m_Colors);
			m.m_Indices = m_Indices.Select(a => Copy(a)).ToList();
			return m;
		}

		static T[] Copy<T>(T[] a) { return a == null ? null : (T[])a.Clone(); }
		static T[] Get<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		// A channel must match the vertex count (an empty array removes it), as Unity checks.
		T[] Channel<T>(T[] value, string channel, T[] current)
		{
			if (value == null || value.Length == 0) return null;
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return current;
			}
			return (T[])value.Clone();
		}

		static T[] Resize<T>(T[] a, int n)
		{
			if (a == null) return null;
			Array.Resize(ref a, n);
			return a;
		}

		public Vector3[] vertices
		{
			get { return Get(m_Vertices); }
			set
			{
				Vector3[] v = value ?? new Vector3[0];
				if (v.Length < m_Vertices.Length)
					foreach (int[] sub in m_Indices)
						foreach (int i in sub)
							if (i >= v.Length) { Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array."); return; }
				int n = v.Length;
				m_Normals = Resize(m_Normals, n);
				m_Tangents = Resize(m_Tangents, n);
				m_UV = Resize(m_UV, n);
				m_UV2 = Resize(m_UV2, n);
				m_Colors = Resize(m_Colors, n);
				m_Vertices = (Vector3[])v.Clone();
			}
		}
		public int vertexCount { get { return m_Vertices.Length; } }
		public Vector3[] normals { get { return Get(m_Normals); } set { m_Normals = Channel(value, "normals", m_Normals); } }
		public Vector4[] tangents { get { return Get(m_Tangents); } set { m_Tangents = Channel(value, "tangents", m_Tangents); } }
		public Vector2[] uv { get { return Get(m_UV); } set { m_UV = Channel(value, "uv", m_UV); } }
		public Vector2[] uv2 { get { return Get(m_UV2); } set { m_UV2 = Channel(value, "uv2", m_UV2); } }
		public Color[] colors { get { return Get(m_Colors); } set { m_Colors = Channel(value, "colors", m_Colors); } }

		/// <summary>
		/// Read-only in this stub, unlike Unity's Mesh.bounds, which can also be assigned. Here it
		/// changes only through RecalculateBounds, which the triangles setter, SetTriangles and
		/// CombineMeshes call, or when Clear resets it to a zero-size box at the origin.
		/// </summary>
		public Bounds bounds { get { return m_Bounds; } }

		public int subMeshCount
		{
			get { return m_Indices.Count; }
			set
			{
				if (value < 0) { Debug.LogError("Mesh.subMeshCount must not be negative."); return; }
				while (m_Indices.Count < value) m_Indices.Add(new int[0]);
				if (m_Indices.Count > value) m_Indices.RemoveRange(value, m_Indices.Count - value);
			}
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for (int i = 0; i < m_Indices.Count; i++) all.AddRange(TrianglesOf(i));
				return all.ToArray();
			}
			set
			{
				int[] t = value ?? new int[0];
				if (!CheckIndices(t)) return;
				m_Indices = new List<int[]> { (int[])t.Clone() };
				RecalculateBounds();
			}
		}

		bool CheckIndices(int[] indices)
		{
			if (indices.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return false; }
			foreach (int i in indices)
				if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return false; }
			return true;
		}

		int[] TrianglesOf(int submesh) { return (int[])m_Indices[submesh].Clone(); }

		public int[] GetTriangles(int submesh)
		{
			if (submesh < 0 || submesh >= m_Indices.Count) { Debug.LogError("Failed getting triangles. Submesh index is out of bounds."); return new int[0]; }
			return TrianglesOf(submesh);
		}
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= m_Indices.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
			int[] t = triangles ?? new int[0];
			if (!CheckIndices(t)) return;
			m_Indices[submesh] = (int[])t.Clone();
			RecalculateBounds();
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = keepVertexLayout && m_Normals != null ? new Vector3[0] : null;
			m_Tangents = keepVertexLayout && m_Tangents != null ? new Vector4[0] : null;
			m_UV = keepVertexLayout && m_UV != null ? new Vector2[0] : null;
			m_UV2 = keepVertexLayout && m_UV2 != null ? new Vector2[0] : null;
			m_Colors = keepVertexLayout && m_Colors != null ? new Color[0] : null;
			m_Indices = new List<int[]> { new int[0] };
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted face normals summed per vertex index.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
				Vector3 f = Vector3.Cross(b - a, c - a);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<CombineInstance> parts = combine.Where(c => c.mesh != null).ToList();
			bool hasN = parts.Any(c => c.mesh.m_Normals != null), hasT = parts.Any(c => c.mesh.m_Tangents != null);
			bool hasUV = parts.Any(c => c.mesh.m_UV != null), hasUV2 = parts.Any(c => c.mesh.m_UV2 != null), hasC = parts.Any(c => c.mesh.m_Colors != null);
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector4> tg = new List<Vector4>();
			List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
			List<Color> col = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in parts)
			{
				Mesh m = ci.mesh;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				Matrix4x4 nmat = mat.inverse.transpose;
				int offset = v.Count, count = m.m_Vertices.Length;
				for (int i = 0; i < count; i++)
				{
					v.Add(mat.MultiplyPoint3x4(m.m_Vertices[i]));
					if (hasN) n.Add(m.m_Normals != null ? nmat.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
					if (hasT)
					{
						Vector4 t = m.m_Tangents != null ? m.m_Tangents[i] : Vector4.zero;
						Vector3 d = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
						tg.Add(new Vector4(d.x, d.y, d.z, t.w));
					}
					if (hasUV) uv.Add(m.m_UV != null ? m.m_UV[i] : Vector2.zero);
					if (hasUV2) uv2.Add(m.m_UV2 != null ? m.m_UV2[i] : Vector2.zero);
					if (hasC) col.Add(m.m_Colors != null ? m.m_Colors[i] : Color.white);
				}
				int[] tris = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_Indices.Count ? m.TrianglesOf(ci.subMeshIndex) : new int[0];
				bool flip = mat.determinant < 0f;
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					if (flip) { int s = tris[i + 1]; tris[i + 1] = tris[i + 2]; tris[i + 2] = s; }
				}
				for (int i = 0; i < tris.Length; i++) tris[i] += offset;
				if (mergeSubMeshes) merged.AddRange(tris);
				else subs.Add(tris);
			}
			m_Vertices = v.ToArray();
			m_Normals = hasN ? n.ToArray() : null;
			m_Tangents = hasT ? tg.ToArray() : null;
			m_UV = hasUV ? uv.ToArray() : null;
			m_UV2 = hasUV2 ? uv2.ToArray() : null;
			m_Colors = hasC ? col.ToArray() : null;
			if (mergeSubMeshes || subs.Count == 0) subs = new List<int[]> { merged.ToArray() };
			m_Indices = subs;
			RecalculateBounds();
		}
	}

	// Unity's built-in primitive meshes in their plainest form (same sizes and orientation as Unity's).
	static class PrimitiveMeshes
	{
		static readonly Dictionary<PrimitiveType, Mesh> s_Cache = new Dictionary<PrimitiveType, Mesh>();

		public static Mesh Get(PrimitiveType type)
		{
			Mesh m;
			if (s_Cache.TryGetValue(type, out m) && m != null) return m;
			Builder b = new Builder();
			switch (type)
			{
				case PrimitiveType.Cube: Cube(b); break;
				case PrimitiveType.Sphere: Sphere(b); break;
				case PrimitiveType.Capsule: Capsule(b); break;
				case PrimitiveType.Cylinder: Cylinder(b); break;
				case PrimitiveType.Plane: Plane(b); break;
				case PrimitiveType.Quad: b.Quad(new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), Vector3.back); break;
			}
			m = b.Build(type.ToString());
			s_Cache[type] = m;
			return m;
		}

		class Builder
		{
			public List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			public List<Vector2> uv = new List<Vector2>();
			public List<int> t = new List<int>();

			public int Add(Vector3 p, Vector3 normal, Vector2 texcoord) { v.Add(p); n.Add(normal); uv.Add(texcoord); return v.Count - 1; }

			// Unity's front faces wind clockwise: Cross(b - a, c - a) points along the outward normal.
			public void Tri(int a, int b, int c)
			{
				Vector3 f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
				if (Vector3.Dot(f, n[a] + n[b] + n[c]) < 0f) { int s = b; b = c; c = s; }
				t.Add(a); t.Add(b); t.Add(c);
			}

			// Corners counter-clockwise in the face's own UV frame (p0 at uv 0,0, p1 at 1,0, p2 at 1,1, p3 at 0,1).
			public void Quad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal)
			{
				int a = Add(p0, normal, new Vector2(0, 0)), b = Add(p1, normal, new Vector2(1, 0)), c = Add(p2, normal, new Vector2(1, 1)), d = Add(p3, normal, new Vector2(0, 1));
				Tri(a, b, c); Tri(a, c, d);
			}

			public Mesh Build(string name)
			{
				Mesh m = new Mesh();
				m.name = name;
				m.vertices = v.ToArray();
				m.normals = n.ToArray();
				m.uv = uv.ToArray();
				m.triangles = t.ToArray();
				return m;
			}
		}

		static void Cube(Builder b)
		{
			float h = 0.5f;
			b.Quad(new Vector3(-h, -h, -h), new Vector3(h, -h, -h), new Vector3(h, h, -h), new Vector3(-h, h, -h), Vector3.back);
			b.Quad(new Vector3(h, -h, h), new Vector3(-h, -h, h), new Vector3(-h, h, h), new Vector3(h, h, h), Vector3.forward);
			b.Quad(new Vector3(-h, -h, h), new Vector3(-h, -h, -h), new Vector3(-h, h, -h), new Vector3(-h, h, h), Vector3.left);
			b.Quad(new Vector3(h, -h, -h), new Vector3(h, -h, h), new Vector3(h, h, h), new Vector3(h, h, -h), Vector3.right);
			b.Quad(new Vector3(-h, h, -h), new Vector3(h, h, -h), new Vector3(h, h, h), new Vector3(-h, h, h), Vector3.up);
			b.Quad(new Vector3(-h, -h, h), new Vector3(h, -h, h), new Vector3(h, -h, -h), new Vector3(-h, -h, -h), Vector3.down);
		}

		static void Plane(Builder b)
		{
			int cells = 10;
			for (int z = 0; z <= cells; z++)
				for (int x = 0; x <= cells; x++)
					b.Add(new Vector3(5f - x, 0f, 5f - z), Vector3.up, new Vector2((float)x / cells, (float)z / cells));
			for (int z = 0; z < cells; z++)
				for (int x = 0; x < cells; x++)
				{
					int i = z * (cells + 1) + x;
					b.Tri(i, i + 1, i + cells + 2);
					b.Tri(i, i + cells + 2, i + cells + 1);
				}
		}

		// Rings of (segments + 1) vertices from bottom to top; each ring has a height, radius and normal y.
		static void Lathe(Builder b, List<float> ys, List<float> radii, List<Vector2> normals, int segments)
		{
			int start = b.v.Count;
			for (int r = 0; r < ys.Count; r++)
				for (int s = 0; s <= segments; s++)
				{
					float a = 2f * Mathf.PI * s / segments;
					Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
					Vector3 nrm = (dir * normals[r].x + Vector3.up * normals[r].y).normalized;
					b.Add(new Vector3(dir.x * radii[r], ys[r], dir.z * radii[r]), nrm, new Vector2((float)s / segments, (float)r / (ys.Count - 1)));
				}
			for (int r = 0; r + 1 < ys.Count; r++)
				for (int s = 0; s < segments; s++)
				{
					int i = start + r * (segments + 1) + s, j = i + segments + 1;
					if (radii[r] > 0f) b.Tri(i, i + 1, j + 1);
					if (radii[r + 1] > 0f) b.Tri(i, j + 1, j);
				}
		}

		static void Sphere(Builder b)
		{
			List<float> ys = new List<float>(), rs = new List<float>();
			List<Vector2> ns = new List<Vector2>();
			int rings = 16;
			for (int r = 0; r <= rings; r++)
			{
				float a = Mathf.PI * r / rings - Mathf.PI / 2f;
				ys.Add(0.5f * Mathf.Sin(a)); rs.Add(r == 0 || r == rings ? 0f : 0.5f * Mathf.Cos(a)); ns.Add(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
			}
			Lathe(b, ys, rs, ns, 24);
		}

		static void Capsule(Builder b)
		{
			List<float> ys = new List<float>(), rs = new List<float>();
			List<Vector2> ns = new List<Vector2>();
			int half = 8;
			for (int r = 0; r <= half; r++)
			{
				float a = Mathf.PI / 2f * r / half - Mathf.PI / 2f;
				ys.Add(-0.5f + 0.5f * Mathf.Sin(a)); rs.Add(r == 0 ? 0f : 0.5f * Mathf.Cos(a)); ns.Add(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
			}
			for (int r = 0; r <= half; r++)
			{
				float a = Mathf.PI / 2f * r / half;
				ys.Add(0.5f + 0.5f * Mathf.Sin(a)); rs.Add(r == half ? 0f : 0.5f * Mathf.Cos(a)); ns.Add(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
			}
			Lathe(b, ys, rs, ns, 24);
		}

		static void Cylinder(Builder b)
		{
			int segments = 20;
			Lathe(b, new List<float> { -1f, 1f }, new List<float> { 0.5f, 0.5f }, new List<Vector2> { new Vector2(1, 0), new Vector2(1, 0) }, segments);
			foreach (float y in new float[] { -1f, 1f })
			{
				Vector3 nrm = new Vector3(0f, y, 0f);
				int c = b.Add(new Vector3(0f, y, 0f), nrm, new Vector2(0.5f, 0.5f));
				for (int s = 0; s < segments; s++)
				{
					float a0 = 2f * Mathf.PI * s / segments, a1 = 2f * Mathf.PI * (s + 1) / segments;
					int i = b.Add(new Vector3(0.5f * Mathf.Cos(a0), y, 0.5f * Mathf.Sin(a0)), nrm, new Vector2(0.5f + 0.5f * Mathf.Cos(a0), 0.5f + 0.5f * Mathf.Sin(a0)));
					int j = b.Add(new Vector3(0.5f * Mathf.Cos(a1), y, 0.5f * Mathf.Sin(a1)), nrm, new Vector2(0.5f + 0.5f * Mathf.Cos(a1), 0.5f + 0.5f * Mathf.Sin(a1)));
					b.Tri(c, i, j);
				}
			}
		}
	}
}
