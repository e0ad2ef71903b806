/*
 * Edits and displays a mesh selection in the scene view: it draws selected edges with GL lines,
 * picks the nearest edge of a raycast triangle, selects and highlights whole elements, and applies
 * move, scale and rotate offsets to selected vertices, triangles, edges or elements.
 * DrawTransformGUI turns edited tool fields into positionOffset, scaleOffset or rotationOffset and
 * sets the transformed flag. TransformMesh then snapshots those values into the temp fields,
 * splits the selection into index ranges and runs the matching Update method on each range. Those
 * methods share the static tempVerts, newVerts and visited fields and copy results into newVerts,
 * which TransformMesh writes back to the mesh in one step. Editable vertices are matched to mesh
 * array slots through relatedVertices, keyed by a vertex hashCode, whose first entry serves as the
 * representative mesh index.
 */
using System;
using UnityEditor;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using GameDraw;

namespace GameDrawEditor
{
    public partial class GDEditor
    {
        public static void DrawEdges()
        {
            // The vertex and normal arrays are read once per call and are in the mesh's local
            // space; the GL matrix set below maps them to world space.
            Vector3[] verts = Controller.mesh.vertices;
            Vector3[] normals = Controller.mesh.normals;
            var relatedVertices = Controller.GDMesh.relatedVertices;

            GL.PushMatrix();
            // The edge material is built lazily on the first draw and kept in the static field for
            // later frames.
            if (edgeSelectionMat == null)
            {
                edgeSelectionMat = new Material(Shader.Find("GameDraw/HighlightEdge"));
                edgeSelectionMat.color = Color.red;
                edgeSelectionMat.SetColor("_Color", Color.red);
                edgeSelectionMat.SetColor("_Emission", Color.red);
                edgeSelectionMat.SetColor("_Ambient", Color.red);
            }
            edgeSelectionMat.SetPass(0);

            Matrix4x4 localMatrix = Controller.referencedGO.transform.localToWorldMatrix;
            Transform localTransform = Controller.referencedGO.transform;

            // Multiplying by the local-to-world matrix lets the loop pass local vertex positions
            // straight to GL.
            GL.MultMatrix(localMatrix);
            GL.Begin(GL.LINES);
            foreach (int i in Controller.selection.selectedEdges)
            {
                // An edge index past the edge list means the selection refers to an older build of
                // the mesh, so the selection is cleared and the mesh rebuilt, and the loop stops
                // instead of going on over a selection that was just cleared.
                if (i >= Controller.GDMesh.edges.Count)
                {
                    Controller.built = false;
                    Controller.selection.Clear();
                    Controller.CheckAndBuild(false);
                    break;
                }
                edge = Controller.GDMesh.edges[i];
                // Each endpoint is resolved to its first related mesh index, so its normal and
                // position come from one representative copy of a vertex that may appear several
                // times in the mesh arrays.
                int index0 = relatedVertices[edge.Vertex0.Traits.hashCode][0];
                int index1 = relatedVertices[edge.Vertex1.Traits.hashCode][0];
                // A world-space normal whose dot product with the camera's forward is zero or
                // negative faces toward or across the view; a normal pointing straight at the
                // camera gives -1.
                float dot0 = Vector3.Dot(localTransform.TransformDirection(normals[index0]), Camera.current.transform.forward);
                float dot1 = Vector3.Dot(localTransform.TransformDirection(normals[index1]), Camera.current.transform.forward);

                // The edge is drawn when at least one endpoint faces the camera, so silhouette
                // edges still show while edges wholly on the far side are skipped.
                if (dot0 <= 0 || dot1 <= 0)
                {
                    GL.Vertex(verts[index0]);
                    GL.Vertex(verts[index1]);
                }
            }
            GL.End();

            GL.PopMatrix();

            GL.InvalidateState();
            Manager.drawTriangles = false;
            Manager.drawElements = false;
        }

