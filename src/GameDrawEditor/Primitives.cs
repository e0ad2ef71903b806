using System;
using UnityEngine;

namespace GameDrawEditor
{
	// The primitives palette and its library.
	public static class Primitives
	{
		public static int rowCount = 3;
		public static float scale = 1f;
		public static bool withParent;

		public static void drawInspector(int width) { throw new NotImplementedException(); }
		public static void AddToPrimitives(Mesh mesh, Material[] materials, Texture2D icon, string name) { throw new NotImplementedException(); }
	}
}
