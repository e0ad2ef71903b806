using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// The one hidden scene object ("GameDrawManager") that keeps a controller per edited object,
	/// holds the picking collider and the highlight to draw.
	/// </summary>
	[ExecuteInEditMode]
	public class GDManager : MonoBehaviour
	{
		public static GDManager manager;
		public static GDController activeController;
		public static bool showGDManager;

		public List<GameObject> objects = new List<GameObject>();
		public List<GDController> controllers = new List<GDController>();

		public Mesh aMesh;
		public Material mat;
		public Matrix4x4 matrix = Matrix4x4.identity;
		public bool drawTriangles;
		public bool drawElements;
		public bool drawFlipped;
		public Mesh flippedMesh;

		public bool messageRead;
		public string email;

		public static GDManager getManager()
		{
			return manager != null ? manager : forceGetManager();
		}

		/// <summary>
		/// Finds the manager in the scene, or makes it.
		/// </summary>
		public static GDManager forceGetManager()
		{
			manager = (GDManager)FindObjectOfType(typeof(GDManager));
			if (manager == null)
			{
				GameObject go = new GameObject("GameDrawManager");
				go.hideFlags = showGDManager ? HideFlags.None : HideFlags.HideInHierarchy;
				manager = go.AddComponent<GDManager>();
				go.AddComponent<MeshCollider>();
			}
			return manager;
		}

		/// <summary>
		/// Finds or makes the controller of go; objects and controllers stay parallel.
		/// </summary>
		public GDController getController(GameObject go, bool rebuild)
		{
			int i = objects.IndexOf(go);
			if (i == -1)
			{
				objects.Add(go);
				controllers.Add(null);
				i = objects.Count - 1;
			}
			if (controllers[i] == null)
				controllers[i] = new GDController(go, this);
			else if (rebuild)
				controllers[i].Setup(go, this);
			return controllers[i];
		}

		/// <summary>
		/// The same triangles in the same order (so triangle indices still name faces), each
		/// with its winding reversed.
		/// </summary>
		public void buildFlippedMesh(Mesh mesh)
		{
			if (flippedMesh == null) flippedMesh = new Mesh();
			flippedMesh.Clear();
			flippedMesh.name = mesh.name + " (flipped)";
			flippedMesh.vertices = mesh.vertices;
			Vector3[] normals = mesh.normals;
			for (int i = 0; i < normals.Length; i++) normals[i] = -normals[i];
			if (normals.Length == mesh.vertexCount) flippedMesh.normals = normals;
			flippedMesh.subMeshCount = mesh.subMeshCount;
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				int[] tris = mesh.GetTriangles(s);
				for (int t = 0; t + 2 < tris.Length; t += 3)
				{
					int swap = tris[t + 1];
					tris[t + 1] = tris[t + 2];
					tris[t + 2] = swap;
				}
				flippedMesh.SetTriangles(tris, s);
			}
			flippedMesh.RecalculateBounds();
		}

		void OnRenderObject()
		{
			if (mat == null) return;
			if (drawTriangles && aMesh != null)
			{
				mat.SetPass(0);
				Graphics.DrawMeshNow(aMesh, matrix, 0);
			}
			else if (drawElements && activeController != null && activeController.selection != null && activeController.mesh != null)
			{
				mat.SetPass(0);
				foreach (int e in activeController.selection.selectedElements)
					Graphics.DrawMeshNow(activeController.mesh, activeController.transform.localToWorldMatrix, e);
			}
		}
	}
}