        /// <summary>
        /// Returns the index of the edge of the hit face whose midpoint is closest to the hit
        /// point, or -1 when the face is missing, has no edge list, or the smallest distances tie.
        /// </summary>
        public static int getNearestEdge(RaycastHit hit)
        {
            // The three midpoints default to the origin, so on a face with fewer than three edges
            // the missing ones are measured against the origin.
            vec3 = vec2 = vec1 = Vector3.zero;

            i = 0;
            nearest = -1;
            if (Controller.GDMesh.Faces != null && Controller.GDMesh.Faces.Count > hit.triangleIndex)
            {
                if (Controller.GDMesh.Faces[hit.triangleIndex].Edges != null)
                {
                    foreach (GDMesh.Edge faceEdge in Controller.GDMesh.Faces[hit.triangleIndex].Edges)
                    {
                        // Only the first three edges are measured; any further edge raises the
                        // counter but stores no midpoint.
                        if (i == 0)
                        {
                            vec1 = (faceEdge.Vertex0.Traits.position + faceEdge.Vertex1.Traits.position) / 2;
                        }
                        else if (i == 1)
                        {
                            vec2 = (faceEdge.Vertex0.Traits.position + faceEdge.Vertex1.Traits.position) / 2;
                        }
                        else if (i == 2)
                        {
                            vec3 = (faceEdge.Vertex0.Traits.position + faceEdge.Vertex1.Traits.position) / 2;
                        }
                        i++;
                    }

                    // The hit point arrives in world space and is moved into local space to match
                    // the midpoints; for a hit at local (0,0,0) with edge midpoints (1,0,0),
                    // (0,2,0) and (0,0,3), distance1 is 1 and edge 0 wins.
                    distance1 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec1);
                    distance2 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec2);
                    distance3 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec3);
                    // The comparisons are strict, so when two distances share the smallest value
                    // no branch matches and nearest stays -1.
                    if (distance1 < distance2 && distance1 < distance3)
                    {
                        // The winning edge is fetched by position through GetEdge rather than from
                        // the enumerated list, and a null result leaves nearest at -1.
                        e = Controller.GDMesh.Faces[hit.triangleIndex].GetEdge(0);
                        if (e != null)
                        {
                            nearest = e.Index;
                        }
                    }
                    else if (distance2 < distance1 && distance2 < distance3)
                    {
                        e = Controller.GDMesh.Faces[hit.triangleIndex].GetEdge(1);
                        if (e != null)
                        {
                            nearest = e.Index;
                        }
                    }
                    else if (distance3 < distance1 && distance3 < distance2)
                    {
                        e = Controller.GDMesh.Faces[hit.triangleIndex].GetEdge(2);
                        if (e != null)
                        {
                            nearest = e.Index;
                        }
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Handles a click in element mode: the passive default control lets this tool receive the
        /// click instead of the scene view's object picking, and on mouse down a collider raycast
        /// finds the triangle under the cursor and selects its whole element.
        /// </summary>
        public static void SelectElement()
        {
            currentControl = GUIUtility.GetControlID(FocusType.Passive);
            HandleUtility.AddDefaultControl(currentControl);

            if (Event.current.type == EventType.MouseDown)
            {
                if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, Mathf.Infinity))
                {
                    OverMesh = true;
                    // The undo snapshot and buffer update are taken before the selection changes,
                    // so undo returns to the earlier selection.
                    Undo.RegisterSceneUndo("Element Selection Changed");
                    Controller.UpdateBuffer();
                    // A triangle index past the face list means the editable mesh is out of date
                    // with the collider, so it is rebuilt before being indexed.
                    if (Controller.GDMesh.faces.Count <= hit.triangleIndex)
                    {
                        Controller._gdmesh = Controller.Build(Controller.isSkinned, Controller.mesh, null);
                    }
                    face = Controller.GDMesh.Faces[hit.triangleIndex];
                    GDEditor.SelectElement(face.Element.Index);
                    UpdateCenter();
                }
            }
        }

