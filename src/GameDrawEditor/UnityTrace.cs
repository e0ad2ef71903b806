using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	/// <summary>
	/// Bitmap tracer: the outlines of the set pixels as Curve[] loops. Coordinates are pixel corners,
	/// x to the right and y up (row 0 is the texture's bottom row, as GetPixels gives it).
	/// </summary>
	public class UnityTrace
	{
		/// <summary>
		/// Outlines enclosing this many pixels or fewer are dropped.
		/// </summary>
		public static int turdsize = 2;
		/// <summary>
		/// Corner threshold: a vertex turning more than alphamax * 67.5 degrees is a corner.
		/// </summary>
		public static double alphamax = 1.0;
		/// <summary>
		/// With curveoptimizing, points closer than 0.5 + opttolerance to the straight line are dropped.
		/// </summary>
		public static double opttolerance = 0.2;
		public static bool curveoptimizing = true;

		static readonly int[] DX = { 1, 0, -1, 0 };
		static readonly int[] DY = { 0, 1, 0, -1 };

		/// <summary>
		/// A pixel is set when it is darker than threshold (0..255) once laid over white, so fully
		/// transparent pixels are always background.
		/// </summary>
		public static bool[,] BitMapToBinary(Texture2D texture, int threshold)
		{
			int w = texture.width, h = texture.height;
			Color[] pix = texture.GetPixels();
			bool[,] map = new bool[w, h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color c = pix[y * w + x];
					float grey = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
					float level = (grey * c.a + (1f - c.a)) * 255f;
					map[x, y] = c.a > 0f && level < threshold;
				}
			return map;
		}

		class Loop
		{
			public List<Vector2> points = new List<Vector2>();
			public double area;
			public Vector2 inside;
		}

		/// <summary>
		/// Fills groups with one ArrayList per outer outline: [0] is its Curve[], the rest its holes.
		/// Outer outlines run counter-clockwise, holes clockwise.
		/// </summary>
		public static void UnityTrace_trace(bool[,] bitmap, ArrayList groups)
		{
			int w = bitmap.GetLength(0), h = bitmap.GetLength(1);
			int stride = w + 1;
			// Directed boundary edges with the set pixel on their left, as direction bits per corner.
			int[] outgoing = new int[stride * (h + 1)];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					if (!bitmap[x, y]) continue;
					if (!Set(bitmap, x, y - 1)) outgoing[y * stride + x] |= 1 << 0;
					if (!Set(bitmap, x + 1, y)) outgoing[y * stride + x + 1] |= 1 << 1;
					if (!Set(bitmap, x, y + 1)) outgoing[(y + 1) * stride + x + 1] |= 1 << 2;
					if (!Set(bitmap, x - 1, y)) outgoing[(y + 1) * stride + x] |= 1 << 3;
				}

			List<Loop> outers = new List<Loop>();
			List<Loop> holes = new List<Loop>();
			// Walks start at corners that are not saddles, then at saddles for outlines made only of those.
			for (int pass = 0; pass < 2; pass++)
			for (int start = 0; start < outgoing.Length; start++)
			{
				while (outgoing[start] != 0 && (pass == 1 || !Saddle(bitmap, start % stride, start / stride)))
				{
					Loop loop = Follow(bitmap, outgoing, stride, start);
					if (Math.Abs(loop.area) <= turdsize) continue;
					if (curveoptimizing) loop.points = Simplify(loop.points, 0.5 + opttolerance);
					if (loop.area > 0) outers.Add(loop);
					else holes.Add(loop);
				}
			}

			ArrayList[] byOuter = new ArrayList[outers.Count];
			for (int i = 0; i < outers.Count; i++)
			{
				byOuter[i] = new ArrayList();
				byOuter[i].Add(ToCurves(outers[i].points));
				groups.Add(byOuter[i]);
			}
			// A hole belongs to the smallest outer outline around it.
			foreach (Loop hole in holes)
			{
				int best = -1;
				for (int i = 0; i < outers.Count; i++)
					if (Inside(outers[i].points, hole.inside) && (best < 0 || outers[i].area < outers[best].area))
						best = i;
				if (best >= 0) byOuter[best].Add(ToCurves(hole.points));
			}
		}

		static bool Set(bool[,] bitmap, int x, int y)
		{
			return x >= 0 && y >= 0 && x < bitmap.GetLength(0) && y < bitmap.GetLength(1) && bitmap[x, y];
		}

		/// <summary>
		/// Walks the edges from a corner back to it, keeping only the corners where the direction turns.
		/// Where two outlines meet at a corner (diagonal pixels) it turns left, so diagonal neighbours
		/// stay apart, and that corner is moved a quarter pixel towards its own pixel so that no
		/// outline touches itself or another.
		/// </summary>
		static Loop Follow(bool[,] bitmap, int[] outgoing, int stride, int start)
		{
			Loop loop = new Loop();
			int dir = FirstBit(outgoing[start]);
			int firstDir = dir;
			int at = start;
			int x = start % stride, y = start / stride;
			bool startSaddle = Saddle(bitmap, x, y);
			loop.inside = new Vector2(x + 0.5f * DX[dir] + 0.5f * DY[dir], y + 0.5f * DY[dir] - 0.5f * DX[dir]);
			bool end;
			do
			{
				outgoing[at] &= ~(1 << dir);
				x += DX[dir];
				y += DY[dir];
				at = y * stride + x;
				int bits = outgoing[at];
				bool saddle = Saddle(bitmap, x, y);
				end = at == start && (!startSaddle || (dir + 1) % 4 == firstDir);
				int next;
				if (end) next = firstDir;
				else if (saddle) next = (dir + 1) % 4;
				else next = FirstBit(bits);
				if (next != dir)
				{
					Vector2 p = new Vector2(x, y);
					if (saddle) p += 0.25f * new Vector2(DX[next] - DX[dir], DY[next] - DY[dir]);
					loop.points.Add(p);
				}
				dir = next;
			}
			while (!end);
			loop.area = Area(loop.points);
			return loop;
		}

		static bool Saddle(bool[,] bitmap, int x, int y)
		{
			bool a = Set(bitmap, x, y), b = Set(bitmap, x - 1, y - 1), c = Set(bitmap, x - 1, y), d = Set(bitmap, x, y - 1);
			return a == b && c == d && a != c;
		}

		static int FirstBit(int bits)
		{
			for (int i = 0; i < 4; i++) if ((bits & (1 << i)) != 0) return i;
			return -1;
		}

		static double Area(List<Vector2> p)
		{
			double a = 0;
			for (int i = 0; i < p.Count; i++)
			{
				Vector2 u = p[i], v = p[(i + 1) % p.Count];
				a += (double)u.x * v.y - (double)v.x * u.y;
			}
			return a / 2;
		}

		static bool Inside(List<Vector2> poly, Vector2 q)
		{
			bool inside = false;
			for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
				if ((poly[i].y > q.y) != (poly[j].y > q.y) && q.x < (poly[j].x - poly[i].x) * (q.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
					inside = !inside;
			return inside;
		}

		/// <summary>
		/// Closed Douglas-Peucker: split at the point farthest from the first, simplify both halves.
		/// </summary>
		static List<Vector2> Simplify(List<Vector2> p, double tolerance)
		{
			if (p.Count <= 4) return p;
			int far = 0;
			float best = -1;
			for (int i = 1; i < p.Count; i++)
			{
				float d = (p[i] - p[0]).sqrMagnitude;
				if (d > best)
				{
					best = d;
					far = i;
				}
			}
			bool[] keep = new bool[p.Count + 1];
			keep[0] = keep[far] = keep[p.Count] = true;
			List<Vector2> ring = new List<Vector2>(p);
			ring.Add(p[0]);
			Reduce(ring, 0, far, tolerance, keep);
			Reduce(ring, far, p.Count, tolerance, keep);
			List<Vector2> result = new List<Vector2>();
			for (int i = 0; i < p.Count; i++) if (keep[i]) result.Add(p[i]);
			return result.Count >= 3 ? result : p;
		}

		static void Reduce(List<Vector2> p, int a, int b, double tolerance, bool[] keep)
		{
			if (b - a < 2) return;
			int worst = -1;
			double max = tolerance;
			Vector2 ab = p[b] - p[a];
			for (int i = a + 1; i < b; i++)
			{
				Vector2 ap = p[i] - p[a];
				double d = ab.sqrMagnitude > 0 ? Math.Abs((double)ab.x * ap.y - (double)ab.y * ap.x) / ab.magnitude : ap.magnitude;
				if (d > max)
				{
					max = d;
					worst = i;
				}
			}
			if (worst < 0) return;
			keep[worst] = true;
			Reduce(p, a, worst, tolerance, keep);
			Reduce(p, worst, b, tolerance, keep);
		}

		/// <summary>
		/// One curve per outline edge, from point i (A) to point i+1 (B). An edge between two corners
		/// is a Line; otherwise a Bezier whose handles follow the neighbours at its smooth ends.
		/// </summary>
		static Curve[] ToCurves(List<Vector2> p)
		{
			int n = p.Count;
			bool[] corner = new bool[n];
			double limit = alphamax * 3.0 * Math.PI / 8.0;
			for (int i = 0; i < n; i++)
			{
				Vector2 a = p[i] - p[(i + n - 1) % n], b = p[(i + 1) % n] - p[i];
				double turn = Math.Abs(Math.Atan2((double)a.x * b.y - (double)a.y * b.x, (double)a.x * b.x + (double)a.y * b.y));
				corner[i] = turn > limit;
			}
			Curve[] curves = new Curve[n];
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				Vector2 a = p[i], b = p[j];
				if (corner[i] && corner[j])
				{
					curves[i] = new Curve(CurveKind.Line, D(a), D(a + (b - a) / 3f), D(a + (b - a) * 2f / 3f), D(b));
				}
				else
				{
					Vector2 ta = corner[i] ? (b - a) : (b - p[(i + n - 1) % n]) * 0.5f;
					Vector2 tb = corner[j] ? (b - a) : (p[(j + 1) % n] - a) * 0.5f;
					curves[i] = new Curve(CurveKind.Bezier, D(a), D(a + ta / 3f), D(b - tb / 3f), D(b));
				}
			}
			return curves;
		}

		static dPoint D(Vector2 v)
		{
			return new dPoint(v.x, v.y);
		}
	}
}
