using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Whole-mesh helpers.
	/// </summary>
	public static partial class MeshUtil
	{
		/// <summary>
		/// A separate copy of every channel and submesh, under the same name.
		/// </summary>
		public static Mesh CloneMesh(Mesh mesh)
		{
			Mesh copy = UnityEngine.Object.Instantiate(mesh) as Mesh;
			copy.name = mesh.name;
			return copy;
		}

		/// <summary>
		/// Every mesh under root (root included) in root's space, as one mesh with one submesh per
		/// distinct material; materials gets those materials in submesh order.
		/// </summary>
		public static Mesh Merge(Transform root, out Material[] materials)
		{
			var mats = new List<Material>();
			var groups = new List<List<CombineInstance>>();
			Matrix4x4 toRoot = root.worldToLocalMatrix;
			foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
			{
				Mesh m = filter.sharedMesh;
				if (m == null) continue;
				Renderer r = filter.GetComponent<Renderer>();
				Material[] own = r != null ? r.sharedMaterials : new Material[0];
				for (int s = 0; s < m.subMeshCount; s++)
				{
					Material mat = own.Length == 0 ? null : own[Mathf.Min(s, own.Length - 1)];
					int slot = mats.IndexOf(mat);
					if (slot < 0)
					{
						mats.Add(mat);
						groups.Add(new List<CombineInstance>());
						slot = mats.Count - 1;
					}
					CombineInstance ci = new CombineInstance();
					ci.mesh = m;
					ci.subMeshIndex = s;
					ci.transform = toRoot * filter.transform.localToWorldMatrix;
					groups[slot].Add(ci);
				}
			}
			CombineInstance[] parts = new CombineInstance[groups.Count];
			for (int i = 0; i < groups.Count; i++)
			{
				Mesh part = new Mesh();
				part.CombineMeshes(groups[i].ToArray(), true, true);
				parts[i].mesh = part;
				parts[i].transform = Matrix4x4.identity;
			}
			Mesh merged = new Mesh();
			merged.name = root.name;
			merged.CombineMeshes(parts, false, false);
			materials = mats.ToArray();
			return merged;
		}

		/// <summary>
		/// Tangents from the UV layout (per triangle, summed per vertex), made orthogonal to the
		/// normal; w gives the side of the bitangent.
		/// </summary>
		public static void UpdateMeshTangents(Mesh mesh)
		{
			Vector3[] v = mesh.vertices, normals = mesh.normals;
			Vector2[] uv = mesh.uv;
			int count = v.Length;
			if (normals.Length != count)
			{
				mesh.RecalculateNormals();
				normals = mesh.normals;
			}
			if (uv.Length != count) uv = new Vector2[count];
			Vector3[] tan = new Vector3[count], bit = new Vector3[count];
			int[] tris = mesh.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
				Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
				float r = d1.x * d2.y - d2.x * d1.y;
				r = r == 0f ? 0f : 1f / r;
				Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r, tdir = (e2 * d1.x - e1 * d2.x) * r;
				tan[a] += sdir;
				tan[b] += sdir;
				tan[c] += sdir;
				bit[a] += tdir;
				bit[b] += tdir;
				bit[c] += tdir;
			}
			Vector4[] tangents = new Vector4[count];
			for (int i = 0; i < count; i++)
			{
				Vector3 n = normals[i].normalized;
				Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
				tangents[i] = new Vector4(t.x, t.y, t.z, Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f);
			}
			mesh.tangents = tangents;
		}

		/// <summary>
		/// Normals with hard edges where faces meet at more than degrees: each triangle corner gets
		/// the area-weighted normal of the faces at its position that lie within the angle of its
		/// own face. A vertex whose corners end up with different normals is split.
		/// </summary>
		public static void SmoothNormalsByAngle(Mesh mesh, int degrees)
		{
			var data = new GDMesh.MeshData(mesh);
			List<GDMesh.Tri> all = data.All();
			Vector3[] area = new Vector3[all.Count];
			var around = new Dictionary<Vector3, List<int>>();
			for (int f = 0; f < all.Count; f++)
			{
				GDMesh.Tri tri = all[f];
				area[f] = Vector3.Cross(data.v[tri.b] - data.v[tri.a], data.v[tri.c] - data.v[tri.a]);
				for (int k = 0; k < 3; k++)
				{
					List<int> list;
					if (!around.TryGetValue(data.v[tri[k]], out list)) around[data.v[tri[k]]] = list = new List<int>();
					if (!list.Contains(f)) list.Add(f);
				}
			}
			var uses = new Dictionary<int, List<int>>();
			for (int f = 0; f < all.Count; f++)
			{
				GDMesh.Tri tri = all[f];
				for (int k = 0; k < 3; k++)
				{
					int i = tri[k];
					Vector3 sum = Vector3.zero;
					foreach (int o in around[data.v[i]])
						if (o == f || Vector3.Angle(area[f], area[o]) <= degrees) sum += area[o];
					Vector3 normal = sum.normalized;
					List<int> copies;
					if (!uses.TryGetValue(i, out copies))
					{
						uses[i] = new List<int> { i };
						data.n[i] = normal;
						continue;
					}
					int same = copies.FindIndex(c => Vector3.Angle(data.n[c], normal) < 0.01f);
					if (same >= 0)
					{
						tri[k] = copies[same];
						continue;
					}
					int copy = data.Copy(i);
					data.n[copy] = normal;
					copies.Add(copy);
					tri[k] = copy;
				}
			}
			data.hasN = true;
			data.Apply(mesh);
		}

		/// <summary>
		/// A copy with its axes flipped by the signs (a change of handedness, as for an OBJ file):
		/// positions, normals and tangents are scaled, and when the handedness changes (an odd
		/// number of negative signs) each triangle is reversed, so the faces keep their side.
		/// </summary>
		public static Mesh FlipMesh(Mesh mesh, Vector3 axisSigns)
		{
			Mesh copy = CloneMesh(mesh);
			Vector3[] v = copy.vertices, n = copy.normals;
			Vector4[] t = copy.tangents;
			float det = axisSigns.x * axisSigns.y * axisSigns.z < 0f ? -1f : 1f;
			for (int i = 0; i < v.Length; i++) v[i] = Vector3.Scale(v[i], axisSigns);
			for (int i = 0; i < n.Length; i++) n[i] = Vector3.Scale(n[i], axisSigns);
			for (int i = 0; i < t.Length; i++) t[i] = new Vector4(t[i].x * axisSigns.x, t[i].y * axisSigns.y, t[i].z * axisSigns.z, t[i].w * det);
			copy.vertices = v;
			copy.normals = n;
			copy.tangents = t;
			if (det < 0f)
				for (int s = 0; s < copy.subMeshCount; s++)
				{
					int[] tris = copy.GetTriangles(s);
					for (int i = 0; i < tris.Length; i += 3) Array.Reverse(tris, i, 3);
					copy.SetTriangles(tris, s);
				}
			copy.RecalculateBounds();
			return copy;
		}

		/// <summary>
		/// A triangle's size as a length (its longest edge), comparable with the sculpt's "Max Triangle Size".
		/// </summary>
		public static float triangleSize(Vector3 a, Vector3 b, Vector3 c)
		{
			return Mathf.Max(Vector3.Distance(a, b), Vector3.Distance(b, c), Vector3.Distance(c, a));
		}
	}

	/// <summary>
	/// Splits faces into smaller ones: at the face centre (three faces around it) or at the edge
	/// middles (four faces). Faces beside a split edge that are not subdivided are split at that
	/// edge too, so no vertex hangs in the middle of an edge.
	/// </summary>
	public static class Subdivide
	{
		public static void subdivide(GDController controller, bool center, bool selectionOnly, bool smooth)
		{
			List<int> faces = selectionOnly ? GDMesh.SelectedFaces(controller) : controller.GDMesh.faces.ConvertAll(f => f.Traits.ID);
			Split(controller, faces, center);
		}

		public static void subdivideSelection(GDController controller, bool center)
		{
			subdivide(controller, center, true, false);
		}

		static void Split(GDController controller, List<int> faces, bool center)
		{
			GDMesh g = controller.GDMesh;
			var chosen = new HashSet<int>(faces);
			if (chosen.Count == 0) return;
			var data = new GDMesh.MeshData(controller.mesh);
			var split = new HashSet<GDMesh.Edge>();
			if (!center)
				foreach (int id in chosen)
					split.UnionWith(g.faces[id].Edges);
			var middles = new Dictionary<long, int>();
			foreach (List<GDMesh.Tri> sub in data.subs)
			{
				var result = new List<GDMesh.Tri>();
				foreach (GDMesh.Tri tri in sub)
				{
					int a = tri.a, b = tri.b, c = tri.c;
					if (center)
					{
						if (!chosen.Contains(tri.tag))
						{
							result.Add(tri);
							continue;
						}
						int m = data.Average(a, b, c);
						result.Add(new GDMesh.Tri(a, b, m, tri.tag));
						result.Add(new GDMesh.Tri(b, c, m, -1));
						result.Add(new GDMesh.Tri(c, a, m, -1));
						continue;
					}
					GDMesh.Face f = g.faces[tri.tag];
					int[] corner = { a, b, c };
					int[] mid = new int[3];
					int cuts = 0;
					for (int k = 0; k < 3; k++)
					{
						mid[k] = -1;
						GDMesh.Edge e = null;
						foreach (GDMesh.Edge x in f.Edges)
							if ((x.Vertex0 == f.Vertices[k] && x.Vertex1 == f.Vertices[(k + 1) % 3]) || (x.Vertex1 == f.Vertices[k] && x.Vertex0 == f.Vertices[(k + 1) % 3])) e = x;
						if (e == null || !split.Contains(e)) continue;
						int ia = corner[k], ib = corner[(k + 1) % 3];
						long key = Math.Min(ia, ib) * 1000000007L + Math.Max(ia, ib);
						if (!middles.TryGetValue(key, out mid[k]))
						{
							mid[k] = data.Lerp(ia, ib, 0.5f);
							middles.Add(key, mid[k]);
						}
						cuts++;
					}
					if (cuts == 0)
					{
						result.Add(tri);
						continue;
					}
					// r: the corner the split edges start from (for two cuts, edges r and r+1).
					int r = 0;
					if (cuts == 1) r = Array.FindIndex(mid, x => x >= 0);
					else if (cuts == 2) r = (Array.FindIndex(mid, x => x < 0) + 1) % 3;
					int p0 = corner[r], p1 = corner[(r + 1) % 3], p2 = corner[(r + 2) % 3];
					int m0 = mid[r], m1 = mid[(r + 1) % 3], m2 = mid[(r + 2) % 3];
					if (cuts == 1)
					{
						result.Add(new GDMesh.Tri(p0, m0, p2, tri.tag));
						result.Add(new GDMesh.Tri(m0, p1, p2, -1));
					}
					else if (cuts == 2)
					{
						result.Add(new GDMesh.Tri(m0, p1, m1, tri.tag));
						result.Add(new GDMesh.Tri(p0, m0, m1, -1));
						result.Add(new GDMesh.Tri(p0, m1, p2, -1));
					}
					else
					{
						result.Add(new GDMesh.Tri(m0, m1, m2, tri.tag));
						result.Add(new GDMesh.Tri(p0, m0, m2, -1));
						result.Add(new GDMesh.Tri(m0, p1, m1, -1));
						result.Add(new GDMesh.Tri(m2, m1, p2, -1));
					}
				}
				sub.Clear();
				sub.AddRange(result);
			}
			GDMesh.Commit(controller, data);
		}
	}

	public static class MeshBuildUtil
	{
		/// <summary>
		/// Pairs each triangle with the neighbour across one of its edges (same element) that makes
		/// the best quad, and records the pair in Face.quadMatch. A pair makes a quad when:
		/// - planarTolerance: the two faces' normals differ by at most this many degrees;
		/// - maxAngle: no corner of the quad is further than this from a right angle (strictly, so
		///   90 takes any convex quad);
		/// - shapeTolerance: the corners opposite the shared edge are within this of a right angle,
		///   so the shared edge is the quad's diagonal;
		/// - the quad is convex (the diagonals cross).
		/// clear drops the pairs found before.
		/// </summary>
		public static void Quadrangulate(GDMesh mesh, float maxAngle, float planarTolerance, float shapeTolerance, bool clear, bool selectionOnly)
		{
			if (clear)
				foreach (GDMesh.Face f in mesh.faces) f.quadMatch = -1;
			foreach (GDMesh.Face f in mesh.faces)
			{
				if (f.quadMatch != -1) continue;
				GDMesh.Face best = null;
				float bestScore = float.PositiveInfinity;
				foreach (GDMesh.Edge e in f.Edges)
				{
					if (e.Faces.Count != 2) continue;
					GDMesh.Face g = e.Faces[0] == f ? e.Faces[1] : e.Faces[0];
					if (g.quadMatch != -1 || g.Element != f.Element) continue;
					float score = QuadScore(f, g, e, maxAngle, planarTolerance, shapeTolerance);
					if (score < bestScore)
					{
						bestScore = score;
						best = g;
					}
				}
				if (best == null) continue;
				f.quadMatch = best.Traits.ID;
				best.quadMatch = f.Traits.ID;
			}
		}

		/// <summary>
		/// The summed distance of the four corners from right angles, or infinity when f and g do
		/// not make a quad.
		/// </summary>
		static float QuadScore(GDMesh.Face f, GDMesh.Face g, GDMesh.Edge shared, float maxAngle, float planarTolerance, float shapeTolerance)
		{
			if (Vector3.Angle(f.Normal, g.Normal) > planarTolerance) return float.PositiveInfinity;
			GDMesh.Vertex p = f.Vertices.Find(v => v != shared.Vertex0 && v != shared.Vertex1);
			GDMesh.Vertex q = g.Vertices.Find(v => v != shared.Vertex0 && v != shared.Vertex1);
			if (p == null || q == null) return float.PositiveInfinity;
			Vector3[] loop = { p.Traits.pos, shared.Vertex0.Traits.pos, q.Traits.pos, shared.Vertex1.Traits.pos };
			Vector3 normal = f.Normal + g.Normal;
			Vector3 diagonal = loop[2] - loop[0];
			if (Vector3.Dot(Vector3.Cross(diagonal, loop[1] - loop[0]), normal) * Vector3.Dot(Vector3.Cross(diagonal, loop[3] - loop[0]), normal) >= 0f)
				return float.PositiveInfinity;
			float score = 0f;
			for (int k = 0; k < 4; k++)
			{
				float angle = Vector3.Angle(loop[(k + 3) % 4] - loop[k], loop[(k + 1) % 4] - loop[k]);
				float off = Mathf.Abs(angle - 90f);
				if (off >= maxAngle || (k % 2 == 0 && off > shapeTolerance)) return float.PositiveInfinity;
				score += off;
			}
			return score;
		}
	}
}
