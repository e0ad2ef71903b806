using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	/// <summary>
	/// CSG solid as a BSP tree of convex polygons. Each node splits space by the plane of the first
	/// polygon that reached it and keeps the polygons lying in that plane. Space behind a node with no
	/// back child is inside the solid, space in front of a node with no front child is outside.
	/// </summary>
	public class BSP
	{
		/// <summary>
		/// Distance under which a point counts as lying in a plane (or on an edge).
		/// </summary>
		public const float Epsilon = 1e-4f;

		class Node
		{
			public bool hasPlane;
			public Vector3 normal;
			public float w;
			public Node front, back;
			public List<CSGPolygon> polygons = new List<CSGPolygon>();
		}

		Node root = new Node();

		public BSP(IEnumerable<CSGPolygon> polygons)
		{
			Build(root, new List<CSGPolygon>(polygons));
		}

		/// <summary>
		/// Polygons in the mesh's own space, material ID = submesh index.
		/// </summary>
		public static BSP fromMesh(Mesh mesh, int objID)
		{
			return fromMesh(mesh, null, objID, 0);
		}

		/// <summary>
		/// Polygons in world space (when a transform is given), one per triangle, material ID =
		/// materialIDOffset + submesh index. Triangles without area are left out.
		/// </summary>
		public static BSP fromMesh(Mesh mesh, Transform transform, int objID, int materialIDOffset)
		{
			Vector3[] v = mesh.vertices;
			Vector3[] n = mesh.normals;
			Vector2[] uv = mesh.uv;
			bool hasN = n != null && n.Length == v.Length;
			bool hasUV = uv != null && uv.Length == v.Length;
			// A mirroring transform turns the winding over, so the corners are taken in reverse.
			bool mirrored = transform != null && transform.localToWorldMatrix.determinant < 0f;
			List<CSGPolygon> polygons = new List<CSGPolygon>();
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				int[] tris = mesh.GetTriangles(s);
				for (int t = 0; t + 2 < tris.Length; t += 3)
				{
					List<CSGVertex> verts = new List<CSGVertex>(3);
					for (int k = 0; k < 3; k++)
					{
						int i = tris[t + (mirrored ? 2 - k : k)];
						Vector3 p = transform != null ? transform.TransformPoint(v[i]) : v[i];
						Vector3 nrm = hasN ? (transform != null ? transform.TransformDirection(n[i]) : n[i]) : Vector3.zero;
						verts.Add(new CSGVertex(p, nrm, hasUV ? uv[i] : Vector2.zero));
					}
					CSGPolygon poly = new CSGPolygon(verts, objID, materialIDOffset + s);
					if (poly.Normal == Vector3.zero)
						continue;
					if (!hasN)
					{
						for (int k = 0; k < 3; k++)
							verts[k] = new CSGVertex(verts[k].Position, poly.Normal, verts[k].UV);
					}
					polygons.Add(poly);
				}
			}
			return new BSP(polygons);
		}

		public void Union(BSP bsp)
		{
			Node a = root, b = Copy(bsp);
			ClipTo(a, b);
			ClipTo(b, a);
			Invert(b);
			ClipTo(b, a);
			Invert(b);
			Rebuild(a, b, false);
		}

		public void Subtract(BSP bsp)
		{
			Node a = root, b = Copy(bsp);
			Invert(a);
			ClipTo(a, b);
			ClipTo(b, a);
			Invert(b);
			ClipTo(b, a);
			Invert(b);
			Rebuild(a, b, true);
		}

		public void Intersect(BSP bsp)
		{
			Node a = root, b = Copy(bsp);
			Invert(a);
			ClipTo(b, a);
			Invert(b);
			ClipTo(a, b);
			ClipTo(b, a);
			Rebuild(a, b, true);
		}

		/// <summary>
		/// Each polygon becomes a fan of triangles. A corner of another polygon that lies on one of
		/// its edges (a T-junction left by the splits) is put into that edge first, and such a polygon
		/// is fanned from its centre, so neighbouring triangles share their edges and the surface stays
		/// closed.
		/// </summary>
		public void ToTriangleList(Func<Vector3, Vector2, int, int, PostionUVPair> makeVertex, Func<PostionUVPair, int> addVertex, Action<int, int, int, TriangleInfo> addTriangle)
		{
			List<CSGPolygon> polygons = AllPolygons(root);
			List<Vector3> points = new List<Vector3>();
			foreach (CSGPolygon p in polygons)
				foreach (CSGVertex v in p.Vertices)
					points.Add(v.Position);
			points.Sort((a, b) => a.x.CompareTo(b.x));

			for (int pi = 0; pi < polygons.Count; pi++)
			{
				CSGPolygon poly = polygons[pi];
				List<CSGVertex> ring = WithEdgePoints(poly.Vertices, points);
				List<int> ids = new List<int>(ring.Count + 1);
				foreach (CSGVertex v in ring)
					ids.Add(addVertex(makeVertex(v.Position, v.UV, poly.ObjID, poly.MaterialID)));
				int n = ring.Count;
				if (n == poly.Vertices.Count)
				{
					for (int k = 1; k + 1 < n; k++)
						addTriangle(ids[0], ids[k], ids[k + 1], new TriangleInfo(pi, k, k + 1, poly.ObjID, poly.MaterialID));
				}
				else
				{
					Vector3 centre = Vector3.zero;
					Vector2 uv = Vector2.zero;
					foreach (CSGVertex v in ring)
					{
						centre += v.Position;
						uv += v.UV;
					}
					int c = addVertex(makeVertex(centre / n, uv / n, poly.ObjID, poly.MaterialID));
					for (int k = 0; k < n; k++)
						addTriangle(c, ids[k], ids[(k + 1) % n], new TriangleInfo(pi, k, (k + 1) % n, poly.ObjID, poly.MaterialID));
				}
			}
		}

		/// <summary>
		/// The ring with every point of the list (sorted by x) that lies inside one of its edges.
		/// </summary>
		static List<CSGVertex> WithEdgePoints(List<CSGVertex> verts, List<Vector3> points)
		{
			List<CSGVertex> ring = new List<CSGVertex>(verts.Count);
			List<KeyValuePair<float, Vector3>> found = new List<KeyValuePair<float, Vector3>>();
			float eps2 = Epsilon * Epsilon;
			for (int i = 0; i < verts.Count; i++)
			{
				CSGVertex a = verts[i], b = verts[(i + 1) % verts.Count];
				ring.Add(a);
				Vector3 d = b.Position - a.Position;
				float len2 = d.sqrMagnitude;
				if (len2 <= eps2)
					continue;
				float minX = Mathf.Min(a.Position.x, b.Position.x) - Epsilon, maxX = Mathf.Max(a.Position.x, b.Position.x) + Epsilon;
				int lo = 0, hi = points.Count;
				while (lo < hi)
				{
					int mid = (lo + hi) / 2;
					if (points[mid].x < minX) lo = mid + 1;
					else hi = mid;
				}
				found.Clear();
				for (int j = lo; j < points.Count && points[j].x <= maxX; j++)
				{
					Vector3 p = points[j];
					float t = Vector3.Dot(p - a.Position, d) / len2;
					if (t <= 0f || t >= 1f)
						continue;
					if ((a.Position + d * t - p).sqrMagnitude > eps2 || (p - a.Position).sqrMagnitude <= eps2 || (p - b.Position).sqrMagnitude <= eps2)
						continue;
					found.Add(new KeyValuePair<float, Vector3>(t, p));
				}
				if (found.Count == 0)
					continue;
				found.Sort((x, y) => x.Key.CompareTo(y.Key));
				Vector3 last = a.Position;
				foreach (KeyValuePair<float, Vector3> f in found)
				{
					if ((f.Value - last).sqrMagnitude <= eps2)
						continue;
					CSGVertex v = a.Interpolate(b, f.Key);
					v.Position = f.Value;
					ring.Add(v);
					last = f.Value;
				}
			}
			return ring;
		}

		static Node Copy(BSP bsp)
		{
			Node node = new Node();
			List<CSGPolygon> polygons = new List<CSGPolygon>();
			foreach (CSGPolygon p in AllPolygons(bsp.root))
				polygons.Add(p.Clone());
			Build(node, polygons);
			return node;
		}

		/// <summary>
		/// The result of an operation is a fresh tree of a's and b's polygons (all turned over when
		/// the operation worked on the inverted solid).
		/// </summary>
		void Rebuild(Node a, Node b, bool flip)
		{
			List<CSGPolygon> polygons = AllPolygons(a);
			polygons.AddRange(AllPolygons(b));
			if (flip)
			{
				foreach (CSGPolygon p in polygons)
					p.Flip();
			}
			root = new Node();
			Build(root, polygons);
		}

		static void Build(Node node, List<CSGPolygon> polygons)
		{
			Stack<KeyValuePair<Node, List<CSGPolygon>>> work = new Stack<KeyValuePair<Node, List<CSGPolygon>>>();
			work.Push(new KeyValuePair<Node, List<CSGPolygon>>(node, polygons));
			while (work.Count > 0)
			{
				KeyValuePair<Node, List<CSGPolygon>> item = work.Pop();
				Node n = item.Key;
				if (item.Value.Count == 0)
					continue;
				if (!n.hasPlane)
				{
					n.hasPlane = true;
					n.normal = item.Value[0].Normal;
					n.w = item.Value[0].W;
				}
				List<CSGPolygon> front = new List<CSGPolygon>(), back = new List<CSGPolygon>();
				foreach (CSGPolygon p in item.Value)
					p.Split(n.normal, n.w, n.polygons, n.polygons, front, back);
				if (front.Count > 0)
				{
					if (n.front == null) n.front = new Node();
					work.Push(new KeyValuePair<Node, List<CSGPolygon>>(n.front, front));
				}
				if (back.Count > 0)
				{
					if (n.back == null) n.back = new Node();
					work.Push(new KeyValuePair<Node, List<CSGPolygon>>(n.back, back));
				}
			}
		}

		/// <summary>
		/// The parts of the polygons that lie outside the solid of the tree.
		/// </summary>
		static List<CSGPolygon> ClipPolygons(Node node, List<CSGPolygon> polygons)
		{
			List<CSGPolygon> result = new List<CSGPolygon>();
			Stack<KeyValuePair<Node, List<CSGPolygon>>> work = new Stack<KeyValuePair<Node, List<CSGPolygon>>>();
			work.Push(new KeyValuePair<Node, List<CSGPolygon>>(node, polygons));
			while (work.Count > 0)
			{
				KeyValuePair<Node, List<CSGPolygon>> item = work.Pop();
				Node n = item.Key;
				if (!n.hasPlane)
				{
					result.AddRange(item.Value);
					continue;
				}
				List<CSGPolygon> front = new List<CSGPolygon>(), back = new List<CSGPolygon>();
				foreach (CSGPolygon p in item.Value)
					p.Split(n.normal, n.w, front, back, front, back);
				if (n.front != null) work.Push(new KeyValuePair<Node, List<CSGPolygon>>(n.front, front));
				else result.AddRange(front);
				if (n.back != null) work.Push(new KeyValuePair<Node, List<CSGPolygon>>(n.back, back));
			}
			return result;
		}

		/// <summary>
		/// Removes the parts of a's polygons that lie inside b's solid.
		/// </summary>
		static void ClipTo(Node a, Node b)
		{
			foreach (Node n in Nodes(a))
				n.polygons = ClipPolygons(b, n.polygons);
		}

		/// <summary>
		/// Turns the solid inside out.
		/// </summary>
		static void Invert(Node node)
		{
			foreach (Node n in Nodes(node))
			{
				foreach (CSGPolygon p in n.polygons)
					p.Flip();
				n.normal = -n.normal;
				n.w = -n.w;
				Node t = n.front;
				n.front = n.back;
				n.back = t;
			}
		}

		static List<Node> Nodes(Node node)
		{
			List<Node> nodes = new List<Node>();
			Stack<Node> work = new Stack<Node>();
			work.Push(node);
			while (work.Count > 0)
			{
				Node n = work.Pop();
				nodes.Add(n);
				if (n.front != null) work.Push(n.front);
				if (n.back != null) work.Push(n.back);
			}
			return nodes;
		}

		static List<CSGPolygon> AllPolygons(Node node)
		{
			List<CSGPolygon> polygons = new List<CSGPolygon>();
			foreach (Node n in Nodes(node))
				polygons.AddRange(n.polygons);
			return polygons;
		}
	}

	/// <summary>
	/// Convex planar polygon; its plane is dot(Normal, p) = W, with Normal pointing out of the solid.
	/// </summary>
	public class CSGPolygon
	{
		public List<CSGVertex> Vertices;
		public Vector3 Normal;
		public float W;
		public int ObjID;
		public int MaterialID;

		/// <summary>
		/// The plane comes from the first three corners (zero normal if they have no area).
		/// </summary>
		public CSGPolygon(List<CSGVertex> vertices, int objID, int materialID)
		{
			Vertices = vertices;
			ObjID = objID;
			MaterialID = materialID;
			Vector3 a = vertices[0].Position;
			Vector3 c = Vector3.Cross(vertices[1].Position - a, vertices[2].Position - a);
			float m = c.magnitude;
			Normal = m > 0f ? c / m : Vector3.zero;
			W = Vector3.Dot(Normal, a);
		}

		public CSGPolygon(List<CSGVertex> vertices, Vector3 normal, float w, int objID, int materialID)
		{
			Vertices = vertices;
			Normal = normal;
			W = w;
			ObjID = objID;
			MaterialID = materialID;
		}

		public CSGPolygon Clone()
		{
			return new CSGPolygon(new List<CSGVertex>(Vertices), Normal, W, ObjID, MaterialID);
		}

		public void Flip()
		{
			Vertices.Reverse();
			for (int i = 0; i < Vertices.Count; i++)
				Vertices[i] = Vertices[i].Flip();
			Normal = -Normal;
			W = -W;
		}

		/// <summary>
		/// Sorts this polygon by the plane dot(normal, p) = w: a polygon in the plane goes to
		/// coplanarFront or coplanarBack by the way it faces, one on a side goes to that side's list,
		/// and a spanning one is cut in two along the plane.
		/// </summary>
		public void Split(Vector3 normal, float w, List<CSGPolygon> coplanarFront, List<CSGPolygon> coplanarBack, List<CSGPolygon> front, List<CSGPolygon> back)
		{
			int n = Vertices.Count;
			PolygonType type = PolygonType.Coplanar;
			PolygonType[] types = new PolygonType[n];
			for (int i = 0; i < n; i++)
			{
				float d = Vector3.Dot(normal, Vertices[i].Position) - w;
				types[i] = d < -BSP.Epsilon ? PolygonType.Back : d > BSP.Epsilon ? PolygonType.Front : PolygonType.Coplanar;
				type |= types[i];
			}
			switch (type)
			{
				case PolygonType.Coplanar:
					(Vector3.Dot(normal, Normal) > 0f ? coplanarFront : coplanarBack).Add(this);
					break;
				case PolygonType.Front:
					front.Add(this);
					break;
				case PolygonType.Back:
					back.Add(this);
					break;
				default:
					List<CSGVertex> f = new List<CSGVertex>(), b = new List<CSGVertex>();
					for (int i = 0; i < n; i++)
					{
						int j = (i + 1) % n;
						CSGVertex vi = Vertices[i], vj = Vertices[j];
						if (types[i] != PolygonType.Back) f.Add(vi);
						if (types[i] != PolygonType.Front) b.Add(vi);
						if ((types[i] | types[j]) == PolygonType.Spanning)
						{
							float t = (w - Vector3.Dot(normal, vi.Position)) / Vector3.Dot(normal, vj.Position - vi.Position);
							CSGVertex v = vi.Interpolate(vj, t);
							f.Add(v);
							b.Add(v);
						}
					}
					if (f.Count >= 3) front.Add(new CSGPolygon(f, Normal, W, ObjID, MaterialID));
					if (b.Count >= 3) back.Add(new CSGPolygon(b, Normal, W, ObjID, MaterialID));
					break;
			}
		}
	}
}
