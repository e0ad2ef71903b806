// Stand-in for the outside library ClipperLib (Clipper 4/5-era API), which no package registry serves; hands on to Clipper2 (Clipper2Lib.Clipper64).
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
	public struct IntPoint
	{
		public long X;
		public long Y;

		public IntPoint(long X, long Y)
		{
			this.X = X;
			this.Y = Y;
		}
	}

	public class ExPolygon
	{
		public List<IntPoint> outer;
		public List<List<IntPoint>> holes;
	}

	public enum PolyType { ptSubject, ptClip }

	public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

	public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

	public class Clipper
	{
		Clipper64 clipper = new Clipper64();

		public void AddPolygon(List<IntPoint> pg, PolyType polyType)
		{
			Path64 path = new Path64(pg.Count);
			foreach (IntPoint p in pg)
				path.Add(new Point64(p.X, p.Y));
			if (polyType == PolyType.ptSubject)
				clipper.AddSubject(path);
			else
				clipper.AddClip(path);
		}

		// The old two-argument Execute filled subject and clip even-odd.
		public bool Execute(ClipType clipType, List<ExPolygon> solution)
		{
			solution.Clear();
			PolyTree64 tree = new PolyTree64();
			bool ok = clipper.Execute(ToClipper2(clipType), FillRule.EvenOdd, tree);
			AddOuters(tree, solution);
			return ok;
		}

		static Clipper2Lib.ClipType ToClipper2(ClipType t)
		{
			switch (t)
			{
				case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
				case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
				case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
				default: return Clipper2Lib.ClipType.Xor;
			}
		}

		// Children of the tree root and of every hole are outers; the children of an outer are its holes.
		static void AddOuters(PolyPath64 parent, List<ExPolygon> solution)
		{
			for (int i = 0; i < parent.Count; i++)
			{
				PolyPath64 outer = parent.Child(i);
				ExPolygon ex = new ExPolygon();
				ex.outer = ToList(outer.Polygon);
				ex.holes = new List<List<IntPoint>>();
				for (int j = 0; j < outer.Count; j++)
				{
					PolyPath64 hole = outer.Child(j);
					ex.holes.Add(ToList(hole.Polygon));
					AddOuters(hole, solution);
				}
				solution.Add(ex);
			}
		}

		static List<IntPoint> ToList(Path64 path)
		{
			List<IntPoint> list = new List<IntPoint>(path.Count);
			foreach (Point64 p in path)
				list.Add(new IntPoint(p.X, p.Y));
			return list;
		}
	}
}
