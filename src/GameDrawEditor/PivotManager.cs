using System;
using UnityEngine;

namespace GameDrawEditor
{
	public static class PivotManager
	{
		public static void MoveObjectPivot(Vector3 localOffset, GameObject go) { throw new NotImplementedException(); }
		// Moves the pivot to the centre of the mesh's bounds: the vertices shift by minus the centre and
		// the transform moves by it, so the mesh (and any child) stays where it is in the world.
		public static void CenterObjectPivot(GameObject go)
		{
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf == null || mf.sharedMesh == null)
				return;
			Mesh mesh = mf.sharedMesh;
			mesh.RecalculateBounds();
			Vector3 centre = mesh.bounds.center;
			Vector3[] vertices = mesh.vertices;
			for (int i = 0; i < vertices.Length; i++)
				vertices[i] -= centre;
			mesh.vertices = vertices;
			mesh.RecalculateBounds();
			Transform t = go.transform;
			Vector3[] children = new Vector3[t.childCount];
			for (int i = 0; i < children.Length; i++)
				children[i] = t.GetChild(i).position;
			t.position = t.TransformPoint(centre);
			for (int i = 0; i < children.Length; i++)
				t.GetChild(i).position = children[i];
		}
		public static void CenterPivot() { throw new NotImplementedException(); }
	}
}
