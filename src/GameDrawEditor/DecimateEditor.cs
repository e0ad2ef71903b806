using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	// Edge-collapse mesh reduction.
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

		public void PreCalculate(Mesh mesh) { throw new NotImplementedException(); }
		public void Calculate(Mesh mesh) { throw new NotImplementedException(); }
	}

	public class MVertex
	{
		public float cost;
	}
}
