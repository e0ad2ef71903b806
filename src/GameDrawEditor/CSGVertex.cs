using UnityEngine;

namespace GameDrawEditor
{
    /// <summary>
    /// Vertex used by the boolean (CSG) operations. Because it is a struct, Flip and Interpolate
    /// return new values and never change the vertex they are called on.
    /// </summary>
    public struct CSGVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UV;

        public CSGVertex(Vector3 position, Vector3 normal, Vector2 UV1)
        {
            Position = position;
            // The stored normal is always unit length. A zero normal stays zero, because Unity's
            // Normalize returns zero for very small vectors.
            Normal = Vector3.Normalize(normal);
            this.UV = UV1;
        }
        // Invert all orientation-specific data (e.g. vertex normal). Called when the
        // orientation of a polygon is flipped.
        public CSGVertex Flip()
        {
            // Position and UV are kept; only the normal is negated.
            return new CSGVertex(Position, -Normal,UV);
        }
        // Create a new vertex between this vertex and `other` by linearly
        // interpolating all properties using a parameter of `t`.
        public CSGVertex Interpolate(CSGVertex other, float t)
        {
            // The lerped normal is normalised again by the constructor, so a midpoint between two
            // opposite normals can collapse to zero.
            var result = new CSGVertex(
                Vector3.Lerp(Position, other.Position, t),
                Vector3.Lerp(Normal, other.Normal, t),
                Vector2.Lerp(UV, other.UV, t)
            );
            return result;
        }
        public override string ToString()
        {
            return Position + ", N=" + Normal;
        }
    }
}
