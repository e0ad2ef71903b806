/*
 * Turns the painted, non-transparent part of a texture into extruded 3D meshes in the editor.
 * generateObject and generateObjectSprite find the pixel bounding box with getBoundries, crop to
 * it, have UnityTrace convert the crop to a binary map and trace it into curves, and turn those
 * curves into point lists with updatePoints. BuildObjects then makes a "Parent" object whose
 * children each hold a front face, an extruded face and side walls joined through GetBoundingEdges
 * and triangulateBorder. Extrusion depth, color, texture and the static, collider, convex and
 * rigidbody choices are all read from static fields of DrawPad, so they must be set before a call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Poly2Tri;
using UnityEditor;
using UnityEngine;
using GameDraw;

namespace GameDrawEditor
{
    /// <summary>
    /// Every member is static; the class holds no state besides penType.
    /// </summary>
    public class GenerateMesh
    {
        public static int penType = 0;

        /// <summary>
        /// bounds always receives the box from getBoundries, even when null is returned; otherwise
        /// the result is the "Parent" object built by BuildObjects.
        /// </summary>
        public static GameObject generateObject( Texture2D tex, out Rect bounds )
        {
            // getBoundries only tests whether a pixel's alpha is zero.
            Rect objectArea = getBoundries(tex, new Color(0f, 0f, 0f, 0f));
            bounds = objectArea;
            // With no painted pixel getBoundries gives a negative width and height, so the first
            // two tests catch an empty texture as well as a box of zero width or height, such as a
            // single dot or a straight one-pixel line.
            if (objectArea.width <= 0 || objectArea.height <= 0 || (objectArea.x + objectArea.width) >= tex.width || (objectArea.y + objectArea.height) >= tex.height )
                return null;


            // getBoundries gives max - min, so the crop takes one more row and column to keep the
            // last ones.
            Texture2D croppedTexture = new Texture2D((int)objectArea.width + 1, (int)objectArea.height + 1);
            // GetPixels(x, y, w, h) reads the block starting at the box corner, so for a box
            // Rect(3, 5, 7, 3) the crop is 8 by 4 pixels covering columns 3 to 10 and rows 5 to 8.
            croppedTexture.SetPixels(tex.GetPixels((int)objectArea.x, (int)objectArea.y, (int)objectArea.width + 1, (int)objectArea.height + 1));

            ArrayList curves = new ArrayList();

            // The threshold 230 is passed to BitMapToBinary with the crop; the binary map it
            // returns is what gets traced.
            int alphaThreshold = 230;

            // curveoptimizing is static state shared by every caller of UnityTrace, so it is set
            // right before tracing.
            UnityTrace.curveoptimizing = false;
            bool[,] binaryMap = UnityTrace.BitMapToBinary(croppedTexture, alphaThreshold);
            // UnityTrace_trace fills curves in place; updatePoints then reads each entry as an
            // ArrayList of Curve arrays.
            UnityTrace.UnityTrace_trace(binaryMap, curves);

            // TrimToSize only shrinks the list's capacity; the entries stay the same.
            curves.TrimToSize();
            // The crop, not the full texture, is traced and flipped, so polygon coordinates are
            // relative to the cropped area.
            List<List<Vector2>> allpolygons = updatePoints(curves, croppedTexture);

            GameObject retObject = BuildObjects(allpolygons, DrawPad.extrudeWidth, objectArea);

            return retObject;
        }
        
         /// <summary>
         /// Runs the same pipeline as generateObject and differs only in clearing DrawPad.texture
         /// before building, so the materials get a color but no main texture, and DrawPad.texture
         /// stays null for later calls.
         /// </summary>
         public static GameObject generateObjectSprite( Texture2D tex, out Rect bounds )
        {
            Rect objectArea = getBoundries(tex, new Color(0f, 0f, 0f, 0f));
            bounds = objectArea;
            if (objectArea.width <= 0 || objectArea.height <= 0 || (objectArea.x + objectArea.width) >= tex.width || (objectArea.y + objectArea.height) >= tex.height )
                return null;


            Texture2D croppedTexture = new Texture2D((int)objectArea.width + 1, (int)objectArea.height + 1);
            croppedTexture.SetPixels(tex.GetPixels((int)objectArea.x, (int)objectArea.y, (int)objectArea.width + 1, (int)objectArea.height + 1));

            ArrayList curves = new ArrayList();

            int alphaThreshold = 230;

            UnityTrace.curveoptimizing = false;
            bool[,] binaryMap = UnityTrace.BitMapToBinary(croppedTexture, alphaThreshold);
            UnityTrace.UnityTrace_trace(binaryMap, curves);

            curves.TrimToSize();
            List<List<Vector2>> allpolygons = updatePoints(curves, croppedTexture);
            // Cleared here because BuildObjects assigns DrawPad.texture to each new material
            // whenever it is set.
            DrawPad.texture = null;
            GameObject retObject = BuildObjects(allpolygons, DrawPad.extrudeWidth, objectArea);

            return retObject;
        }

        /// <summary>
        /// For a single layer it builds one child from that outline; for several it treats the
        /// first layer as the outer outline and every later layer as a hole in it, giving one child
        /// whose faces have openings. UVs come from MakePlanar here, not from unwrapping.
        /// </summary>
        private static GameObject BuildObjectsWithHoles(List<List<Vector2>> layers, float extrudeAmount, Rect rec)
        {
            Mesh m = new Mesh();
            List<Vector2> pointsToBeTriangulated = new List<Vector2>();
            ArrayList pointsToBeTriangulatedWithHoles = new ArrayList();
            List<Mesh> toBeUnified = new List<Mesh>();
            List<CombineInstance> combos = new List<CombineInstance>();
            GameObject retObject = new GameObject("Parent");
            // One layer means a plain outline with no holes.
            if (layers.Count == 1)
            {
                pointsToBeTriangulatedWithHoles = new ArrayList(layers[0]);
                GameObject obj = new GameObject("Layer_0", typeof( MeshFilter), typeof( MeshRenderer));
                obj.transform.parent = retObject.transform;
                obj.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                obj.GetComponent<MeshRenderer>().sharedMaterial.color = DrawPad.col;
                if (DrawPad.texture)
                {
                    obj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = DrawPad.texture;
                }
                obj.layer = 8;

                m.name = "Layer_0";
                obj.GetComponent<MeshFilter>().mesh = m;
                MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref m, false, true);

                Mesh extruded = new Mesh();
                // The extruded face is triangulated from the same outline with extrudeAmount as
                // the extra argument, so both faces come from the same point list and their
                // boundary edges can be paired later.
                MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref extruded, false, true, extrudeAmount);

                // Buffer layout is front copy A, front copy B, extruded copy A, extruded copy B.
                // With 4 front and 4 extruded vertices there are 16 entries: front face 0 to 3,
                // wall side of the front 4 to 7, extruded face 8 to 11, wall side of the extruded
                // face 12 to 15.
                Vector3[] all = new Vector3[m.vertexCount * 2 + extruded.vertexCount *2];
                List<int> alltriangles = new List<int>();
                int i = 0;
                //this is the face of the object, one copy is both sides
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                i= 0;
                foreach (int q in m.triangles)
                {
                    alltriangles.Add(q);
                    i++;
                }
                foreach (int q in extruded.triangles)
                {
                    // Shifting by twice the front count points the extruded triangles at the first
                    // extruded copy; with 4 front vertices index 2 becomes 10.
                    alltriangles.Add(q + m.vertexCount * 2);
                    i++;
                }


                // Edges are taken from the two meshes' own triangle lists, so indices in bounds1
                // and bounds2 are still local to m and extruded.
                BoundingEdge[] bounds1 = GetBoundingEdges(m.triangles);
                BoundingEdge[] bounds2 = GetBoundingEdges(extruded.triangles);
                // triangulateBorder adds m.vertexCount to front indices and 2 * m.vertexCount +
                // extruded.vertexCount to extruded ones, so the walls use the second copies and
                // share no vertex with either face.
                int[] triangles = triangulateBorder(bounds1, bounds2, m.vertexCount, extruded.vertexCount);

                alltriangles.AddRange(triangles);

                // Vertices are replaced before triangles because Unity rejects triangle indices
                // beyond the mesh's current vertex count.
                m.vertices = all;
                m.triangles = alltriangles.ToArray();
                m.RecalculateBounds();

                // Runs only once the merged vertex and triangle arrays are both in place.
                MeshUtil.MakeVerticesUnique(ref m);
                // No texture is passed on this path, so the UVs are the raw x and z positions.
                MakePlanar(m);
                if (DrawPad.isStaticObject)
                {
                    obj.isStatic = true;
                }
                else
                {
                    obj.isStatic = false;
                }

                // A MeshCollider is added only when hasCollider is set, and the convex and
                // rigidbody options are read only inside this block, so hasRigid alone adds
                // nothing.
                if (DrawPad.hasCollider)
                {
                    MeshCollider coll = obj.AddComponent<MeshCollider>();
                    if (DrawPad.isConvex)
                    {
                        coll.convex = true;
                    }

                    if (DrawPad.hasRigid)
                    {
                        Rigidbody rig = obj.AddComponent<Rigidbody>();
                        rig.sleepVelocity = 0.0f;
                        rig.sleepAngularVelocity = 0.0f;
                    }
                }
            }
            else
            {
                // After this loop i equals layers.Count, so the single child is named after the
                // layer count, e.g. "layer_3" for an outline with two holes.
                int i = 0;
                ArrayList bigPoints = null;
                List<ArrayList> holes = new List<ArrayList>();
                foreach (List<Vector2> path in layers)
                {
                    // The first list in layers is taken as the outline, so the order the tracer
                    // produces decides which polygon is the outer one.
                    if (bigPoints == null)
                    {
                        bigPoints = new ArrayList(layers[i]);
                    }
                    else
                    {
                        holes.Add(new ArrayList(layers[i]));
                    }
                    i++;
                }
               
                GameObject obj = new GameObject("layer_" + i.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
                obj.transform.parent = retObject.transform;
                obj.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                obj.GetComponent<MeshRenderer>().sharedMaterial.color =DrawPad.col;
                if (DrawPad.texture)
                {
                    obj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = DrawPad.texture;
                }
                obj.layer = 8;

                m = new Mesh();
                m.name = "layer_" + i.ToString();
                obj.GetComponent<MeshFilter>().mesh = m;
                GameDraw.MeshUtil.TriangulateWithHoles(bigPoints, holes, ref m, false, true);
                Mesh extruded = new Mesh();
                // The extruded call passes true where the front call passes false; both use the
                // same outline and holes.
                GameDraw.MeshUtil.TriangulateWithHoles(bigPoints, holes, ref extruded, true, true, extrudeAmount);

                Vector3[] all = new Vector3[m.vertexCount * 2 + extruded.vertexCount * 2];
                List<int> alltriangles = new List<int>();
                i = 0;
                //this is the face of the object, one copy is both sides
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                i = 0;
                foreach (int q in m.triangles)
                {
                    alltriangles.Add(q);
                    i++;
                }
                foreach (int q in extruded.triangles)
                {
                    alltriangles.Add(q + m.vertexCount * 2);
                    i++;
                }
                BoundingEdge[] bounds1 = GetBoundingEdges(m.triangles);
                BoundingEdge[] bounds2 = GetBoundingEdges(extruded.triangles);
                // Hole rims also come out of GetBoundingEdges as boundary edges, so their walls
                // are built by the same pairing as the outer rim.
                int[] triangles = triangulateBorder(bounds1, bounds2, m.vertexCount, extruded.vertexCount);
                alltriangles.AddRange(triangles);

                m.vertices = all;
                m.triangles = alltriangles.ToArray();
                m.RecalculateBounds();

                MeshUtil.MakeVerticesUnique(ref m);
                // With DrawPad.texture set, UVs are scaled by its size; with none, MakePlanar
                // falls back to raw x and z.
                MakePlanar(m, DrawPad.texture);
                if (DrawPad.isStaticObject)
                {
                    obj.isStatic = true;
                }
                else
                {
                    obj.isStatic = false;
                }

                if (DrawPad.hasCollider)
                {
                    MeshCollider coll = obj.AddComponent<MeshCollider>();
                    if (DrawPad.isConvex)
                    {
                        coll.convex = true;
                    }

                    if (DrawPad.hasRigid)
                    {
                        Rigidbody rig = obj.AddComponent<Rigidbody>();
                        rig.sleepVelocity = 0.0f;
                        rig.sleepAngularVelocity = 0.0f;
                    }
                }
            }

            return retObject;
        }



       

        /// <summary>
        /// Used by both generators. One layer gives a single child "Layer_0"; several give one
        /// independent child per polygon, "layer_0", "layer_1" and so on, with no hole cutting, so
        /// an inner outline becomes its own solid. With no layers the Parent is returned without
        /// children. UVs here come from GDUVEditor.UnwrapMesh.
        /// </summary>
        private static GameObject BuildObjects(List<List<Vector2>> layers, float extrudeAmount, Rect rec)
        {
            Mesh m = new Mesh();
            List<Vector2> pointsToBeTriangulated = new List<Vector2>();
            ArrayList pointsToBeTriangulatedWithHoles = new ArrayList();
            List<Mesh> toBeUnified = new List<Mesh>();
            List<CombineInstance> combos = new List<CombineInstance>();
            GameObject retObject = new GameObject("Parent");
            // Same single-layer build as in BuildObjectsWithHoles, except for normals and UV
            // unwrapping at the end.
            if (layers.Count == 1)
            {
                pointsToBeTriangulatedWithHoles = new ArrayList(layers[0]);
                GameObject obj = new GameObject("Layer_0", typeof( MeshFilter), typeof( MeshRenderer));
                obj.transform.parent = retObject.transform;
                obj.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                obj.GetComponent<MeshRenderer>().sharedMaterial.color = DrawPad.col;
                if (DrawPad.texture)
                {
                    obj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = DrawPad.texture;
                }
                obj.layer = 8;

                m.name = "Layer_0";
                m.RecalculateNormals();
                obj.GetComponent<MeshFilter>().mesh = m;
                MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref m, false, true);

                Mesh extruded = new Mesh();
                MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref extruded, false, true, extrudeAmount);

                Vector3[] all = new Vector3[m.vertexCount * 2 + extruded.vertexCount *2];
                List<int> alltriangles = new List<int>();
                int i = 0;
                //this is the face of the object, one copy is both sides
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in m.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                foreach (Vector3 v in extruded.vertices)
                {
                    all[i] = v;
                    i++;
                }
                i= 0;
                foreach (int q in m.triangles)
                {
                    alltriangles.Add(q);
                    i++;
                }
                foreach (int q in extruded.triangles)
                {
                    alltriangles.Add(q + m.vertexCount * 2);
                    i++;
                }


                BoundingEdge[] bounds1 = GetBoundingEdges(m.triangles);
                BoundingEdge[] bounds2 = GetBoundingEdges(extruded.triangles);
                int[] triangles = triangulateBorder(bounds1, bounds2, m.vertexCount, extruded.vertexCount);

                alltriangles.AddRange(triangles);

                m.vertices = all;
                m.triangles = alltriangles.ToArray();
                m.RecalculateBounds();

                MeshUtil.MakeVerticesUnique(ref m);
                // Normals are recomputed after MakeVerticesUnique so they match the final vertex
                // set, and unwrapping comes last.
                m.RecalculateNormals();
                GDUVEditor.UnwrapMesh(m);
                

                if (DrawPad.isStaticObject)
                {
                    obj.isStatic = true;
                }
                else
                {
                    obj.isStatic = false;
                }

                if (DrawPad.hasCollider)
                {
                    MeshCollider coll = obj.AddComponent<MeshCollider>();
                    if (DrawPad.isConvex)
                    {
                        coll.convex = true;
                    }

                    if (DrawPad.hasRigid)
                    {
                        Rigidbody rig = obj.AddComponent<Rigidbody>();
                        rig.sleepVelocity = 0.0f;
                        rig.sleepAngularVelocity = 0.0f;
                    }
                }
            }
            else
            {
                int i = 0;
                foreach (System.Collections.Generic.List<Vector2> polygon in layers)
                {
                    // layers[i] is the same list as polygon, since i advances together with the
                    // foreach.
                    pointsToBeTriangulatedWithHoles = new ArrayList(layers[i]);

                    GameObject obj = new GameObject("layer_" + i.ToString(), typeof( MeshFilter), typeof( MeshRenderer));
                    obj.transform.parent = retObject.transform;
                    obj.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                    obj.GetComponent<MeshRenderer>().sharedMaterial.color = DrawPad.col;
                    if (DrawPad.texture)
                    {
                        obj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = DrawPad.texture;
                    }
                    obj.layer = 8;

                    m = new Mesh();
                    m.name = "layer_" + i.ToString();
                    obj.GetComponent<MeshFilter>().mesh = m;
                    MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref m, false, true);
                    m.RecalculateNormals();
                    Mesh extruded = new Mesh();
                    MeshUtil.Triangulate(pointsToBeTriangulatedWithHoles, ref extruded, false, true, extrudeAmount);

                    Vector3[] all = new Vector3[m.vertexCount * 2 + extruded.vertexCount * 2];
                    List<int> alltriangles = new List<int>();
                    // A separate counter k is used because i still holds the layer index needed
                    // for the name and the increment at the end.
                    int k = 0;
                    //this is the face of the object, one copy is both sides
                    foreach (Vector3 v in m.vertices)
                    {
                        all[k] = v;
                        k++;
                    }
                    foreach (Vector3 v in m.vertices)
                    {
                        all[k] = v;
                        k++;
                    }
                    foreach (Vector3 v in extruded.vertices)
                    {
                        all[k] = v;
                        k++;
                    }
                    foreach (Vector3 v in extruded.vertices)
                    {
                        all[k] = v;
                        k++;
                    }
                    k = 0;
                    foreach (int q in m.triangles)
                    {
                        alltriangles.Add(q);
                        k++;
                    }
                    foreach (int q in extruded.triangles)
                    {
                        // Same offset as the single-layer path: twice the front vertex count.
                        alltriangles.Add(q + m.vertexCount * 2);
                        k++;
                    }
                    BoundingEdge[] bounds1 = GetBoundingEdges(m.triangles);
                    BoundingEdge[] bounds2 = GetBoundingEdges(extruded.triangles);
                    int[] triangles = triangulateBorder(bounds1, bounds2, m.vertexCount, extruded.vertexCount);
                    alltriangles.AddRange(triangles);

                    m.vertices = all;
                    m.triangles = alltriangles.ToArray();
                    m.RecalculateBounds();

                    MeshUtil.MakeVerticesUnique(ref m);
                    m.RecalculateNormals();
                    GDUVEditor.UnwrapMesh(m);                  
                    if (DrawPad.isStaticObject)
                    {
                        obj.isStatic = true;
                    }
                    else
                    {
                        obj.isStatic = false;
                    }

                    if (DrawPad.hasCollider)
                    {
                        MeshCollider coll = obj.AddComponent<MeshCollider>();
                        if (DrawPad.isConvex)
                        {
                            coll.convex = true;
                        }

                        if (DrawPad.hasRigid)
                        {
                            Rigidbody rig = obj.AddComponent<Rigidbody>();
                            rig.sleepVelocity = 0.0f;
                            rig.sleepAngularVelocity = 0.0f;
                        }
                    }

                    // Increased only at the end, so each child's object name and mesh name carry
                    // that polygon's position in layers.
                    i++;
                }
            }

            return retObject;
        }

        /// <summary>
        /// Returns the edges met only once by counting each directed edge of every triangle, which
        /// gives the outline of the triangulated face. The result follows the dictionary's
        /// enumeration order, and triangulateBorder pairs two such results by position.
        /// </summary>
        private static BoundingEdge[] GetBoundingEdges(int[] selection)
        {
            List<BoundingEdge> list = new List<BoundingEdge>();
            Dictionary<int, BoundingEdge> edges = new Dictionary<int, BoundingEdge>();
            for (int i = 0; i < selection.Length; i += 3)
            {

                // BoundingEdge.GetHashCode keeps the order of its two points, so (a,b) and (b,a)
                // count apart; a two-sided face gives each inner edge twice in each order.
                int hash = BoundingEdge.GetHashCode(selection[i], selection[i + 1]);
                // A repeated hash raises the count instead of adding a new edge, so the edge is
                // dropped by the filter below.
                if (edges.ContainsKey(hash))
                {
                    edges[hash].count++;
                }
                else
                {
                    edges.Add(hash, new BoundingEdge(selection[i], selection[i + 1]));
                }

                hash = BoundingEdge.GetHashCode(selection[i + 1], selection[i + 2]);
                if (edges.ContainsKey(hash))
                {
                    edges[hash].count++;
                }
                else
                {
                    edges.Add(hash, new BoundingEdge(selection[i + 1], selection[i + 2]));
                }

                hash = BoundingEdge.GetHashCode(selection[i + 2], selection[i]);
                if (edges.ContainsKey(hash))
                {
                    edges[hash].count++;
                }
                else
                {
                    edges.Add(hash, new BoundingEdge(selection[i + 2], selection[i]));
                }
            }

            // Only let non overlapping edges through
            foreach (BoundingEdge edge in edges.Values)
            {
                // Count 1 keeps edges met once in that direction; if (0,1) appears in two
                // triangles it reaches count 2 and is left out, while (1,0) is counted on its own.
                if (edge.count == 1)
                {
                    list.Add(edge);
                }
            }
            return list.ToArray();
        }


        /// <summary>
        /// Builds the side wall as two triangles per edge pair, joining the i-th front edge with
        /// the i-th extruded edge. Front indices move by offset into the second front copy,
        /// extruded ones by 2 * offset + offset2 into the second extruded copy. With offset 4 and
        /// offset2 4, front edge (1,2) and extruded edge (1,2) give triangles (5,6,14) and
        /// (14,13,5).
        /// </summary>
        private static int[] triangulateBorder(BoundingEdge[] list1, BoundingEdge[] list2, int offset, int offset2)
        {
            // The pairing needs exactly one extruded edge for each front edge, so differing counts
            // return null.
            if (list1.Length != list2.Length)
            {
                return null; //the count of bounding edges has to be the same
            }

            List<int> TriangulatedPoints = new List<int>();
            for (int pointIndex = 0; pointIndex < list1.Length; pointIndex++)
            {
                BoundingEdge originalEdge = list1[pointIndex];
                BoundingEdge extrudedEdge = list2[pointIndex];
                TriangulatedPoints.Add(originalEdge.p1 + offset);
                TriangulatedPoints.Add(originalEdge.p2 + offset);
                TriangulatedPoints.Add(extrudedEdge.p2 + offset * 2 + offset2);
                TriangulatedPoints.Add(extrudedEdge.p2 + offset * 2 + offset2);
                TriangulatedPoints.Add(extrudedEdge.p1 + offset * 2 + offset2);
                TriangulatedPoints.Add(originalEdge.p1 + offset);
            }
            return TriangulatedPoints.ToArray();
        }

        /// <summary>
        /// Overload that works from point arrays: for each index i it joins points i and i+1 of the
        /// first set with the same two of the second set, using the same offsets. Only the arrays'
        /// lengths are read, not their values.
        /// </summary>
        private static int[] triangulateBorder(Vector3[] list1, Vector3[] list2, int offset, int offset2 )
        {
            if (list1.Length != list2.Length) return null; //the count of bounding edges has to be the same

            List<int> TriangulatedPoints = new List<int>();
            for (int pointIndex = 0; pointIndex < list1.Length; pointIndex++)
            {
                TriangulatedPoints.Add(pointIndex + offset);
                TriangulatedPoints.Add(pointIndex +1+ offset);
                TriangulatedPoints.Add(pointIndex + offset * 2 + offset2);
                TriangulatedPoints.Add(pointIndex + offset * 2 + offset2);
                TriangulatedPoints.Add(pointIndex+1 + offset * 2 + offset2);
                TriangulatedPoints.Add(pointIndex + offset);
            }
            return TriangulatedPoints.ToArray();

        }

        /// <summary>
        /// Returns the tight box around every pixel with non-zero alpha as Rect(minX, minY, maxX -
        /// minX, maxY - minY). The minimums start at the texture size and the maximums at 0, so a
        /// texture with no such pixel yields Rect(width, height, -width, -height). Painted pixels
        /// only at (3,5) and (10,8) give Rect(3, 5, 7, 3).
        /// </summary>
        public static Rect getBoundries(Texture2D tex , Color background){
            Vector4 xy = new Vector4(tex.width, tex.height, 0f, 0f);
            // GetPixels lists rows bottom to top, each left to right, so pixel (x, y) sits at y *
            // width + x.
            Color[] pix =  tex.GetPixels();
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    // Any alpha above zero counts, however faint.
                    if (pix[(y * tex.width) + x].a != 0f)
                    {
                        if (x < xy.x) xy.x = x;
                        if (y < xy.y) xy.y = y;
                        if (x > xy.z) xy.z = x;
                        if (y > xy.w) xy.w = y;
                        
                    }
                }
            }
            return new Rect( xy.x , xy.y, xy.z - xy.x , xy.w - xy.y );
        }

        /// <summary>
        /// Flattens the traced curves into one point list per Curve array, using the A point of
        /// each curve; every list becomes one layer for BuildObjects. Returns null when curves is
        /// null.
        /// </summary>
        private static List<List<Vector2>> updatePoints(ArrayList curves, Texture2D texture)
        {
            List<List<Vector2>> allpolygons = new List<List<Vector2>>();
            
            if (curves == null) return null;

            int laycount = 1;
            for (int i = 0; i < curves.Count; i++)
            {
                // Each entry of curves must itself be an ArrayList of Curve arrays, or the casts
                // throw InvalidCastException.
                ArrayList segment = (ArrayList)curves[i];//I sugested to update each polygon indipendently

                for (int j = 0; j < segment.Count; j++)
                {
                    Curve[] curve = (Curve[])segment[j];
                    // scale is 1, so points keep the tracer's pixel units.
                    float scale = 1f / 1.0f;
                    List<Vector2> polygon = new List<Vector2>();
                    for (int k = 0; k < curve.Length; k++)
                    {
                        laycount++;
                        // Shifts both axes by 1.5 and flips y against the crop height; A = (10,
                        // 20) in a crop 50 pixels high becomes (8.5, 31.5).
                        Vector2 point = new Vector2((float)curve[k].A.x  * scale - 1.5f, texture.height - ((float)curve[k].A.y  * scale - 1.5f));
                        polygon.Add(point);
                    }
                    allpolygons.Add(polygon);
                }
            }

            return allpolygons;
        }

        /// <summary>
        /// Planar UVs with no texture scaling.
        /// </summary>
        public static void MakePlanar(Mesh mesh)
        {
            MakePlanar(mesh, null);
        }
        /// <summary>
        /// Projects each vertex onto the x-z plane and ignores y. Without a texture the UV is (x,
        /// z); with one it is (1 - x / width, 1 - z / height), so x 32 and z 16 on a 64 by 64
        /// texture give (0.5, 0.75).
        /// </summary>
        public static void MakePlanar(Mesh mesh, Texture2D tex)
        {
            Vector2[] points = new Vector2[mesh.vertices.Length];
            for (int i = 0; i < points.Length; i++)
            {

                if (tex == null)
                {
                    points[i] = new Vector2(mesh.vertices[i].x, mesh.vertices[i].z);
                }
                else
                {
                    points[i] = new Vector2(1.0f - mesh.vertices[i].x / tex.width, 1.0f - mesh.vertices[i].z / tex.height);
                }
            }
            // The array has one entry per vertex, as Unity requires for uv.
            mesh.uv = points;
        }


    }

    
}
