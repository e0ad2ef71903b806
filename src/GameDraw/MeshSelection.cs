using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The sub-object selection of one controller and the box-drag that makes it.
	/// </summary>
	[Serializable]
	public class MeshSelection
	{
		/// <summary>
		/// The values are the toolbar order (Vertex, Edge, Triangle, Element); the other names
		/// are spellings of these. Normal is "no sub-object mode".
		/// </summary>
		public enum SelectionType
		{
			vertex = 0, Vertex = 0, vertices = 0, Vertices = 0, Part = 0,
			edge = 1, Edge = 1, edges = 1, Edges = 1, Line = 1,
			triangle = 2, Triangle = 2, triangles = 2, Triangles = 2, Face = 2,
			element = 3, Element = 3, elements = 3, FaceElement = 3, Surface = 3, Object = 3,
			Normal = 4
		}

		public SelectionType selectionType = SelectionType.Vertex;
		public List<int> selectedVertices = new List<int>();
		public List<int> selectedVerticesIDs = new List<int>();
		public List<int> selectedTriangles = new List<int>();
		public List<int> selectedEdges = new List<int>();
		public List<int> selectedElements = new List<int>();
		/// <summary>
		/// Lookup of the hash codes in selectedVertices.
		/// </summary>
		public Dictionary<int, bool> vertCheck = new Dictionary<int, bool>();

		public float startX, startY, endX, endY;
		bool dragging;

		public MeshSelection(Mesh mesh)
		{
			if (mesh != null)
				vertCheck = new Dictionary<int, bool>(mesh.vertexCount);
		}

		public MeshSelection(MeshSelection other)
		{
			selectionType = other.selectionType;
			selectedVertices = new List<int>(other.selectedVertices);
			selectedVerticesIDs = new List<int>(other.selectedVerticesIDs);
			selectedTriangles = new List<int>(other.selectedTriangles);
			selectedEdges = new List<int>(other.selectedEdges);
			selectedElements = new List<int>(other.selectedElements);
			vertCheck = new Dictionary<int, bool>(other.vertCheck);
		}

		public void Clear()
		{
			selectedVertices.Clear();
			selectedVerticesIDs.Clear();
			selectedTriangles.Clear();
			selectedEdges.Clear();
			selectedElements.Clear();
			vertCheck.Clear();
		}

		public void UpdateTables()
		{
			vertCheck.Clear();
			foreach (int v in selectedVertices)
				vertCheck[v] = true;
		}

		public void ClearCheckers()
		{
			vertCheck.Clear();
		}

		public void StartDrag(Vector2 position)
		{
			startX = endX = position.x;
			startY = endY = position.y;
			dragging = true;
		}

		public void Dragging(Vector2 position)
		{
			endX = position.x;
			endY = position.y;
		}

		/// <summary>
		/// Ends the drag and gives the four side planes of the box (rays run around its corners) as
		/// inward normals, or null when no box was drawn (a click). The box is the one the caller
		/// has already sorted and cast the rays from, so position does not move its end. The lookup
		/// table is brought in step with the list, which may have been cleared since the drag began.
		/// </summary>
		public void EndDrag(Vector2 position, out Vector3[] frustum, Ray[] rays)
		{
			dragging = false;
			UpdateTables();
			bool box = Mathf.Abs(endX - startX) >= 1f && Mathf.Abs(endY - startY) >= 1f;
			frustum = box ? FrustumUtil.SideNormals(rays) : null;
		}

		public void DrawSelectionBox()
		{
			if (dragging)
				GUI.Box(new Rect(Mathf.Min(startX, endX), Mathf.Min(startY, endY), Mathf.Abs(endX - startX), Mathf.Abs(endY - startY)), "");
		}

		public void SwapPosition(ref float a, ref float b)
		{
			float t = a;
			a = b;
			b = t;
		}
	}
}
