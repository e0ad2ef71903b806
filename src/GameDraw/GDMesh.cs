using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Topology of one mesh: one Vertex per distinct position, one Face per Unity triangle (in
	/// mesh.triangles order, so a face index is a RaycastHit.triangleIndex), one Edge per pair of
	/// joined positions and one Element per submesh.
	/// </summary>
	[Serializable]
	public partial class GDMesh
	{
		[Serializable]
		public class VertexTraits
		{
			public int ID;
			public int hashCode;
			public Vector3 pos;
			public float selectionWeight = 1f;
			public Vector3 position { get { return pos; } set { pos = value; } }
		}

		[Serializable]
		public class FaceTraits
		{
			public int ID;
		}

		[Serializable]
		public class Vertex
		{
			public VertexTraits Traits = new VertexTraits();
			public List<Vertex> Neighbours = new List<Vertex>();
			public List<Edge> Edges = new List<Edge>();
			public List<Face> Faces = new List<Face>();

			public bool OnBoundary { get { return Edges.Exists(e => e.isBoundary); } }
		}

		[Serializable]
		public class Face
		{
			public FaceTraits Traits = new FaceTraits();
			public List<Vertex> Vertices = new List<Vertex>(3);
			public List<Edge> Edges = new List<Edge>(3);
			public Element Element;
			public int quadMatch = -1;

			public List<Vertex> vertices { get { return Vertices; } }
			public List<Edge> edges { get { return Edges; } }
			public Element element { get { return Element; } }

			public bool OnBoundary { get { return Edges.Exists(e => e.isBoundary); } }

			public Vector3 Center
			{
				get
				{
					Vector3 c = Vector3.zero;
					foreach (Vertex v in Vertices) c += v.Traits.pos;
					return c / Vertices.Count;
				}
			}

			public Edge GetEdge(int i)
			{
				return Edges[i];
			}

			/// <summary>
			/// The edge whose segment passes closest to a point in mesh space.
			/// </summary>
			public Edge NearestEdge(Vector3 point)
			{
				Edge best = null;
				float bestDistance = float.PositiveInfinity;
				foreach (Edge e in Edges)
				{
					float d = Vector3.Distance(Mathfx.NearestPoint(e.Vertex0.Traits.pos, e.Vertex1.Traits.pos, point), point);
					if (d < bestDistance)
					{
						bestDistance = d;
						best = e;
					}
				}
				return best;
			}

			internal Vector3 Normal
			{
				get { return Vector3.Cross(Vertices[1].Traits.pos - Vertices[0].Traits.pos, Vertices[2].Traits.pos - Vertices[0].Traits.pos).normalized; }
			}
		}

		[Serializable]
		public class Edge
		{
			public Vertex Vertex0;
			public Vertex Vertex1;
			public int Index;
			public List<Face> Faces = new List<Face>(2);

			public bool isBoundary { get { return Faces.Count < 2; } }
			public Vector3 Center { get { return (Vertex0.Traits.pos + Vertex1.Traits.pos) / 2f; } }
			internal float Length { get { return Vector3.Distance(Vertex0.Traits.pos, Vertex1.Traits.pos); } }
		}

		[Serializable]
		public class Element
		{
			public int Index;
			public List<Face> Faces = new List<Face>();
			public List<Face> faces { get { return Faces; } }
		}

		/// <summary>
		/// Every Unity vertex index at one position; [0] is the one the Vertex was made from.
		/// </summary>
		[Serializable]
		public class RelatedVertices : IEnumerable<int>
		{
			public Vertex vert;
			public List<int> buffer = new List<int>();

			public RelatedVertices(Vertex v) { vert = v; }

			public int this[int i] { get { return buffer[i]; } }
			public IEnumerator<int> GetEnumerator() { return buffer.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return buffer.GetEnumerator(); }
		}

		public List<Vertex> vertices = new List<Vertex>();
		public List<Face> faces = new List<Face>();
		public List<Edge> edges = new List<Edge>();
		public List<Element> elements = new List<Element>();
		public Dictionary<int, RelatedVertices> relatedVertices = new Dictionary<int, RelatedVertices>();
		public bool isBuilt;

		public List<Face> Faces { get { return faces; } }
		public List<Edge> Edges { get { return edges; } }
		public List<Element> Elements { get { return elements; } }

		public void Build(Mesh mesh)
		{
			vertices.Clear();
			faces.Clear();
			edges.Clear();
			elements.Clear();
			relatedVertices.Clear();

			// Vertices: exact positions are merged. hashCode and ID are both the place in vertices, which the
			// editor code indexes with selected IDs; relatedVertices[hashCode] holds the Unity indices.
			Vector3[] positions = mesh.vertices;
			Vertex[] byIndex = new Vertex[positions.Length];
			var byPosition = new Dictionary<Vector3, Vertex>();
			for (int i = 0; i < positions.Length; i++)
			{
				Vertex v;
				if (!byPosition.TryGetValue(positions[i], out v))
				{
					v = new Vertex();
					v.Traits.ID = vertices.Count;
					v.Traits.hashCode = vertices.Count;
					v.Traits.pos = positions[i];
					byPosition.Add(positions[i], v);
					vertices.Add(v);
					relatedVertices.Add(v.Traits.hashCode, new RelatedVertices(v));
				}
				relatedVertices[v.Traits.hashCode].buffer.Add(i);
				byIndex[i] = v;
			}

			// Faces and elements: submeshes in order, as Unity numbers triangles.
			var edgeMap = new Dictionary<long, Edge>();
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				var element = new Element();
				element.Index = s;
				elements.Add(element);
				int[] tris = mesh.GetTriangles(s);
				for (int t = 0; t + 2 < tris.Length; t += 3)
				{
					var face = new Face();
					face.Traits.ID = faces.Count;
					face.Element = element;
					for (int k = 0; k < 3; k++)
					{
						Vertex v = byIndex[tris[t + k]];
						face.Vertices.Add(v);
						if (!v.Faces.Contains(face)) v.Faces.Add(face);
					}
					for (int k = 0; k < 3; k++)
					{
						Vertex a = face.Vertices[k], b = face.Vertices[(k + 1) % 3];
						if (a == b) continue;
						long key = (long)Math.Min(a.Traits.hashCode, b.Traits.hashCode) * vertices.Count + Math.Max(a.Traits.hashCode, b.Traits.hashCode);
						Edge e;
						if (!edgeMap.TryGetValue(key, out e))
						{
							e = new Edge();
							e.Vertex0 = a;
							e.Vertex1 = b;
							e.Index = edges.Count;
							edgeMap.Add(key, e);
							edges.Add(e);
							a.Edges.Add(e);
							b.Edges.Add(e);
							a.Neighbours.Add(b);
							b.Neighbours.Add(a);
						}
						if (!e.Faces.Contains(face)) e.Faces.Add(face);
						if (!face.Edges.Contains(e)) face.Edges.Add(e);
					}
					element.Faces.Add(face);
					faces.Add(face);
				}
			}
			PairQuads();
			isBuilt = true;
		}

		/// <summary>
		/// Two triangles of one element make a quad when they lie in one plane and their shared
		/// edge is the longest edge of both (the diagonal).
		/// </summary>
		void PairQuads()
		{
			foreach (Face f in faces)
			{
				if (f.quadMatch != -1 || f.Edges.Count < 3) continue;
				Edge diagonal = Longest(f);
				if (diagonal.Faces.Count != 2) continue;
				Face g = diagonal.Faces[0] == f ? diagonal.Faces[1] : diagonal.Faces[0];
				if (g.quadMatch != -1 || g.Element != f.Element || g.Edges.Count < 3 || Longest(g) != diagonal) continue;
				if (Vector3.Dot(f.Normal, g.Normal) < 0.9999f) continue;
				f.quadMatch = g.Traits.ID;
				g.quadMatch = f.Traits.ID;
			}
		}

		static Edge Longest(Face f)
		{
			Edge longest = f.Edges[0];
			foreach (Edge e in f.Edges)
				if (e.Length > longest.Length) longest = e;
			return longest;
		}
	}
}
