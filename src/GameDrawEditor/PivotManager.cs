using System;
using UnityEngine;

namespace GameDrawEditor
{
	public static class PivotManager
	{
		public static void MoveObjectPivot(Vector3 localOffset, GameObject go) { throw new NotImplementedException(); }
		public static void CenterObjectPivot(GameObject go) { throw new NotImplementedException(); }
		public static void CenterPivot() { throw new NotImplementedException(); }
	}
}
