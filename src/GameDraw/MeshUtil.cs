using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameDraw
{
	// Whole-mesh helpers (also known to some callers as GameDrawEditor.MeshUtils).
	public static partial class MeshUtil
	{
		// A separate copy of every channel and submesh, under the same name.
		public static Mesh CloneMesh(Mesh mesh)
		{
			if (mesh == null) return null;
			Mesh copy = UnityEngine.Object.Instantiate(mesh) as Mesh;
			copy.name = mesh.name;
			return copy;
		}

		public static Mesh Merge(Transform root, out Material[] materials) { throw new NotImplementedException(); }
		public static void UpdateMeshTangents(Mesh mesh) { throw new NotImplementedException(); }
		public static void SmoothNormalsByAngle(Mesh mesh, int degrees) { throw new NotImplementedException(); }
		public static Mesh FlipMesh(Mesh mesh, Vector3 axisSigns) { throw new NotImplementedException(); }
		public static float triangleSize(Vector3 a, Vector3 b, Vector3 c) { throw new NotImplementedException(); }
	}

	public static class Subdivide
	{
		public static void subdivide(GDController controller, bool center, bool selectionOnly, bool smooth) { throw new NotImplementedException(); }
		public static void subdivideSelection(GDController controller, bool center) { throw new NotImplementedException(); }
	}

	public static class MeshBuildUtil
	{
		public static void Quadrangulate(GDMesh mesh, float maxAngle, float planarTolerance, float shapeTolerance, bool clear, bool selectionOnly) { throw new NotImplementedException(); }
	}
}
