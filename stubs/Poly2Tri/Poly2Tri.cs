// Stand-in for the outside library Poly2Tri (C# port), which no package registry serves; hands on to NetTopologySuite (ConstrainedDelaunayTriangulator).
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;
using NetTopologySuite.Triangulate.Tri;
using NtsPolygon = NetTopologySuite.Geometries.Polygon;

namespace Poly2Tri
{
	public class TriangulationPoint
	{
		public double X;
		public double Y;

		public TriangulationPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

	}

	public class PolygonPoint : TriangulationPoint
	{
		public PolygonPoint(double x, double y) : base(x, y) { }
	}

	public class DelaunayTriangle
	{
		public TriangulationPoint[] Points;

		public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
		{
			Points = new TriangulationPoint[] { a, b, c };
		}
	}

	public class Polygon
	{
		List<PolygonPoint> points;
		List<Polygon> holes = new List<Polygon>();
		List<DelaunayTriangle> triangles = new List<DelaunayTriangle>();

		public Polygon(IList<PolygonPoint> points)
		{
			this.points = new List<PolygonPoint>(points);
		}

		public void AddHole(Polygon poly)
		{
			holes.Add(poly);
		}

		public IList<DelaunayTriangle> Triangles { get { return triangles; } }

		internal void Triangulate()
		{
			GeometryFactory factory = new GeometryFactory();
			Dictionary<Coordinate, PolygonPoint> byCoord = new Dictionary<Coordinate, PolygonPoint>();
			LinearRing shell = Ring(factory, points, byCoord);
			LinearRing[] holeRings = new LinearRing[holes.Count];
			for (int i = 0; i < holes.Count; i++)
				holeRings[i] = Ring(factory, holes[i].points, byCoord);
			NtsPolygon poly = factory.CreatePolygon(shell, holeRings);

			triangles.Clear();
			foreach (Tri tri in new ConstrainedDelaunayTriangulator(poly).GetTriangles())
			{
				PolygonPoint a = byCoord[tri.GetCoordinate(0)];
				PolygonPoint b = byCoord[tri.GetCoordinate(1)];
				PolygonPoint c = byCoord[tri.GetCoordinate(2)];
				double cross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
				triangles.Add(cross >= 0 ? new DelaunayTriangle(a, b, c) : new DelaunayTriangle(a, c, b));
			}
		}

		static LinearRing Ring(GeometryFactory factory, List<PolygonPoint> pts, Dictionary<Coordinate, PolygonPoint> byCoord)
		{
			Coordinate[] coords = new Coordinate[pts.Count + 1];
			for (int i = 0; i < pts.Count; i++)
			{
				coords[i] = new Coordinate(pts[i].X, pts[i].Y);
				// A coordinate given more than once maps to its first PolygonPoint, shell before
				// holes, so triangles name that one; Poly2Tri itself does not support repeated
				// points.
				if (!byCoord.ContainsKey(coords[i]))
					byCoord.Add(coords[i], pts[i]);
			}
			coords[pts.Count] = coords[0].Copy();
			return factory.CreateLinearRing(coords);
		}
	}

	public static class P2T
	{
		public static void Triangulate(Polygon p)
		{
			p.Triangulate();
		}
	}
}
