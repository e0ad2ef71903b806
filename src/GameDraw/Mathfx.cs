using UnityEngine;

namespace GameDraw
{
	public static class Mathfx
	{
		/// <summary>
		/// The point of the segment lineStart-lineEnd nearest to point.
		/// </summary>
		public static Vector3 NearestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 line = lineEnd - lineStart;
			float sqrLength = line.sqrMagnitude;
			if (sqrLength == 0f) return lineStart;
			float t = Mathf.Clamp(Vector3.Dot(point - lineStart, line) / sqrLength, 0f, 1f);
			return lineStart + line * t;
		}

		/// <summary>
		/// Where the line through linePoint along lineVec meets the plane; zero when parallel.
		/// </summary>
		public static void LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
		{
			intersection = Vector3.zero;
			float denominator = Vector3.Dot(lineVec, planeNormal);
			if (Mathf.Abs(denominator) < 1e-12f) return;
			float t = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
			intersection = linePoint + lineVec * t;
		}
	}
}
