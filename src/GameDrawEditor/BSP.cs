using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	// CSG solid as a BSP tree of polygons.
	public class BSP : ICsgProvider
	{
		public static BSP fromMesh(Mesh mesh, int objID) { throw new NotImplementedException(); }
		public static BSP fromMesh(Mesh mesh, Transform transform, int objID, int materialIDOffset) { throw new NotImplementedException(); }

		public void Union(BSP bsp) { throw new NotImplementedException(); }
		public void Intersect(BSP bsp) { throw new NotImplementedException(); }
		public void Subtract(BSP bsp) { throw new NotImplementedException(); }
		public void Clear() { throw new NotImplementedException(); }
		public IEnumerable<CSGPolygon> Polygons { get { throw new NotImplementedException(); } }

		public void ToTriangleList(Func<Vector3, Vector2, int, int, PostionUVPair> makeVertex, Func<PostionUVPair, int> addVertex, Action<int, int, int, TriangleInfo> addTriangle) { throw new NotImplementedException(); }
	}

	public class CSGPolygon
	{
	}
}
