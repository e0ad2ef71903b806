using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The modelling edits: each reads the Unity mesh into a MeshData, changes it, writes it back and
	/// rebuilds the controller's topology.
	/// </summary>
	public partial class GDMesh
	{
		/// <summary>
		/// One Unity triangle while editing; tag is the face ID it came from (-1 for new ones).
		/// </summary>
		internal class Tri
		{
			public int a, b, c, tag;

			public Tri(int a, int b, int c, int tag)
			{
				this.a = a;
				this.b = b;
				this.c = c;
				this.tag = tag;
			}

			public int this[int k]
			{
				get { return k == 0 ? a : k == 1 ? b : c; }
				set
				{
					if (k == 0) a = value;
					else if (k == 1) b = value;
					else c = value;
				}
			}
		}

		/// <summary>
		/// Every channel of a mesh as lists, and its triangles per submesh.
		/// </summary>
		internal class MeshData
		{
			public List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			public List<Vector4> t = new List<Vector4>();
			public List<Vector2> uv = new List<Vector2>(), uv2 = new List<Vector2>();
			public List<Color> col = new List<Color>();
			public bool hasN, hasT, hasUV, hasUV2, hasC;
			public List<List<Tri>> subs = new List<List<Tri>>();

			public MeshData(Mesh mesh)
			{
				v.AddRange(mesh.vertices);
				Vector3[] normals = mesh.normals;
				Vector4[] tangents = mesh.tangents;
				Vector2[] uvs = mesh.uv, uvs2 = mesh.uv2;
				Color[] colors = mesh.colors;
				hasN = normals.Length == v.Count;
				hasT = tangents.Length == v.Count;
				hasUV = uvs.Length == v.Count;
				hasUV2 = uvs2.Length == v.Count;
				hasC = colors.Length == v.Count;
				for (int i = 0; i < v.Count; i++)
				{
					n.Add(hasN ? normals[i] : Vector3.zero);
					t.Add(hasT ? tangents[i] : Vector4.zero);
					uv.Add(hasUV ? uvs[i] : Vector2.zero);
					uv2.Add(hasUV2 ? uvs2[i] : Vector2.zero);
					col.Add(hasC ? colors[i] : Color.white);
				}
				int face = 0;
				for (int s = 0; s < mesh.subMeshCount; s++)
				{
					var list = new List<Tri>();
					int[] tris = mesh.GetTriangles(s);
					for (int k = 0; k + 2 < tris.Length; k += 3)
						list.Add(new Tri(tris[k], tris[k + 1], tris[k + 2], face++));
					subs.Add(list);
				}
			}

			/// <summary>
			/// All triangles in face-ID order.
			/// </summary>
			public List<Tri> All()
			{
				var all = new List<Tri>();
				foreach (List<Tri> s in subs) all.AddRange(s);
				return all;
			}

			public int SubmeshOf(Tri tri)
			{
				for (int s = 0; s < subs.Count; s++)
					if (subs[s].Contains(tri)) return s;
				return -1;
			}

			public int Copy(int i)
			{
				v.Add(v[i]);
				n.Add(n[i]);
				t.Add(t[i]);
				uv.Add(uv[i]);
				uv2.Add(uv2[i]);
				col.Add(col[i]);
				return v.Count - 1;
			}

			/// <summary>
			/// A new vertex between a and b (f = 0 gives a), every channel interpolated.
			/// </summary>
			public int Lerp(int a, int b, float f)
			{
				v.Add(Vector3.Lerp(v[a], v[b], f));
				n.Add(Vector3.Lerp(n[a], n[b], f).normalized);
				t.Add(Vector4.Lerp(t[a], t[b], f));
				uv.Add(Vector2.Lerp(uv[a], uv[b], f));
				uv2.Add(Vector2.Lerp(uv2[a], uv2[b], f));
				col.Add(Color.Lerp(col[a], col[b], f));
				return v.Count - 1;
			}

			/// <summary>
			/// A new vertex at the middle of a, b and c, every channel averaged.
			/// </summary>
			public int Average(int a, int b, int c)
			{
				const float third = 1f / 3f;
				v.Add((v[a] + v[b] + v[c]) * third);
				n.Add((n[a] + n[b] + n[c]).normalized);
				t.Add((t[a] + t[b] + t[c]) * third);
				uv.Add((uv[a] + uv[b] + uv[c]) * third);
				uv2.Add((uv2[a] + uv2[b] + uv2[c]) * third);
				col.Add((col[a] + col[b] + col[c]) * third);
				return v.Count - 1;
			}

			public Vector3 Normal(Tri tri)
			{
				return Vector3.Cross(v[tri.b] - v[tri.a], v[tri.c] - v[tri.a]).normalized;
			}

			/// <summary>
			/// Drops vertices no triangle uses (keeping the order of the rest).
			/// </summary>
			public void RemoveUnused()
			{
				bool[] used = new bool[v.Count];
				foreach (List<Tri> s in subs)
					foreach (Tri tri in s)
						used[tri.a] = used[tri.b] = used[tri.c] = true;
				int[] map = new int[v.Count];
				int next = 0;
				for (int i = 0; i < v.Count; i++)
				{
					map[i] = used[i] ? next : -1;
					if (!used[i]) continue;
					v[next] = v[i];
					n[next] = n[i];
					t[next] = t[i];
					uv[next] = uv[i];
					uv2[next] = uv2[i];
					col[next] = col[i];
					next++;
				}
				int extra = v.Count - next;
				v.RemoveRange(next, extra);
				n.RemoveRange(next, extra);
				t.RemoveRange(next, extra);
				uv.RemoveRange(next, extra);
				uv2.RemoveRange(next, extra);
				col.RemoveRange(next, extra);
				foreach (List<Tri> s in subs)
					foreach (Tri tri in s)
					{
						tri.a = map[tri.a];
						tri.b = map[tri.b];
						tri.c = map[tri.c];
					}
			}

			public void Apply(Mesh mesh)
			{
				RemoveUnused();
				mesh.Clear();
				mesh.vertices = v.ToArray();
				if (hasN) mesh.normals = n.ToArray();
				if (hasT) mesh.tangents = t.ToArray();
				if (hasUV) mesh.uv = uv.ToArray();
				if (hasUV2) mesh.uv2 = uv2.ToArray();
				if (hasC) mesh.colors = col.ToArray();
				mesh.subMeshCount = subs.Count;
				for (int s = 0; s < subs.Count; s++)
				{
					int[] tris = new int[subs[s].Count * 3];
					for (int k = 0; k < subs[s].Count; k++)
					{
						tris[k * 3] = subs[s][k].a;
						tris[k * 3 + 1] = subs[s][k].b;
						tris[k * 3 + 2] = subs[s][k].c;
					}
					mesh.SetTriangles(tris, s);
				}
				mesh.RecalculateBounds();
			}

			/// <summary>
			/// Old face ID -> new face ID, for the triangles that kept their tag.
			/// </summary>
			public Dictionary<int, int> FaceMap()
			{
				var map = new Dictionary<int, int>();
				int id = 0;
				foreach (List<Tri> s in subs)
					foreach (Tri tri in s)
					{
						if (tri.tag >= 0) map[tri.tag] = id;
						id++;
					}
				return map;
			}
		}

		/// <summary>
		/// Writes the data into the controller's mesh and builds its topology again.
		/// </summary>
		internal static GDMesh Commit(GDController controller, MeshData data)
		{
			data.Apply(controller.mesh);
			controller.built = false;
			controller.CheckAndBuild(false);
			return controller.GDMesh;
		}

		/// <summary>
		/// The face IDs the current selection covers: the selected triangles, the faces of the
		/// selected elements, or the faces whose corners are all selected (vertex and edge mode).
		/// </summary>
		internal static List<int> SelectedFaces(GDController controller)
		{
			MeshSelection s = controller.selection;
			GDMesh g = controller.GDMesh;
			var result = new List<int>();
			if (s.selectionType == MeshSelection.SelectionType.Triangle)
				result.AddRange(s.selectedTriangles);
			else if (s.selectionType == MeshSelection.SelectionType.Element)
			{
				foreach (int id in s.selectedElements)
					foreach (Face f in g.elements[id].Faces) result.Add(f.Traits.ID);
			}
			else if (s.selectionType == MeshSelection.SelectionType.Vertex || s.selectionType == MeshSelection.SelectionType.Edge)
			{
				var corners = new HashSet<int>();
				if (s.selectionType == MeshSelection.SelectionType.Vertex) corners.UnionWith(s.selectedVertices);
				else
					foreach (int id in s.selectedEdges)
					{
						corners.Add(g.edges[id].Vertex0.Traits.hashCode);
						corners.Add(g.edges[id].Vertex1.Traits.hashCode);
					}
				foreach (Face f in g.faces)
					if (f.Vertices.TrueForAll(x => corners.Contains(x.Traits.hashCode))) result.Add(f.Traits.ID);
			}
			return result;
		}

		/// <summary>
		/// Selects the vertices that lie at the given positions (after a rebuild renumbered them).
		/// </summary>
		internal static void SelectPositions(GDController controller, List<Vector3> positions)
		{
			MeshSelection s = controller.selection;
			s.selectedVertices.Clear();
			s.selectedVerticesIDs.Clear();
			foreach (Vertex v in controller.GDMesh.vertices)
				foreach (Vector3 p in positions)
					if ((v.Traits.pos - p).sqrMagnitude < 1e-10f && !s.selectedVertices.Contains(v.Traits.hashCode))
					{
						s.selectedVertices.Add(v.Traits.hashCode);
						s.selectedVerticesIDs.Add(v.Traits.ID);
					}
			s.UpdateTables();
		}

		static Edge EdgeBetween(Face f, Vertex a, Vertex b)
		{
			foreach (Edge e in f.Edges)
				if ((e.Vertex0 == a && e.Vertex1 == b) || (e.Vertex0 == b && e.Vertex1 == a)) return e;
			return null;
		}

		/// <summary>
		/// Puts a triangle over the three selected vertices, with its own vertices (flat normal).
		/// It takes the submesh materialID, or (with -1 or an ID out of range) the one most faces
		/// around the three vertices use. It faces away from an open edge it closes, else away from
		/// the middle of the mesh.
		/// </summary>
		public void Cap(GDController controller, int materialID)
		{
			List<int> selected = controller.selection.selectedVertices;
			if (selected.Count != 3)
				return;
			Vertex[] corner = new Vertex[3];
			for (int k = 0; k < 3; k++) corner[k] = relatedVertices[selected[k]].vert;
			var data = new MeshData(controller.mesh);

			int submesh = materialID;
			if (submesh < 0 || submesh >= data.subs.Count)
			{
				int[] votes = new int[data.subs.Count];
				foreach (Vertex v in corner)
					foreach (Face f in v.Faces) votes[f.Element.Index]++;
				submesh = 0;
				for (int s = 1; s < votes.Length; s++)
					if (votes[s] > votes[submesh]) submesh = s;
			}

			bool flip = false, decided = false;
			for (int k = 0; k < 3 && !decided; k++)
			{
				Vertex a = corner[k], b = corner[(k + 1) % 3];
				foreach (Edge e in a.Edges)
				{
					if (e.Faces.Count != 1 || (e.Vertex0 != b && e.Vertex1 != b)) continue;
					Face f = e.Faces[0];
					int i = f.Vertices.IndexOf(a);
					// The open face runs a->b, so the cap must run b->a.
					flip = f.Vertices[(i + 1) % 3] == b;
					decided = true;
					break;
				}
			}
			Vector3 p0 = corner[0].Traits.pos, p1 = corner[1].Traits.pos, p2 = corner[2].Traits.pos;
			Vector3 normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;
			if (!decided)
			{
				Vector3 middle = controller.mesh.bounds.center;
				flip = Vector3.Dot(normal, (p0 + p1 + p2) / 3f - middle) < 0f;
			}
			if (flip) normal = -normal;

			int[] idx = new int[3];
			for (int k = 0; k < 3; k++)
			{
				idx[k] = data.Copy(relatedVertices[selected[k]][0]);
				data.n[idx[k]] = normal;
			}
			data.hasN = true;
			data.subs[submesh].Add(flip ? new Tri(idx[0], idx[2], idx[1], -1) : new Tri(idx[0], idx[1], idx[2], -1));
			Commit(controller, data);
			SelectPositions(controller, new List<Vector3> { p0, p1, p2 });
		}

		/// <summary>
		/// Splits each edge at its middle: every face along it becomes two faces. The faces are
		/// found by the edge's end positions, so several edges of one face split in turn.
		/// </summary>
		public void SplitEdge(List<int> edges, GDController controller)
		{
			var data = new MeshData(controller.mesh);
			var ends = new List<KeyValuePair<Vector3, Vector3>>();
			var cut = new List<Vector3>();
			foreach (int id in edges)
			{
				ends.Add(new KeyValuePair<Vector3, Vector3>(this.edges[id].Vertex0.Traits.pos, this.edges[id].Vertex1.Traits.pos));
				cut.Add(this.edges[id].Center);
			}
			var middles = new Dictionary<long, int>();
			foreach (KeyValuePair<Vector3, Vector3> end in ends)
				foreach (List<Tri> sub in data.subs)
					for (int j = sub.Count - 1; j >= 0; j--)
					{
						Tri tri = sub[j];
						for (int k = 0; k < 3; k++)
						{
							int ia = tri[k], ib = tri[(k + 1) % 3], ic = tri[(k + 2) % 3];
							Vector3 pa = data.v[ia], pb = data.v[ib];
							if (!((pa == end.Key && pb == end.Value) || (pa == end.Value && pb == end.Key))) continue;
							long key = Math.Min(ia, ib) * 1000000007L + Math.Max(ia, ib);
							int m;
							if (!middles.TryGetValue(key, out m))
							{
								m = data.Lerp(ia, ib, 0.5f);
								middles.Add(key, m);
							}
							tri.a = ia;
							tri.b = m;
							tri.c = ic;
							sub.Insert(j + 1, new Tri(m, ib, ic, -1));
							break;
						}
					}
			Commit(controller, data);
			if (controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
				SelectPositions(controller, cut);
		}

		/// <summary>
		/// Cuts the faces along the slice plane: the crossed edges (with their crossing points in
		/// mesh space) are split, and each face crossed twice becomes three faces (once: two), so
		/// the mesh gets a ring of new edges on the plane.
		/// </summary>
		public void Slice(ref List<Edge> edges, ref List<Vector3> localPoints, GDController controller)
		{
			if (edges.Count == 0) return;
			var data = new MeshData(controller.mesh);
			List<Tri> all = data.All();
			var crossing = new Dictionary<Edge, Vector3>();
			for (int i = 0; i < edges.Count; i++) crossing[edges[i]] = localPoints[i];
			var points = new Dictionary<long, int>();
			var faces = new HashSet<Face>();
			foreach (Edge e in crossing.Keys)
				foreach (Face f in e.Faces) faces.Add(f);

			foreach (Face f in faces)
			{
				Tri tri = all[f.Traits.ID];
				int s = data.SubmeshOf(tri);
				int[] cutAt = new int[3];
				int cuts = 0;
				for (int k = 0; k < 3; k++)
				{
					cutAt[k] = -1;
					Edge e = EdgeBetween(f, f.Vertices[k], f.Vertices[(k + 1) % 3]);
					Vector3 p;
					if (e == null || !crossing.TryGetValue(e, out p)) continue;
					int ia = tri[k], ib = tri[(k + 1) % 3];
					long key = Math.Min(ia, ib) * 1000000007L + Math.Max(ia, ib);
					int m;
					if (!points.TryGetValue(key, out m))
					{
						float length = Vector3.Distance(data.v[ia], data.v[ib]);
						m = data.Lerp(ia, ib, length > 0f ? Vector3.Distance(data.v[ia], p) / length : 0.5f);
						data.v[m] = p;
						points.Add(key, m);
					}
					cutAt[k] = m;
					cuts++;
				}
				int[] c = { tri.a, tri.b, tri.c };
				var made = new List<Tri>();
				if (cuts == 1)
				{
					int k = Array.FindIndex(cutAt, x => x >= 0);
					made.Add(new Tri(c[k], cutAt[k], c[(k + 2) % 3], tri.tag));
					made.Add(new Tri(cutAt[k], c[(k + 1) % 3], c[(k + 2) % 3], -1));
				}
				else if (cuts == 2)
				{
					// k is the corner alone on its side: the edges k-1 -> k and k -> k+1 are cut.
					int k = 0;
					while (!(cutAt[k] >= 0 && cutAt[(k + 2) % 3] >= 0)) k++;
					int p = cutAt[k], q = cutAt[(k + 2) % 3];
					int b = c[(k + 1) % 3], d = c[(k + 2) % 3];
					made.Add(new Tri(c[k], p, q, tri.tag));
					made.Add(new Tri(p, b, d, -1));
					made.Add(new Tri(p, d, q, -1));
				}
				else continue;
				int at = data.subs[s].IndexOf(tri);
				data.subs[s].RemoveAt(at);
				data.subs[s].InsertRange(at, made);
			}
			Commit(controller, data);
			edges.Clear();
			localPoints.Clear();
		}

		public static class GDMeshUtils
		{
			/// <summary>
			/// center: the welded vertices meet at their average.
			/// </summary>
			public enum WeldType { center }

			/// <summary>
			/// Moves the faces into the submesh of that material; a material the renderer does not
			/// have yet gets a new slot and submesh. Submeshes left empty are dropped with their slot.
			/// </summary>
			public static void AssignMaterial(GDController controller, List<int> faces, Material material)
			{
				if (faces.Count == 0) return;
				var data = new MeshData(controller.mesh);
				var mats = new List<Material>(controller.renderer.sharedMaterials);
				while (mats.Count < data.subs.Count) mats.Add(mats.Count > 0 ? mats[0] : material);
				int target = -1;
				for (int s = 0; s < data.subs.Count; s++)
					if (mats[s] == material)
					{
						target = s;
						break;
					}
				if (target == -1)
				{
					target = data.subs.Count;
					data.subs.Add(new List<Tri>());
					if (mats.Count > target) mats[target] = material;
					else mats.Add(material);
				}
				List<Tri> all = data.All();
				foreach (int id in faces)
				{
					Tri tri = all[id];
					int s = data.SubmeshOf(tri);
					if (s == target) continue;
					data.subs[s].Remove(tri);
					data.subs[target].Add(tri);
				}
				for (int s = data.subs.Count - 1; s >= 0; s--)
					if (data.subs[s].Count == 0 && data.subs.Count > 1)
					{
						data.subs.RemoveAt(s);
						mats.RemoveAt(s);
					}
				if (mats.Count > data.subs.Count) mats.RemoveRange(data.subs.Count, mats.Count - data.subs.Count);
				controller.renderer.sharedMaterials = mats.ToArray();
				Commit(controller, data);
				Reselect(controller, data.FaceMap());
			}

			/// <summary>
			/// Points the triangle selection at the faces' new IDs.
			/// </summary>
			static void Reselect(GDController controller, Dictionary<int, int> map)
			{
				List<int> tris = controller.selection.selectedTriangles;
				for (int i = tris.Count - 1; i >= 0; i--)
				{
					int id;
					if (map.TryGetValue(tris[i], out id)) tris[i] = id;
					else tris.RemoveAt(i);
				}
			}

			/// <summary>
			/// Removes the faces and the vertices only they used; the edges around the hole become
			/// open (boundary) edges.
			/// </summary>
			public static GDMesh DeleteFaces(GDController controller, List<int> faces)
			{
				var data = new MeshData(controller.mesh);
				var gone = new HashSet<int>(faces);
				foreach (List<Tri> s in data.subs) s.RemoveAll(tri => gone.Contains(tri.tag));
				return Commit(controller, data);
			}

			/// <summary>
			/// Removes the vertices and every face that uses one of them.
			/// </summary>
			public static GDMesh DeleteVertices(GDController controller, List<int> vertexHashCodes)
			{
				GDMesh g = controller.GDMesh;
				var faces = new List<int>();
				foreach (int h in vertexHashCodes)
					foreach (Face f in g.relatedVertices[h].vert.Faces)
						if (!faces.Contains(f.Traits.ID)) faces.Add(f.Traits.ID);
				return DeleteFaces(controller, faces);
			}

			/// <summary>
			/// Pushes the faces out along their vertex normals by the mean length of the region's
			/// open edges, on vertices of their own, and closes each open edge of the region with a
			/// wall of two faces. The selection keeps pointing at the moved faces.
			/// </summary>
			public static GDMesh extrude(GDController controller, List<int> faces)
			{
				GDMesh g = controller.GDMesh;
				var chosen = new HashSet<int>(faces);
				if (chosen.Count == 0) return g;
				var data = new MeshData(controller.mesh);
				List<Tri> all = data.All();

				var walls = new List<KeyValuePair<Face, int>>();
				float length = 0f, edgeSum = 0f;
				int edgeCount = 0;
				var vertexNormals = new Dictionary<Vertex, Vector3>();
				foreach (int id in chosen)
				{
					Face f = g.faces[id];
					Vector3 fn = Vector3.Cross(f.Vertices[1].Traits.pos - f.Vertices[0].Traits.pos, f.Vertices[2].Traits.pos - f.Vertices[0].Traits.pos);
					for (int k = 0; k < 3; k++)
					{
						Vertex a = f.Vertices[k];
						Vector3 sum;
						vertexNormals.TryGetValue(a, out sum);
						vertexNormals[a] = sum + fn;
						Edge e = EdgeBetween(f, a, f.Vertices[(k + 1) % 3]);
						if (e == null) continue;
						edgeSum += e.Length;
						edgeCount++;
						int inRegion = 0;
						foreach (Face o in e.Faces) if (chosen.Contains(o.Traits.ID)) inRegion++;
						if (inRegion != 1) continue;
						walls.Add(new KeyValuePair<Face, int>(f, k));
						length += e.Length;
					}
				}
				float height = walls.Count > 0 ? length / walls.Count : edgeSum / Mathf.Max(1, edgeCount);

				var top = new Dictionary<int, int>();
				foreach (int id in chosen)
				{
					Face f = g.faces[id];
					Tri tri = all[id];
					for (int k = 0; k < 3; k++)
					{
						int i = tri[k], copy;
						if (!top.TryGetValue(i, out copy))
						{
							copy = data.Copy(i);
							data.v[copy] += vertexNormals[f.Vertices[k]].normalized * height;
							top.Add(i, copy);
						}
						tri[k] = copy;
					}
				}
				foreach (KeyValuePair<Face, int> w in walls)
				{
					Face f = w.Key;
					int k = w.Value;
					Tri tri = all[f.Traits.ID];
					int a1 = data.Copy(tri[k]), b1 = data.Copy(tri[(k + 1) % 3]);
					int a0 = data.Copy(a1), b0 = data.Copy(b1);
					data.v[a0] = f.Vertices[k].Traits.pos;
					data.v[b0] = f.Vertices[(k + 1) % 3].Traits.pos;
					Tri wall = new Tri(a0, b0, b1, -1);
					Vector3 normal = data.Normal(wall);
					data.n[a0] = data.n[b0] = data.n[a1] = data.n[b1] = normal;
					List<Tri> sub = data.subs[data.SubmeshOf(tri)];
					sub.Add(wall);
					sub.Add(new Tri(a0, b1, a1, -1));
				}
				GDMesh result = Commit(controller, data);
				Reselect(controller, data.FaceMap());
				return result;
			}

			/// <summary>
			/// Joins the selected vertices that lie within threshold of each other. Unity vertices
			/// that end up alike (position, normal, UV) become one, and faces that collapse are removed.
			/// </summary>
			public static void Weld(GDController controller, float threshold, Vector3 center, WeldType type, bool wholeMesh)
			{
				GDMesh g = controller.GDMesh;
				var candidates = new List<Vertex>();
				foreach (int h in controller.selection.selectedVertices)
					candidates.Add(g.relatedVertices[h].vert);

				int[] root = new int[candidates.Count];
				for (int i = 0; i < root.Length; i++) root[i] = i;
				Func<int, int> find = null;
				find = i => root[i] == i ? i : (root[i] = find(root[i]));
				for (int i = 0; i < candidates.Count; i++)
					for (int j = i + 1; j < candidates.Count; j++)
						if (Vector3.Distance(candidates[i].Traits.pos, candidates[j].Traits.pos) <= threshold)
							root[find(i)] = find(j);

				var clusters = new Dictionary<int, List<Vertex>>();
				for (int i = 0; i < candidates.Count; i++)
				{
					int r = find(i);
					if (!clusters.ContainsKey(r)) clusters[r] = new List<Vertex>();
					clusters[r].Add(candidates[i]);
				}
				var data = new MeshData(controller.mesh);
				var welded = new List<Vector3>();
				var remap = new Dictionary<int, int>();
				foreach (List<Vertex> cluster in clusters.Values)
				{
					if (cluster.Count < 2) continue;
					Vector3 at = Vector3.zero;
					foreach (Vertex v in cluster) at += v.Traits.pos;
					at /= cluster.Count;
					welded.Add(at);
					var kept = new List<int>();
					foreach (Vertex v in cluster)
						foreach (int i in g.relatedVertices[v.Traits.hashCode])
						{
							data.v[i] = at;
							int same = kept.FindIndex(k => (data.n[k] - data.n[i]).sqrMagnitude < 1e-8f && (data.uv[k] - data.uv[i]).sqrMagnitude < 1e-8f);
							if (same >= 0) remap[i] = kept[same];
							else kept.Add(i);
						}
				}
				if (welded.Count == 0) return;
				foreach (List<Tri> s in data.subs)
				{
					foreach (Tri tri in s)
						for (int k = 0; k < 3; k++)
						{
							int r;
							if (remap.TryGetValue(tri[k], out r)) tri[k] = r;
						}
					s.RemoveAll(tri => data.v[tri.a] == data.v[tri.b] || data.v[tri.b] == data.v[tri.c] || data.v[tri.c] == data.v[tri.a]);
				}
				Commit(controller, data);
				SelectPositions(controller, welded);
			}

			/// <summary>
			/// Copies the selected faces into a new object in the same place.
			/// </summary>
			public static void Clone(GDController controller)
			{
				List<int> faces = SelectedFaces(controller);
				if (faces.Count == 0) return;
				NewObject(controller, faces, " (clone)");
			}

			/// <summary>
			/// Moves the selected faces out of the mesh into a new object in the same place.
			/// </summary>
			public static void detach(GDController controller)
			{
				List<int> faces = SelectedFaces(controller);
				if (faces.Count == 0) return;
				NewObject(controller, faces, " (detached)");
				controller.selection.Clear();
				DeleteFaces(controller, faces);
			}

			static void NewObject(GDController controller, List<int> faces, string suffix)
			{
				var data = new MeshData(controller.mesh);
				var keep = new HashSet<int>(faces);
				Material[] source = controller.renderer.sharedMaterials;
				var mats = new List<Material>();
				for (int s = data.subs.Count - 1; s >= 0; s--)
				{
					data.subs[s].RemoveAll(tri => !keep.Contains(tri.tag));
					if (data.subs[s].Count == 0) data.subs.RemoveAt(s);
					else mats.Insert(0, s < source.Length ? source[s] : null);
				}
				Mesh mesh = new Mesh();
				mesh.name = controller.mesh.name + suffix;
				data.Apply(mesh);
				GameObject from = controller.referencedGO;
				GameObject go = new GameObject(from.name + suffix);
				go.transform.parent = from.transform.parent;
				go.transform.localPosition = from.transform.localPosition;
				go.transform.localRotation = from.transform.localRotation;
				go.transform.localScale = from.transform.localScale;
				go.AddComponent<MeshFilter>().sharedMesh = mesh;
				go.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
			}

			/// <summary>
			/// Mirrors the mesh through its pivot: each axis with a negative sign is flipped (FlipMesh
			/// reverses the winding of an odd number of flips, so the faces stay outward).
			/// </summary>
			public static void MirrorMesh(GDController controller, Vector3 axisSigns)
			{
				Vector3 signs = new Vector3(Mathf.Sign(axisSigns.x), Mathf.Sign(axisSigns.y), Mathf.Sign(axisSigns.z));
				Mesh mirrored = MeshUtil.FlipMesh(controller.mesh, signs);
				Commit(controller, new MeshData(mirrored));
			}

			/// <summary>
			/// One Laplacian pass: each vertex moves halfway to the average of its neighbours. It
			/// works on the selected vertices (or the vertices of the selected faces), else on all.
			/// </summary>
			public static void laplacianFilter(GDController controller)
			{
				GDMesh g = controller.GDMesh;
				List<Vertex> targets = Targets(controller);
				var moved = new Dictionary<Vertex, Vector3>();
				foreach (Vertex v in targets)
				{
					if (v.Neighbours.Count == 0) continue;
					Vector3 average = Vector3.zero;
					foreach (Vertex o in v.Neighbours) average += o.Traits.pos;
					average /= v.Neighbours.Count;
					moved[v] = Vector3.Lerp(v.Traits.pos, average, 0.5f);
				}
				Vector3[] vertices = controller.mesh.vertices;
				foreach (KeyValuePair<Vertex, Vector3> kv in moved)
					foreach (int i in g.relatedVertices[kv.Key.Traits.hashCode]) vertices[i] = kv.Value;
				controller.mesh.vertices = vertices;
				controller.mesh.RecalculateNormals();
				controller.mesh.RecalculateBounds();
				controller.built = false;
				controller.CheckAndBuild(false);
			}

			static List<Vertex> Targets(GDController controller)
			{
				GDMesh g = controller.GDMesh;
				var result = new List<Vertex>();
				MeshSelection s = controller.selection;
				if (s.selectionType == MeshSelection.SelectionType.Vertex)
				{
					foreach (int h in s.selectedVertices)
						result.Add(g.relatedVertices[h].vert);
				}
				else
					foreach (int id in SelectedFaces(controller))
						foreach (Vertex v in g.faces[id].Vertices)
							if (!result.Contains(v)) result.Add(v);
				if (result.Count == 0) result.AddRange(g.vertices);
				return result;
			}

			/// <summary>
			/// Every Unity vertex at a smoothed position gets the area-weighted normal of all the
			/// faces around that position, so hard edges there become soft.
			/// </summary>
			public static void SmoothNormals(GDController controller)
			{
				GDMesh g = controller.GDMesh;
				Vector3[] normals = controller.mesh.normals;
				if (normals.Length != controller.mesh.vertexCount) normals = new Vector3[controller.mesh.vertexCount];
				foreach (Vertex v in Targets(controller))
				{
					Vector3 sum = Vector3.zero;
					foreach (Face f in v.Faces)
						sum += Vector3.Cross(f.Vertices[1].Traits.pos - f.Vertices[0].Traits.pos, f.Vertices[2].Traits.pos - f.Vertices[0].Traits.pos);
					foreach (int i in g.relatedVertices[v.Traits.hashCode]) normals[i] = sum.normalized;
				}
				controller.mesh.normals = normals;
			}

			/// <summary>
			/// After an undo put another mesh and selection back: drops the selected IDs that the
			/// rebuilt topology no longer has and brings the vertex IDs and lookup table in step.
			/// </summary>
			public static void RefreshTriangleList(GDController controller)
			{
				GDMesh g = controller.GDMesh;
				MeshSelection s = controller.selection;
				s.selectedTriangles.RemoveAll(id => id < 0 || id >= g.faces.Count);
				s.selectedEdges.RemoveAll(id => id < 0 || id >= g.edges.Count);
				s.selectedElements.RemoveAll(id => id < 0 || id >= g.elements.Count);
				s.selectedVertices.RemoveAll(h => !g.relatedVertices.ContainsKey(h));
				s.selectedVerticesIDs = s.selectedVertices.ConvertAll(h => g.relatedVertices[h].vert.Traits.ID);
				s.UpdateTables();
			}
		}
	}
}
