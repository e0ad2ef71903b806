/*
 * Holds the record of one decimation step: the triangle values it removed and, for each vertex it
 * replaced, the old and new values with their normals and UVs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDrawEditor
{
	public class DecimateHistory {

		public int id;
		public List<int> removedTriangles;
		public List<HistoryVertexData> replacedVertex;

		public DecimateHistory()
		{
			removedTriangles = new List<int>();
			replacedVertex = new List<HistoryVertexData>();
		}

		public void RemovedTriangle(int f)
		{
			removedTriangles.Add(f);
		}

		/// <summary>
		/// Copies all eight arguments into a new record and appends it. Entries stay in call order
		/// and nothing is merged, so repeated calls with the same values add separate records.
		/// </summary>
		public void ReplaceVertex(int f,int u,int v,Vector3 normal,Vector2 uv,int newv,Vector3 newnormal,Vector2 newuv)
		{
			HistoryVertexData newHVD = new HistoryVertexData();

			newHVD.f = f;
			newHVD.u = u;
			newHVD.v = v;
			newHVD.normal = normal;
			newHVD.uv = uv;
			newHVD.newv = newv;
			newHVD.newnormal = newnormal;
			newHVD.newuv = newuv;

			replacedVertex.Add(newHVD);
		}
	}

	public class HistoryVertexData
	{
		public int f, u, v, newv;
		public Vector3 normal, newnormal;
		public Vector2 uv, newuv;

		public HistoryVertexData()
		{

		}
	}
}
