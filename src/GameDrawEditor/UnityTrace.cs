using System;
using System.Collections;
using UnityEngine;

namespace GameDrawEditor
{
	// Bitmap tracer: outlines of the set pixels as Curve[] loops.
	public class UnityTrace
	{
		public static int turdsize = 2;
		public static double alphamax = 1.0;
		public static double opttolerance = 0.2;
		public static bool curveoptimizing = true;

		public static bool[,] BitMapToBinary(Texture2D texture, int threshold) { throw new NotImplementedException(); }
		public static void UnityTrace_trace(bool[,] bitmap, ArrayList groups) { throw new NotImplementedException(); }
	}
}
