using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

using ClipperLib;
using Poly2Tri;

namespace GameDrawEditor
{
    public class Boolean2D
    {
        public static List<Vector2> ApplyBoolean(DetailDataLayer layer1, DetailDataLayer layer2, ClipType type)
        {
            Clipper c = new Clipper();
            var intPoints1 = new List<IntPoint>();
            foreach (var point in layer1.points)
            {
                // The cast truncates toward zero, so (2.7, -1.4) becomes (2, -1). Fractional
                // detail is lost.
                intPoints1.Add(new IntPoint((long)point.x, (long)point.y));
            }
            c.AddPolygon(intPoints1, PolyType.ptSubject);

            var intPoints2 = new List<IntPoint>();
            foreach (var point in layer2.points)
            {
                intPoints2.Add(new IntPoint((long)point.x, (long)point.y));
            }
            c.AddPolygon(intPoints2, PolyType.ptClip);

            var combined = new List<ExPolygon>();
            c.Execute(type, combined);

            //convert back to nice list of Vector2
            var points = new List<Vector2>();
            // Only the outer ring of the first result polygon is returned. Holes and other pieces
            // are dropped, and an empty result gives an empty list.
            if (combined.Count == 0) return points;
            foreach (var point in combined[0].outer)
            {
                points.Add(new Vector2(point.X, point.Y));
            }
            return points;
        }
    }
}
