/*
 * Three enums: polygon placement classes marked Flags, serializable curve kinds, and boolean
 * operation kinds.
 */
using System;
using UE = UnityEngine;

namespace GameDrawEditor {
    [Flags]
    public enum PolygonType {
        Coplanar, Front, Back, Spanning
    };

    [Serializable]
    public enum CurveKind {
        Line,
        Bezier,
    }

    public enum BooleanType {
        Union,
        Intersection,
        Subtract,
    }
}