        /// <summary>
        /// Applies the modifier keys to one element index: Shift with Control only adds, Shift
        /// alone toggles, Control alone only removes, and no modifier replaces the selection. Every
        /// write to selectedElements is made under elementLocker, while membership checks are made
        /// outside it.
        /// </summary>
        public static void SelectElement(int index)
        {
            bool contains;
            if (isShift && isControl)
            {
                if (!Controller.selection.selectedElements.Contains(index))
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Add(index);
                    }
                }
            }
            else if (isShift)
            {
                if (!Controller.selection.selectedElements.Contains(index))
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Add(index);
                    }
                }
                else
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Remove(index);
                    }
                }
            }
            else if (isControl)
            {
                if (Controller.selection.selectedElements.Contains(index))
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Remove(index);
                    }
                }
            }
            else
            {
                // Membership is read after the clear, so a plain click selects the element alone
                // and a drag adds each element it sweeps over once.
                if (!isDragSelection)
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Clear();
                    }
                }
                contains = Controller.selection.selectedElements.Contains(index);
                if (!contains)
                {
                    lock (elementLocker)
                    {
                        Controller.selection.selectedElements.Add(index);
                    }
                }
            }
        }

        /// <summary>
        /// Hover version: raycasts the current mouse position on every call and, on a hit, draws
        /// the element of the triangle under the cursor.
        /// </summary>
        public static void HighlightElement()
        {
            currentControl = GUIUtility.GetControlID(FocusType.Passive);
            HandleUtility.AddDefaultControl(currentControl);

            if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, Mathf.Infinity))
            {
                HighlightElement(hit.triangleIndex);
            }
        }

        /// <summary>
        /// The argument is a triangle index; it is mapped through faces to its element, and that
        /// element index is passed to DrawMeshNow as the submesh to draw.
        /// </summary>
        public static void HighlightElement(int index)
        {
            if (elementHighlightMat == null)
            {
                Color c = new Color(0, 1, 0, 0.6f);
                elementHighlightMat = new Material(Shader.Find("GameDraw/Highlight"));
                elementHighlightMat.color = c;
                elementHighlightMat.SetColor("_Color", c);
                elementHighlightMat.SetColor("_Emission", c);
                elementHighlightMat.SetColor("_Ambient", c);
            }
            // SetPass comes before DrawMeshNow, which draws with whatever pass is currently set.
            elementHighlightMat.SetPass(0);

            // The rebuild check uses the triangle index of the last raycast stored in the shared
            // hit field.
            if (Controller.GDMesh.faces.Count <= hit.triangleIndex)
            {
                Controller._gdmesh = Controller.Build(Controller.isSkinned, Controller.mesh, null);
            }

            Graphics.DrawMeshNow(Controller.mesh, Controller.transform.localToWorldMatrix, Controller.GDMesh.faces[index].Element.Index);
        }

        /// <summary>
        /// Switches the Manager to element drawing with a translucent red material; this only sets
        /// flags and the material, and the Manager does the drawing.
        /// </summary>
        public static void DrawElements()
        {
            Manager.drawTriangles = false;
            Manager.drawElements = true;
            // Alpha 0.6 makes the highlight translucent; the color reaches the material only when
            // the material is first created.
            c = new Color(1f, 0f, 0f, 0.6f);
            if (TriHighlight == null)
            {
                TriHighlight = new Material(Shader.Find("GameDraw/Highlight"));
                TriHighlight.color = c;
                TriHighlight.SetColor("_Color", c);
                TriHighlight.SetColor("_Emission", c);
                TriHighlight.SetColor("_Ambient", c);
            }
            Manager.mat = TriHighlight;
        }

        /// <summary>
        /// Writes a new position into one vertex's traits for the current tool. Move adds the
        /// offset delta to the vertex's position as it stood when TransformMesh began (tempVerts),
        /// weighted by selectionWeight under soft selection. Scale and Rotate work from
        /// verticesUntransformed, the snapshot taken before the drag, about tempCenter; pointer is
        /// the vertex's representative mesh index into that snapshot.
        /// </summary>
        public static void TransformVertex(ref GDMesh.Vertex vert, int pointer)
        {
            if (vert != null)
            {
                if (tool == Tool.Move)
                {
                    if (gui.useSoftSelection)
                    {
                        // With tempCenter (0,0,0), tempOffset (1,0,0) and selectionWeight 0.5, a
                        // vertex at (2,0,0) moves to (2.5,0,0); a weight of 1 gives the full move
                        // and 0 leaves it in place.
                        vert.Traits.pos = tempVerts[Controller.GDMesh.relatedVertices[vert.Traits.hashCode][0]] + ((tempOffset - tempCenter) * vert.Traits.selectionWeight);
                    }
                    else
                    {
                        vert.Traits.pos = tempVerts[Controller.GDMesh.relatedVertices[vert.Traits.hashCode][0]] + (tempOffset - tempCenter);
                    }
                }
                else if (tool == Tool.Scale)
                {
                    // Scaling is per axis about the center: with tempScaleOffset (2,1,1) and
                    // center (1,0,0), the snapshot point (3,5,0) gives (2,5,0) relative to the
                    // center, then (4,5,0), and ends at (5,5,0).
                    point = verticesUntransformed[pointer];
                    vert.Traits.pos = (new Vector3(tempScaleOffset.x * (point - tempCenter).x, tempScaleOffset.y * (point - tempCenter).y, tempScaleOffset.z * (point - tempCenter).z)) + tempCenter;
                }
                else if (tool == Tool.Rotate)
                {
                    point = verticesUntransformed[pointer];
                    // The point is rotated about tempCenter by moving the center to the origin,
                    // rotating, and moving back.
                    vert.Traits.pos = (tempRotationOffset * (point - tempCenter)) + tempCenter;
                }
            }
        }

        /// <summary>
        /// Copies the vertex's current position into slot p of the output array; a null vertex or
        /// an out-of-range slot is skipped without error.
        /// </summary>
        public static void TransformVertexReferences(GDMesh.Vertex vx, int p, ref Vector3[] vxs)
        {
            if (vx != null && p < vxs.Length)
            {
                vxs[p] = vx.Traits.position;
            }
        }

        /// <summary>
        /// Applies pending tool offsets to the selection once per change. It acts only when
        /// DrawTransformGUI has set transformed, Controller.locked is clear and a selection exists,
        /// and it leaves transformed and locked cleared.
        /// </summary>
        public static void TransformMesh()
        {
            // tempVerts is refreshed on every call, even when nothing is applied, so Move always
            // offsets from the mesh as it stands now.
            tempVerts = Controller.mesh.vertices;
            if (transformed && !Controller.locked && Controller.selection != null)
            {
                // newVerts starts as a full copy of the vertices, so vertices outside the
                // selection keep their positions when the array is written back.
                newVerts = Controller.mesh.vertices;

                // locked stays raised until the new vertices are assigned, so a call made while it
                // is set returns without touching the mesh.
                Controller.locked = true;

                if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
                {
                    if (Controller.selection.selectedVertices.Count > 0)
                    {
                        int processes = Mathf.Min(SystemInfo.processorCount * 10, Controller.selection.selectedVertices.Count);
                        processes = 1;
                        int increment = Controller.selection.selectedVertices.Count / processes;
                        // The offsets are copied into temp fields so every range in this pass uses
                        // the same values even if the GUI fields change in the meantime.
                        tempCenter = center;
                        tempOffset = positionOffset;
                        tempScaleOffset = scaleOffset;
                        tempRotationOffset = rotationOffset;
                        if (mutex == null)
                        {
                            mutex = new Mutex();
                        }

                        // visited is recreated for each pass, so vertices handled by an earlier
                        // transform are not skipped now.
                        visited = new List<int>(Controller.selection.selectedEdges.Count * 2);
                        threads = new List<Thread>();
                        if (processes >= 1)
                        {
                            int i = 0;
                            for (; i < processes - 1; i++)
                            {
                                ThreadData data = new ThreadData(increment * (i + 0), increment * (i + 1));
                                UpdateVertices(data);
                            }
                            ThreadData lastData = new ThreadData(increment * i, Controller.selection.selectedVertices.Count);
                            UpdateVertices(lastData);
                        }
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    if (Controller.selection.selectedTriangles.Count > 0)
                    {
                        int processes = Mathf.Min(SystemInfo.processorCount * 10, Controller.selection.selectedTriangles.Count);
                        // The guard keeps the division below from dividing by zero.
                        if (processes <= 0) processes = 1;
                        // The selection is cut into processes ranges of increment items, and the
                        // last range runs to the end to take the remainder: 25 triangles on 2
                        // processors gives processes min(20,25) = 20, increment 1, nineteen
                        // one-item ranges and a last range [19,25).
                        int increment = Controller.selection.selectedTriangles.Count / processes;
                        tempCenter = center;
                        tempOffset = positionOffset;
                        tempScaleOffset = scaleOffset;
                        tempRotationOffset = rotationOffset;
                        if (mutex == null)
                        {
                            mutex = new Mutex();
                        }

                        visited = new List<int>();
                        threads = new List<Thread>();
                        if (processes >= 1)
                        {
                            int i = 0;
                            for (; i < processes - 1; i++)
                            {
                                // Each range is handled by a direct call on the current thread,
                                // one range after another.
                                ThreadData data = new ThreadData(increment * (i + 0), increment * (i + 1));
                                UpdateTriangles(data);
                            }
                            ThreadData lastData = new ThreadData(increment * i, Controller.selection.selectedTriangles.Count);
                            UpdateTriangles(lastData);
                        }
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
                {
                    if (Controller.selection.selectedEdges.Count > 0)
                    {
                        int processes = Mathf.Min(SystemInfo.processorCount * 10, Controller.selection.selectedEdges.Count);
                        if (processes <= 0) processes = 1;
                        int increment = Controller.selection.selectedEdges.Count / processes;
                        tempCenter = center;
                        tempOffset = positionOffset;
                        tempScaleOffset = scaleOffset;
                        tempRotationOffset = rotationOffset;
                        if (mutex == null)
                        {
                            mutex = new Mutex();
                        }

                        // A fresh visited list for this pass lets each vertex shared by several
                        // selected edges be transformed once.
                        visited = new List<int>();
                        threads = new List<Thread>();
                        if (processes >= 1)
                        {
                            int i = 0;
                            for (; i < processes - 1; i++)
                            {
                                ThreadData data = new ThreadData(increment * (i + 0), increment * (i + 1));
                                UpdateEdges(data);
                            }
                            ThreadData lastData = new ThreadData(increment * i, Controller.selection.selectedEdges.Count);
                            UpdateEdges(lastData);
                        }
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
                {
                    if (Controller.selection.selectedElements.Count > 0)
                    {
                        int processes = Mathf.Min(SystemInfo.processorCount * 10, Controller.selection.selectedElements.Count);
                        if (processes <= 0) processes = 1;
                        int increment = Controller.selection.selectedElements.Count / processes;
                        tempCenter = center;
                        tempOffset = positionOffset;
                        tempScaleOffset = scaleOffset;
                        tempRotationOffset = rotationOffset;
                        if (mutex == null)
                        {
                            mutex = new Mutex();
                        }

                        visited = new List<int>();
                        threads = new List<Thread>();
                        if (processes >= 1)
                        {
                            int i = 0;
                            for (; i < processes - 1; i++)
                            {
                                ThreadData data = new ThreadData(increment * (i + 0), increment * (i + 1));
                                UpdateElements(data);
                            }
                            ThreadData lastData = new ThreadData(increment * i, Controller.selection.selectedElements.Count);
                            UpdateElements(lastData);
                        }
                    }
                }
                // Assigning the array writes every changed position to the mesh at once, and the
                // bounds are recalculated so they enclose the moved vertices.
                Controller.mesh.vertices = newVerts;
                Controller.mesh.RecalculateBounds();
                // Moving center to positionOffset makes the next Move delta (tempOffset -
                // tempCenter) zero until the field changes again, so each change is applied once.
                center = positionOffset;
                transformed = false;
                Controller.locked = false;

                if (Controller.useQuads && Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    MeshBuildUtil.Quadrangulate(Controller.GDMesh, 90, 10, 10, true, false);
                }
            }
        }
        /// <summary>
        /// Transforms the selected vertices in the range [start, end); each selected index is a
        /// relatedVertices key, and indexes missing from that map are skipped. The representative
        /// vertex is transformed once, and its position is then copied to every mesh slot that
        /// shares it.
        /// </summary>
        public static void UpdateVertices(object d)
        {
            ThreadData data = (ThreadData)d;
            for (int i = data.start; i < data.end; i++)
            {
                index = Controller.selection.selectedVertices[i];
                if (Controller.GDMesh.relatedVertices.ContainsKey(index))
                {
                    TransformVertex(ref Controller.GDMesh.relatedVertices[index].vert, Controller.GDMesh.relatedVertices[index][0]);
                    foreach (int j in Controller.GDMesh.relatedVertices[index])
                    {
                        TransformVertexReferences(Controller.GDMesh.relatedVertices[index].vert, j, ref newVerts);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the other update methods, this writes the new position straight into
        /// Traits.position, copies it into newVerts itself and counts its completion in finishCount
        /// under the mutex.
        /// </summary>
        public static void UpdateTriangles(object d)
        {
            ThreadData data = (ThreadData)d;
            int triLen = Controller.GDMesh.faces.Count;
            for (int j = data.start; j < data.end; j++)
            {
                index = Controller.selection.selectedTriangles[j];
                // Selected triangle indexes at or past the face count are skipped.
                if (index < triLen)
                {
                    f = Controller.GDMesh.faces[index];
                    for (int k = 0; k < f.vertices.Count; k++)
                    {
                        GDMesh.Vertex vert = f.vertices[k];
                        // pointer is the first mesh index related to this vertex; it indexes both
                        // tempVerts and the scale and rotate snapshot.
                        int pointer = Controller.GDMesh.relatedVertices[vert.Traits.hashCode][0];
                        if (tool == Tool.Move)
                        {
                            if (gui.useSoftSelection)
                            {
                                vert.Traits.position = tempVerts[pointer] + (tempOffset - tempCenter) * vert.Traits.selectionWeight;
                            }
                            else
                            {
                                vert.Traits.position = tempVerts[pointer] + (tempOffset - tempCenter);
                            }
                        }
                        else if (tool == Tool.Scale)
                        {
                            point = verticesUntransformed[pointer];
                            vert.Traits.position = (new Vector3(tempScaleOffset.x * (point - tempCenter).x, tempScaleOffset.y * (point - tempCenter).y, tempScaleOffset.z * (point - tempCenter).z)) + tempCenter;
                        }
                        else if (tool == Tool.Rotate)
                        {
                            point = verticesUntransformed[pointer];
                            vert.Traits.position = (tempRotationOffset * (point - tempCenter)) + tempCenter;
                        }
                        // Every mesh index related to the vertex receives the same position, so
                        // all copies of the vertex in the mesh arrays move together.
                        foreach (int jj in Controller.GDMesh.relatedVertices[vert.Traits.hashCode])
                        {
                            newVerts[jj] = vert.Traits.position;
                        }
                    }
                }
            }
            mutex.WaitOne();
            finishCount++;
            mutex.ReleaseMutex();
        }
        /// <summary>
        /// Moves both endpoints of each selected edge in the range; visited holds the hashCodes
        /// already handled, so an endpoint shared by several selected edges is transformed and
        /// copied once.
        /// </summary>
        public static void UpdateEdges(object d)
        {
            ThreadData data = (ThreadData)d;

            int j = 0;
            for (int k = data.start; k < data.end; k++)
            {
                j = Controller.selection.selectedEdges[k];
                if (!visited.Contains(Controller.GDMesh.edges[j].Vertex0.Traits.hashCode))
                {
                    lock (visitedLocker)
                    {
                        visited.Add(Controller.GDMesh.edges[j].Vertex0.Traits.hashCode);
                    }
                    // The endpoint is recorded in visited before it is transformed.
                    TransformVertex(ref Controller.GDMesh.edges[j].Vertex0, Controller.GDMesh.relatedVertices[Controller.GDMesh.edges[j].Vertex0.Traits.hashCode][0]);
                    foreach (int h in Controller.GDMesh.relatedVertices[Controller.GDMesh.edges[j].Vertex0.Traits.hashCode])
                    {
                        TransformVertexReferences(Controller.GDMesh.edges[j].Vertex0, h, ref newVerts);
                    }

                }
                if (!visited.Contains(Controller.GDMesh.edges[j].Vertex1.Traits.hashCode))
                {
                    lock (visitedLocker)
                    {
                        visited.Add(Controller.GDMesh.edges[j].Vertex1.Traits.hashCode);
                    }
                    TransformVertex(ref Controller.GDMesh.edges[j].Vertex1, Controller.GDMesh.relatedVertices[Controller.GDMesh.edges[j].Vertex1.Traits.hashCode][0]);
                    foreach (int h in Controller.GDMesh.relatedVertices[Controller.GDMesh.edges[j].Vertex1.Traits.hashCode])
                    {
                        TransformVertexReferences(Controller.GDMesh.edges[j].Vertex1, h, ref newVerts);
                    }
                }
            }
        }
        /// <summary>
        /// Transforms every vertex of every face of each selected element in the range, walking
        /// each face's vertex list backward; visited keeps a vertex shared by several faces or
        /// elements from being transformed twice.
        /// </summary>
        public static void UpdateElements(object d)
        {
            ThreadData data = (ThreadData)d;


            int j = 0;
            GDMesh.Vertex vert;
            for (int k = data.start; k < data.end; k++)
            {
                j = Controller.selection.selectedElements[k];
                el = Controller.GDMesh.elements[j];
                foreach (var f in el.faces)
                {
                    for (int i = f.vertices.Count - 1; i >= 0; i--)
                    {
                        vert = f.vertices[i];
                        if (!visited.Contains(vert.Traits.hashCode))
                        {
                            // TransformVertex receives the local variable by ref, so the trait
                            // changes land on the vertex object that the face list refers to.
                            TransformVertex(ref vert, Controller.GDMesh.relatedVertices[vert.Traits.hashCode][0]);
                            foreach (int h in Controller.GDMesh.relatedVertices[vert.Traits.hashCode])
                            {
                                TransformVertexReferences(vert, h, ref newVerts);
                            }
                            // Here the hashCode is recorded after the vertex has been moved.
                            lock (visitedLocker)
                            {
                                visited.Add(vert.Traits.hashCode);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws the Translate, Scale or Rotate field for the current tool and turns an edited
        /// value into a pending offset with transformed set, for TransformMesh to apply.
        /// lastHandleID remembers the hot control of the drag in progress, so the undo snapshot and
        /// buffer update happen once when a drag begins rather than on every change.
        /// </summary>
        public static void DrawTransformGUI()
        {
            if (tool == Tool.Move)
            {
                // A hotControl of zero means nothing is being dragged, so the next drag is treated
                // as a new one.
                if (GUIUtility.hotControl == 0)
                {
                    lastHandleID = 0;
                }
                // The field shows the center in world space and its result is converted back to
                // local space, so positionOffset is a local-space target for the center.
                positionOffsetTEMP = Controller.transform.InverseTransformPoint(EditorGUILayout.Vector3Field("Translate", Controller.transform.TransformPoint(center)));
                if (positionOffset != positionOffsetTEMP)
                {
                    // Changes made with no hot control, such as typed values, set the offset but
                    // record no undo step here.
                    if (GUIUtility.hotControl != 0)
                    {
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            Undo.RegisterSceneUndo("Selection Moved");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;
                        EditorUtility.SetDirty(Manager);
                    }
                    positionOffset = positionOffsetTEMP;
                    transformed = true;
                }
            }
            else if (tool == Tool.Scale)
            {
                // While idle, the vertices are snapshotted and the scale reset to one, so a drag
                // scales from the positions at drag start instead of compounding each frame:
                // entering 2 doubles the snapshot distances from the center once.
                if (GUIUtility.hotControl == 0)
                {
                    verticesUntransformed = Controller.mesh.vertices;
                    scaleOffset = Vector3.one;
                    lastHandleID = 0;
                }
                scaleOffsetTEMP = EditorGUILayout.Vector3Field("Scale", scaleOffset);
                // The components are compared one at a time, and any difference marks the mesh for
                // transforming.
                if (scaleOffset.x != scaleOffsetTEMP.x || scaleOffset.y != scaleOffsetTEMP.y || scaleOffset.z != scaleOffsetTEMP.z)
                {
                    if (GUIUtility.hotControl != 0)
                    {
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            Undo.RegisterSceneUndo("Selection Scaled");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;
                        EditorUtility.SetDirty(Manager);
                    }
                    scaleOffset = scaleOffsetTEMP;
                    transformed = true;
                }
            }
            else if (tool == Tool.Rotate)
            {
                // Same idle reset as for scale, with identity as the starting rotation.
                if (GUIUtility.hotControl == 0)
                {
                    verticesUntransformed = Controller.mesh.vertices;
                    rotationOffset = Quaternion.identity;
                    lastHandleID = 0;
                }
                Handles.matrix = Controller.transform.localToWorldMatrix;
                // The rotation is edited as Euler angles in degrees and converted back to a
                // quaternion for comparison and use.
                rotationOffsetTEMP = Quaternion.Euler(EditorGUILayout.Vector3Field("Rotation", rotationOffset.eulerAngles));
                if (rotationOffset != rotationOffsetTEMP)
                {
                    if (GUIUtility.hotControl != 0)
                    {
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            Undo.RegisterSceneUndo("Selection Rotated");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;
                        EditorUtility.SetDirty(Manager);
                    }
                    rotationOffset = rotationOffsetTEMP;
                    transformed = true;
                }
            }

        }
    }
}
