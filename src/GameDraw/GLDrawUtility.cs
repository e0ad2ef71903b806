using UnityEngine;

namespace GameDraw
{
	/// <summary>
	/// Immediate-mode overlay lines and triangles (world-space points).
	/// </summary>
	public static class GLDrawUtility
	{
		public static Matrix4x4 matrix = Matrix4x4.identity;
		static Material material;

		/// <summary>
		/// A polyline through points; closed makes it a loop. c0 and c1 colour the ends of each
		/// segment, c2 the closing one.
		/// </summary>
		public static void DrawLine(Color c0, Color c1, Color c2, Vector3[] points, bool closed)
		{
			Begin(GL.LINES);
			for (int i = 0; i + 1 < points.Length; i++)
			{
				GL.Color(c0);
				GL.Vertex(points[i]);
				GL.Color(c1);
				GL.Vertex(points[i + 1]);
			}
			if (closed && points.Length > 2)
			{
				GL.Color(c2);
				GL.Vertex(points[points.Length - 1]);
				GL.Vertex(points[0]);
			}
			End();
		}

		/// <summary>
		/// One triangle per three points, corners coloured c0, c1, c2.
		/// </summary>
		public static void DrawTriangle(Color c0, Color c1, Color c2, Vector3[] points)
		{
			Begin(GL.TRIANGLES);
			for (int i = 0; i + 2 < points.Length; i += 3)
			{
				GL.Color(c0);
				GL.Vertex(points[i]);
				GL.Color(c1);
				GL.Vertex(points[i + 1]);
				GL.Color(c2);
				GL.Vertex(points[i + 2]);
			}
			End();
		}

		static void Begin(int mode)
		{
			if (material == null) material = new Material(GPools.Shaders["GameDraw/Highlight"]);
			material.SetPass(0);
			GL.PushMatrix();
			GL.Begin(mode);
		}

		static void End()
		{
			GL.End();
			GL.PopMatrix();
		}
	}
}
