/*
 * A contract for combining with a BSP by union, intersection or subtraction, for clearing, and for
 * listing the resulting polygons.
 */
using System.Collections.Generic;

namespace GameDrawEditor {
    public interface ICsgProvider {
        void Union( BSP bsp );
        void Intersect( BSP bsp );
        void Subtract( BSP bsp );

        void Clear();
        IEnumerable<CSGPolygon> Polygons { get; }
    }
}
