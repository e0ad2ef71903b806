/*
 * Serializable value type for one curve segment: its kind, endpoints A and B, and two control
 * points, all as double-precision 2D points that the constructor sets together.
 */
using System;

namespace GameDrawEditor
{
    [Serializable]
    public struct Curve
    {
        public CurveKind Kind;
        public dPoint A;
        public dPoint ControlPointA;
        public dPoint ControlPointB;
        public dPoint B;

        public Curve(CurveKind Kind, dPoint A, dPoint ControlPointA, dPoint ControlPointB, dPoint B)
        {
            this.Kind = Kind;
            this.A = A;
            this.ControlPointA = ControlPointA;
            this.ControlPointB = ControlPointB;
            this.B = B;
        }
    }
}
