/*
 * Serializable 2D point with double-precision x and y, used for the points of a curve.
 */
using System;

namespace GameDrawEditor
{
    [Serializable]
    public struct dPoint
    {
        public double x;
        public double y;

        public dPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
