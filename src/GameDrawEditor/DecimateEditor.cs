using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	/// <summary>
	/// Edge-collapse mesh reduction. PreCalculate welds the mesh's vertices by position and collapses them
	/// one by one, cheapest first (cost = edge length * curvature), recording each collapse as a
	/// DecimateHistory; Calculate replays the first collapses until the kept share of vertices is reached.
	/// </summary>
	public class DecimateEditor
	{
		public float ratio = 1f;
		public float smoothAngle;
		public List<Vector3> selectedVertices = new List<Vector3>();
		public bool preCalculateDone;
		public long lodDataSize;

		public Vector3[] finalVertices;
		public Vector3[] finalNormals;
		public Vector2[] finalUVs;
		public int[] finalTriangles;

		/// <summary>
		/// The collapses in the order they were made, and the mesh vertices (and triangles) in use after each
		/// count of collapses (index 0: none made).
		/// </summary>
		public List<DecimateHistory> history = new List<DecimateHistory>();
		public List<int> usedVertexCount = new List<int>();
		public List<int> aliveTriangleCount = new List<int>();

		Vector3[] verts;
		Vector3[] normals;
		Vector2[] uvs;
		int[] corners, sourceCorners;
		MVertex[] vertexOf;
		Vector3[] faceNormals;
		bool[] faceAlive;
		int[] wedgeUse;
		int used, alive;
		List<MVertex> queue;
		readonly VertexComparer comparer = new VertexComparer();
		readonly MVertex probe = new MVertex();

		public void PreCalculate(Mesh mesh)
		{
			verts = mesh.vertices;
			corners = mesh.triangles;
			sourceCorners = (int[])corners.Clone();
			normals = mesh.normals;
			uvs = mesh.uv;
			if (uvs.Length != verts.Length) uvs = new Vector2[verts.Length];
			int faceCount = corners.Length / 3;
			faceNormals = new Vector3[faceCount];
			faceAlive = new bool[faceCount];
			for (int f = 0; f < faceCount; f++)
			{
				faceAlive[f] = true;
				faceNormals[f] = FaceNormal(f);
			}
			if (normals.Length != verts.Length)
			{
				normals = new Vector3[verts.Length];
				for (int i = 0; i < corners.Length; i++) normals[corners[i]] += faceNormals[i / 3];
				for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
			}

			// Weld the mesh vertices (wedges) by position.
			var byPosition = new Dictionary<Vector3, MVertex>();
			var all = new List<MVertex>();
			vertexOf = new MVertex[verts.Length];
			for (int i = 0; i < verts.Length; i++)
			{
				MVertex m;
				if (!byPosition.TryGetValue(verts[i], out m))
				{
					m = new MVertex { id = all.Count, position = verts[i] };
					byPosition.Add(verts[i], m);
					all.Add(m);
				}
				m.wedges.Add(i);
				vertexOf[i] = m;
			}
			float cosSmooth = Mathf.Cos(smoothAngle * Mathf.Deg2Rad);
			foreach (MVertex m in all)
			{
				foreach (int w in m.wedges)
					if ((uvs[w] - uvs[m.wedges[0]]).sqrMagnitude > 1e-8f || Vector3.Dot(normals[w], normals[m.wedges[0]]) < cosSmooth) m.seam = true;
				foreach (Vector3 s in selectedVertices) if ((s - m.position).sqrMagnitude < 1e-10f) m.locked = true;
			}
			wedgeUse = new int[verts.Length];
			used = 0;
			alive = faceCount;
			for (int i = 0; i < corners.Length; i++)
			{
				if (wedgeUse[corners[i]]++ == 0) used++;
				MVertex m = vertexOf[corners[i]];
				if (!m.faces.Contains(i / 3)) m.faces.Add(i / 3);
			}
			foreach (MVertex m in all) UpdateNeighbors(m);
			foreach (MVertex m in all) ComputeCost(m);

			MVertex[] sorted = all.ToArray();
			Array.Sort(sorted, comparer);
			queue = new List<MVertex>(sorted);
			history.Clear();
			usedVertexCount.Clear();
			aliveTriangleCount.Clear();
			usedVertexCount.Add(used);
			aliveTriangleCount.Add(alive);
			lodDataSize = 0;

			while (queue.Count > 0)
			{
				MVertex u = queue[0];
				queue.RemoveAt(0);
				// A collapse beside v can make a cost stale (v gains neighbours); a cost that has risen goes back in.
				float was = u.cost;
				ComputeCost(u);
				if (u.cost > was)
				{
					Insert(u);
					continue;
				}
				Collapse(u, u.collapse);
			}
			preCalculateDone = true;
		}

		/// <summary>
		/// Fills the final arrays from the precalculated source and the first collapses that bring the
		/// vertices in use down to ratio of the source's; the mesh passed in is not used.
		/// </summary>
		public void Calculate(Mesh mesh)
		{
			float target = ratio * usedVertexCount[0];
			int steps = 0;
			while (steps < history.Count && usedVertexCount[steps] > target) steps++;
			while (steps > 0 && aliveTriangleCount[steps] == 0) steps--;

			int[] c = (int[])sourceCorners.Clone();
			bool[] live = new bool[c.Length / 3];
			for (int f = 0; f < live.Length; f++) live[f] = true;
			for (int s = 0; s < steps; s++)
			{
				foreach (int f in history[s].removedTriangles) live[f] = false;
				foreach (HistoryVertexData r in history[s].replacedVertex)
					for (int k = 0; k < 3; k++)
						if (c[r.f * 3 + k] == r.u)
						{
							c[r.f * 3 + k] = r.newv;
							break;
						}
			}

			int[] remap = new int[verts.Length];
			for (int i = 0; i < remap.Length; i++) remap[i] = -1;
			var v = new List<Vector3>();
			var n = new List<Vector3>();
			var uv = new List<Vector2>();
			var t = new List<int>();
			for (int f = 0; f < live.Length; f++)
			{
				if (!live[f]) continue;
				for (int k = 0; k < 3; k++)
				{
					int w = c[f * 3 + k];
					if (remap[w] < 0)
					{
						remap[w] = v.Count;
						v.Add(verts[w]);
						n.Add(normals[w]);
						uv.Add(uvs[w]);
					}
					t.Add(remap[w]);
				}
			}
			finalVertices = v.ToArray();
			finalNormals = n.ToArray();
			finalUVs = uv.ToArray();
			finalTriangles = t.ToArray();
		}

		/// <summary>
		/// The normal of face f, with u moved onto v when they are given.
		/// </summary>
		Vector3 FaceNormal(int f, MVertex u = null, MVertex v = null)
		{
			Vector3[] p = new Vector3[3];
			for (int k = 0; k < 3; k++) p[k] = u != null && vertexOf[corners[f * 3 + k]] == u ? v.position : verts[corners[f * 3 + k]];
			return Vector3.Cross(p[1] - p[0], p[2] - p[0]).normalized;
		}

		bool HasVertex(int f, MVertex m)
		{
			return vertexOf[corners[f * 3]] == m || vertexOf[corners[f * 3 + 1]] == m || vertexOf[corners[f * 3 + 2]] == m;
		}

		void UpdateNeighbors(MVertex m)
		{
			m.neighbors.Clear();
			foreach (int f in m.faces)
				for (int k = 0; k < 3; k++)
				{
					MVertex o = vertexOf[corners[f * 3 + k]];
					if (o != m && !m.neighbors.Contains(o)) m.neighbors.Add(o);
				}
		}

		/// <summary>
		/// Melax's cost of moving u onto v: edge length times how far the faces around u turn from the faces
		/// on the edge. A border vertex leaving its border, or a seam vertex leaving its seam, counts as fully
		/// curved; along a border the bend of the border counts. A collapse that turns a remaining face over (or
		/// flat), or that puts a third face on an edge (u and v share a neighbour off their edge), costs most.
		/// </summary>
		float EdgeCost(MVertex u, MVertex v)
		{
			var sides = new List<int>();
			foreach (int f in u.faces) if (HasVertex(f, v)) sides.Add(f);
			foreach (int f in u.faces) if (!sides.Contains(f) && Vector3.Dot(FaceNormal(f, u, v), faceNormals[f]) <= 0f) return float.MaxValue;
			foreach (MVertex o in u.neighbors) if (o != v && v.neighbors.Contains(o) && !sides.Exists(f => HasVertex(f, o))) return float.MaxValue;
			float curvature = 0f;
			foreach (int f in u.faces)
			{
				float least = 1f;
				foreach (int s in sides) least = Mathf.Min(least, (1f - Vector3.Dot(faceNormals[f], faceNormals[s])) * 0.5f);
				curvature = Mathf.Max(curvature, least);
			}
			if (u.border)
			{
				if (sides.Count != 1) curvature = 1f;
				else
					foreach (MVertex o in u.neighbors)
						if (o != v && IsBorderEdge(u, o))
							curvature = Mathf.Max(curvature, (1f - Vector3.Dot((u.position - o.position).normalized, (v.position - u.position).normalized)) * 0.5f);
			}
			if (u.seam && !v.seam) curvature = 1f;
			return (v.position - u.position).magnitude * curvature;
		}

		bool IsBorderEdge(MVertex a, MVertex b)
		{
			int count = 0;
			foreach (int f in a.faces) if (HasVertex(f, b)) count++;
			return count == 1;
		}

		void ComputeCost(MVertex u)
		{
			u.collapse = null;
			u.border = false;
			foreach (MVertex o in u.neighbors)
			{
				if (IsBorderEdge(u, o))
				{
					u.border = true;
					break;
				}
			}
			// A vertex with no neighbours left goes first; it takes nothing with it.
			if (u.neighbors.Count == 0)
			{
				u.cost = -1f;
				return;
			}
			u.cost = float.MaxValue;
			foreach (MVertex o in u.neighbors)
			{
				float c = EdgeCost(u, o);
				if (c < u.cost || u.collapse == null)
				{
					u.cost = c;
					u.collapse = o;
				}
			}
			if (u.locked) u.cost += 1e6f;
		}

		void Collapse(MVertex u, MVertex v)
		{
			var h = new DecimateHistory();
			h.id = u.id;
			u.removed = true;
			List<MVertex> around = new List<MVertex>(u.neighbors);
			if (v != null)
			{
				var sides = new List<int>();
				foreach (int f in u.faces) if (HasVertex(f, v)) sides.Add(f);
				foreach (int f in sides)
				{
					faceAlive[f] = false;
					alive--;
					h.RemovedTriangle(f);
					for (int k = 0; k < 3; k++)
					{
						vertexOf[corners[f * 3 + k]].faces.Remove(f);
						if (--wedgeUse[corners[f * 3 + k]] == 0) used--;
					}
				}
				foreach (int f in u.faces)
				{
					for (int k = 0; k < 3; k++)
					{
						int w = corners[f * 3 + k];
						if (vertexOf[w] != u) continue;
						int nw = MapWedge(w, sides, v);
						h.ReplaceVertex(f, w, v.id, normals[w], uvs[w], nw, normals[nw], uvs[nw]);
						corners[f * 3 + k] = nw;
						if (--wedgeUse[w] == 0) used--;
						if (wedgeUse[nw]++ == 0) used++;
					}
					faceNormals[f] = FaceNormal(f);
					if (!v.faces.Contains(f)) v.faces.Add(f);
				}
				u.faces.Clear();
			}
			history.Add(h);
			usedVertexCount.Add(used);
			aliveTriangleCount.Add(alive);
			lodDataSize += 8 + h.removedTriangles.Count * 4 + h.replacedVertex.Count * 72;

			foreach (MVertex o in around) UpdateNeighbors(o);
			foreach (MVertex o in around)
			{
				if (o.removed) continue;
				Remove(o);
				ComputeCost(o);
				Insert(o);
			}
		}

		/// <summary>
		/// The wedge of v that takes a corner of u: the one the corner's wedge met on a removed triangle, else
		/// the one of v nearest in normal and uv.
		/// </summary>
		int MapWedge(int w, List<int> sides, MVertex v)
		{
			foreach (int f in sides)
			{
				bool hasW = corners[f * 3] == w || corners[f * 3 + 1] == w || corners[f * 3 + 2] == w;
				if (!hasW) continue;
				for (int k = 0; k < 3; k++) if (vertexOf[corners[f * 3 + k]] == v) return corners[f * 3 + k];
			}
			int best = v.wedges[0];
			float bestD = float.MaxValue;
			foreach (int c in v.wedges)
			{
				float d = (1f - Vector3.Dot(normals[w], normals[c])) + (uvs[w] - uvs[c]).sqrMagnitude;
				if (d < bestD)
				{
					bestD = d;
					best = c;
				}
			}
			return best;
		}

		/// <summary>
		/// The queue stays sorted by VertexComparer (lowest cost first); equal costs keep their arrival order.
		/// </summary>
		void Remove(MVertex m)
		{
			probe.cost = m.cost;
			int lo = 0, hi = queue.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (comparer.Compare(queue[mid], probe) < 0) lo = mid + 1;
				else hi = mid;
			}
			while (lo < queue.Count && queue[lo] != m) lo++;
			if (lo < queue.Count) queue.RemoveAt(lo);
		}

		void Insert(MVertex m)
		{
			probe.cost = m.cost;
			int lo = 0, hi = queue.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (comparer.Compare(probe, queue[mid]) > 0) lo = mid + 1;
				else hi = mid;
			}
			queue.Insert(lo, m);
		}
	}

	/// <summary>
	/// A vertex position of the mesh being reduced (its mesh vertices are its wedges), with its collapse cost
	/// and target.
	/// </summary>
	public class MVertex
	{
		public float cost;
		public int id;
		public Vector3 position;
		public List<int> wedges = new List<int>();
		public List<int> faces = new List<int>();
		public List<MVertex> neighbors = new List<MVertex>();
		public MVertex collapse;
		public bool border, seam, locked, removed;
	}
}
