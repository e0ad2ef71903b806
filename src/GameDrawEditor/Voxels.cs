using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	public class MarchingCubeVisualizer
	{
		public Renderer renderer;
		public int sizeX, sizeY, sizeZ;
	}

	// Marching cubes over a voxel grid.
	public class Voxels
	{
		public float gridSize = 1f;
		public int length;
		public float Isolevel = 0.5f;
		public List<Triangle> triangles = new List<Triangle>();

		public void Load(float[,,] voxels) { throw new NotImplementedException(); }
	}

	public class Triangle
	{
		public Vector3 pointOne, pointTwo, pointThree;
	}

	public class NaiveSurfaceNets
	{
		public void UpdateMesh(Vector3 resolution, float[,,] voxels, Bounds bounds, Mesh mesh, int cornerType) { throw new NotImplementedException(); }
	}

	public static class ClosingFilter
	{
		public static float[,,] Apply(float[,,] voxels, Vector3 size, out Vector3 newSize) { throw new NotImplementedException(); }
	}
}
