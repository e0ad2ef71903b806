using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
	public static class PivotManager
	{
		/// <summary>
		/// Moves the pivot to the local point -localOffset (the vertices shift by localOffset and
		/// the transform moves the other way), so the mesh and any child stay where they are in the
		/// world.
		/// </summary>
		public static void MoveObjectPivot(Vector3 localOffset, GameObject go)
		{
			if (localOffset == Vector3.zero)
				return;
			Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
			Vector3[] vertices = mesh.vertices;
			for (int i = 0; i < vertices.Length; i++)
				vertices[i] += localOffset;
			mesh.vertices = vertices;
			mesh.RecalculateBounds();
			Transform t = go.transform;
			Vector3[] childPositions = new Vector3[t.childCount];
			for (int i = 0; i < childPositions.Length; i++)
				childPositions[i] = t.GetChild(i).position;
			t.position = t.TransformPoint(-localOffset);
			for (int i = 0; i < childPositions.Length; i++)
				t.GetChild(i).position = childPositions[i];
			Rebuild(go);
		}

		/// <summary>
		/// The controller of an edited object reads its vertices again.
		/// </summary>
		static void Rebuild(GameObject go)
		{
			GameDraw.GDManager manager = GameDraw.GDManager.manager;
			int i = manager != null ? manager.objects.IndexOf(go) : -1;
			if (i < 0)
				return;
			manager.controllers[i].built = false;
			manager.controllers[i].CheckAndBuild(false);
		}

		/// <summary>
		/// Moves the pivot to the centre of the mesh's bounds; the mesh (and any child) stays where it is in the world.
		/// </summary>
		public static void CenterObjectPivot(GameObject go)
		{
			Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
			mesh.RecalculateBounds();
			MoveObjectPivot(-mesh.bounds.center, go);
		}

		/// <summary>
		/// Centres the pivot of the active object.
		/// </summary>
		public static void CenterPivot()
		{
			GameObject go = Selection.activeGameObject;
			CenterObjectPivot(go);
			Rebuild(go);
		}
	}
}
