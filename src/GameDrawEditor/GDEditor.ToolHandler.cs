/*
 * Runs the Scene-view tools for the mesh being edited, keeping the active controller, manager,
 * mesh filter and many scratch values in static fields shared by the whole partial class.
 * SetActiveObject has to run first, because nearly every other method dereferences Controller
 * without checking it. Mouse events drive the tools: DragSelection turns a left-button drag into a
 * frustum and rays, and CheckDragSelection adds the vertices, triangles, edges or elements inside
 * it to Controller.selection. The highlighted triangles are then pushed into previewMesh. Other
 * methods trace a cut line across faces, place and test a slicing plane, and move the object's
 * pivot through a handle.
 */
using GameDraw;
using UnityEditor;
using UnityEngine;
using System.Threading;
using System.Collections.Generic;

using System;

using System.Linq;

namespace GameDrawEditor
{
    public partial class GDEditor
    {

        /// <summary>
        /// Controller, Manager and Filter are set together by SetActiveObject. Only
        /// HandleSelection, HighlightSelection, DrawSelection and SetCachedObjects check Controller
        /// for null first.
        /// </summary>
        public static GameDraw.GDController Controller;
        public static GameDraw.GDManager Manager;
        public static MeshFilter Filter;
        /// <summary>
        /// Chooses which handle DrawSliceHandle and DrawPivotHandles draw. DrawPivotHandles does
        /// nothing unless this is Move.
        /// </summary>
        public static Tool tool = Tool.Move;
        public static Vector3 center;
        /// <summary>
        /// Set to true when a click in SelectVertices hits the collider, so ValidateClearSelection
        /// keeps the current selection for the drag that follows. It is reset to false after a
        /// normal mouse-up drag.
        /// </summary>
        public static bool OverMesh;
        /// <summary>
        /// Holds the hot control of the current drag, so DrawPivotHandles can register undo only on
        /// the first frame of a new drag rather than on every frame.
        /// </summary>
        public static int lastHandleID;
        /// <summary>
        /// HandleDragCut declares a local list with this name, so its face walk never reads or
        /// writes this field.
        /// </summary>
        static List<int> visited = new List<int>();
        static Vector3[] verticesUntransformed;
        /// <summary>
        /// End point used to close a drag selection when the mouse leaves the Scene view, clamped
        /// just inside the view's edges.
        /// </summary>
        static Vector3 selectionPos;

        private static DateTime now;
        /// <summary>
        /// Bottom and right edges of the last active Scene view, computed as position plus size
        /// when the mouse leaves the window.
        /// </summary>
        static float BiggestY, BiggestX;

        static int currentControl;
        static RaycastHit hit;

        static GameDraw.GDMesh.Vertex v;
        static GameDraw.GDMesh.Vertex v1;

        static int nearest, vertex, index;

        static Vector3 pos;
        static GameDraw.GDMesh.Face f, face;

        static Vector3 vec1, vec2, vec3;
        static float distance1, distance2, distance3;

        private static List<Vector3> vertices;
        static List<Vector3> points;
        static List<Vector3> verts;
        static Vector3[] newVerts;
        static Color c;

        static GameDraw.GDMesh.Edge edge;
        static GameDraw.GDMesh.Edge e;

        static GameDraw.GDMesh.Element element;
        static Vector3 point;
        static GameDraw.GDMesh.Element el;

        static List<UnityEngine.Material> mats;
        static List<int> newSelection;
        static GameDraw.GDMesh.Vertex vert;
        static List<int> tobeRemoved;

        static string btnText = "Symetrize";

        static Mesh temp;
        static MeshFilter filter;
        static Material[] matsArr;

        static string path;
        static Vector3 tempAngles;
        static Vector2 tempPosition, tempScale;
        static Bounds bounds;
        static float max;
        static Vector3[] tempVerts;
        static int[] tempTris;
        /// <summary>
        /// Reset at the start of each CheckDragSelection branch, but the checkers are called
        /// directly on the calling thread, so nothing is ever added to it here.
        /// </summary>
        static List<Thread> threads;
        static Vector3 tempCenter, tempOffset, tempScaleOffset;
        static Quaternion tempRotationOffset;

        /// <summary>
        /// Copied from the object's localToWorldMatrix inside CheckDragSelection and passed on to
        /// FrustumUtil.
        /// </summary>
        static Matrix4x4 localMatrix;
        static Sculpt sculpter;

        #region execution

        /// <summary>
        /// When either modifier is true, ValidateClearSelection keeps the existing selection, so a
        /// new click or drag adds to it instead of replacing it.
        /// </summary>
        public static bool isShift = false;
        public static bool isControl = false;

        // Left null: the Create tab's Utilities page loads the list on first draw.
        public static List<GameDrawUtility> utils;

        static Texture2D tempCapColor = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        static GUIStyle capStyle;

        /// <summary>
        /// Time of the last forced collection. forceGCPended compares against it to run at most
        /// once every ten seconds.
        /// </summary>
        static DateTime lastCollection = DateTime.Now;
        #endregion

        #region misc
        /// <summary>
        /// Mesh triangle indices that the preview mesh draws as highlighted. After a drag they are
        /// assigned to previewMesh.triangles, and they are cleared together with the triangle
        /// selection.
        /// </summary>
        static List<int> highlightTris = new List<int>();
        #endregion

        #region rendering

        static Material TriHighlight;
        #endregion

        #region uvs

        static int finishCount; static System.Threading.Mutex mutex = new System.Threading.Mutex(false);

        #endregion

        public static Material assignedMaterial;

        /// <summary>
        /// Public offsets; rotationOffset starts at identity so that applying it before any change
        /// leaves a rotation unchanged.
        /// </summary>
        public static Vector3 positionOffset;
        public static Quaternion rotationOffset = Quaternion.identity;

        static Vector3 positionOffsetTEMP;
        static Vector3 scaleOffsetTEMP;
        static Quaternion rotationOffsetTEMP;

        static List<int> selectedEdges, selectedVertices, selectedTriangles, selectedElements;
        /// <summary>
        /// The slicer's position is kept in the object's local space; DrawSliceHandle converts it
        /// to world space for the handle and back again. pivotPosition is where the pivot handle is
        /// drawn, and movePivotOffset is the last local position the handle returned.
        /// </summary>
        public static PointIn3D slicer; static Vector3 movePivotOffset, pivotPosition;

        /// <summary>
        /// These materials are built from GPools.Shaders when the class is first initialized, so
        /// the shader entries must already be available at that point.
        /// </summary>
        static Material edgeHighlightMat = new Material(GPools.Shaders["Plugins/MeshSculptor/GLSL/SelectionEdges"]);
        static Material edgeSelectionMat = new Material(GPools.Shaders["Plugins/MeshSculptor/GLSL/SelectionElement"]);
        static Vector3 edgeEnd;

        static Material quadMat = new Material(GPools.Shaders["Plugins/MeshSculptor/GLSL/SelectionQuad"]);
        static Material elementHighlightMat = new Material(GPools.Shaders["Plugins/MeshSculptor/GLSL/SelectionElement"]);

        static Vector3 mirrorOffset;

        static GUIStyle selectedBG;

        static UnwrapParam LMparam;

        /// <summary>
        /// GetTotalMemory(true) forces a full collection before it measures, so the logged byte
        /// count reflects memory that is still reachable.
        /// </summary>
        public static void forceGC()
        {
            Debug.Log(System.GC.GetTotalMemory(true));
        }

        /// <summary>
        /// Throttled collection. A call at 0 s collects, a call at 5 s is skipped, and a call at 11
        /// s collects again. The second Collect reclaims objects released by the finalizers that
        /// the first WaitForPendingFinalizers let run.
        /// </summary>
        public static void forceGCPended()
        {
            if ((System.DateTime.Now - lastCollection).TotalSeconds > 10)
            {
                lastCollection = System.DateTime.Now;
                System.GC.Collect(System.GC.MaxGeneration);
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect(System.GC.MaxGeneration);
                System.GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Passes straight through to the active controller's buffer, so it throws if no controller
        /// has been set.
        /// </summary>
        public static GameDraw.GUIBuffer gui
        {
            get { return Controller.gui; }
        }

        /// <summary>
        /// Binds the editor to one object. The preview mesh is a clone whose triangles are cleared,
        /// so it draws nothing until a selection fills them.
        /// </summary>
        public static void SetActiveObject(GameDraw.GDController controller, GameDraw.GDManager manager, MeshFilter filter)
        {
            Controller = controller;
            GameDraw.GDManager.activeController = controller;
            Manager = manager;
            Filter = filter;
            previewMesh = MeshUtil.CloneMesh(filter.sharedMesh);
            previewMesh.triangles = null;
            manager.aMesh = previewMesh;
            manager.drawTriangles = false;
            manager.drawElements = false;
            // Capacity is the mesh's index count (for example 300 for 100 triangles), so
            // highlightTris can hold every triangle without growing.
            highlightTris = new List<int>(filter.sharedMesh.triangles.Length);
        }

        /// <summary>
        /// Order matters: the center and highlight are refreshed from the current selection before
        /// its lists are cached.
        /// </summary>
        public static void validateData()
        {
            UpdateCenter();
            UpdateHighlight();
            SetCachedObjects();
        }

        /// <summary>
        /// Caches references to the selection's own lists, not copies, so later changes made
        /// through Controller.selection show up here until the selection object itself is replaced.
        /// </summary>
        private static void SetCachedObjects()
        {
            if (Controller != null && Controller.selection != null)
            {
                selectedEdges = Controller.selection.selectedEdges;
                selectedVertices = Controller.selection.selectedVertices;
                selectedTriangles = Controller.selection.selectedTriangles;
                selectedElements = Controller.selection.selectedElements;
            }
        }

        /// <summary>
        /// Click-to-click cut tracing, active only while isCut is set. Each left click that hits
        /// the collider, with no handle hot, adds points that follow mesh faces from the previous
        /// click to the new one. A double click ends the cut and clears every list.
        /// </summary>
        public static void HandleDragCut()
        {
            if (isCut)
            {
                if (GUIUtility.hotControl == 0 && Event.current.button == 0 && Event.current.isMouse && Event.current.type == EventType.mouseDown
                && Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, Mathf.Infinity))
                {
                    if (Event.current.clickCount == 2)
                    {
                        isDragCut = false;
                        isCut = false;
                        cutPositions.Clear();
                        highlightPos.Clear();
                        triIDs.Clear();
                        cutEdges.Clear();
                    }
                    else
                    {

                        // The first click starts a cut. It finds the nearest edge of the hit face
                        // in local space, projects the hit onto that edge, and records the
                        // projected point in world space, the raw hit point, the edge and the
                        // face.
                        if (!isDragCut)
                        {
                            cutPositions = new List<Vector3>();
                            triIDs = new List<int>();
                            highlightPos = new List<Vector3>();
                            cutEdges = new List<GDMesh.Edge>();

                            var e = Controller.GDMesh.faces[hit.triangleIndex].NearestEdge(Controller.referencedGO.transform.InverseTransformPoint(hit.point));

                            var point = Mathfx.NearestPoint(e.Vertex0.Traits.position, e.Vertex1.Traits.position, Controller.referencedGO.transform.InverseTransformPoint(hit.point));

                            highlightPos.Add(Controller.referencedGO.transform.TransformPoint(point));
                            cutPositions.Add(hit.point);
                            cutEdges.Add(e);
                            triIDs.Add(hit.triangleIndex);

                            isDragCut = true;
                        }
                        else
                        {
                            // Walks from the last recorded face toward the clicked face by
                            // crossing each face's edge nearest the click. The loop stops on
                            // reaching the clicked face or once visited reaches the face count.
                            var visited = new List<int>();
                            var current = Controller.GDMesh.Faces[triIDs[triIDs.Count - 1]];
                            while (current.Traits.ID != hit.triangleIndex && visited.Count != Controller.GDMesh.faces.Count)
                            {
                                visited.Add(current.Traits.ID);
                                var e = Controller.GDMesh.faces[current.Traits.ID].NearestEdge(Controller.referencedGO.transform.InverseTransformPoint(hit.point));


                                // When the nearest edge is the one already recorded, only the
                                // stored face ID is replaced, so no duplicate point is added for
                                // the same edge.
                                if (e == cutEdges[cutEdges.Count - 1])
                                {
                                    triIDs[triIDs.Count - 1] = current.Traits.ID;
                                }
                                else
                                {

                                    var point = Mathfx.NearestPoint(e.Vertex0.Traits.position, e.Vertex1.Traits.position, Controller.referencedGO.transform.InverseTransformPoint(hit.point));

                                    highlightPos.Add(Controller.referencedGO.transform.TransformPoint(point));
                                    cutPositions.Add(Controller.referencedGO.transform.TransformPoint(point));
                                    cutEdges.Add(e);
                                    triIDs.Add(current.Traits.ID);
                                }




                                // Steps to a neighbouring face across that edge that has not been
                                // visited yet. If there is none, current stays the same, and the
                                // loop still ends because visited gains an entry on every pass
                                // until it reaches the face count.
                                foreach (var f in e.Faces)
                                {
                                    if (f != current && !visited.Contains(f.Traits.ID))
                                    {
                                        current = f;
                                        break;
                                    }
                                }


                            }

                            {
                                // Closes the segment at the click itself, adding the clicked
                                // face's nearest-edge point and the raw hit point.
                                var e = Controller.GDMesh.faces[hit.triangleIndex].NearestEdge(Controller.referencedGO.transform.InverseTransformPoint(hit.point));

                                var point = Mathfx.NearestPoint(e.Vertex0.Traits.position, e.Vertex1.Traits.position, Controller.referencedGO.transform.InverseTransformPoint(hit.point));
                                highlightPos.Add(Controller.referencedGO.transform.TransformPoint(point));
                                cutPositions.Add(hit.point);
                                triIDs.Add(hit.triangleIndex);


                                Debug.Log(highlightPos.Count);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The red line runs through the edge-projected points and the blue one through the
        /// recorded cut positions. A final blue segment follows the mouse from the last projected
        /// point while it is over the mesh.
        /// </summary>
        public static void DrawCutLine()
        {
            GLDrawUtility.DrawLine(Color.red, Color.red, Color.red, highlightPos.ToArray(), true);
            GLDrawUtility.DrawLine(Color.blue, Color.blue, Color.blue, cutPositions.ToArray(), true);
            RaycastHit _hit;
            if (highlightPos.Count > 0 && Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out _hit, Mathf.Infinity))
            {

                var v = new Vector3[2];
                v[0] = highlightPos[highlightPos.Count - 1];
                v[1] = _hit.point;
                GLDrawUtility.DrawLine(Color.blue, Color.blue, Color.blue, v, false);
            }
        }

        /// <summary>
        /// The position handle works in world space, and its result is converted back to local
        /// space so slicer.position stays relative to the object as it moves. The rotation is
        /// stored exactly as the rotation handle returns it.
        /// </summary>
        public static void DrawSliceHandle()
        {
            lastHandleID = GUIUtility.hotControl;
            if (tool == Tool.Move)
            {
                if (GUIUtility.hotControl == 0) lastHandleID = 0;
                slicer.position = Controller.transform.InverseTransformPoint(Handles.PositionHandle(Controller.transform.TransformPoint(slicer.position), Quaternion.identity));
            }
            else if (tool == Tool.Rotate)
            {

                if (GUIUtility.hotControl == 0) lastHandleID = 0;
                slicer.rotation = Handles.RotationHandle(slicer.rotation, Controller.transform.TransformPoint(slicer.position));
            }


            Handles.color = Color.red;
            // The outline scales with HandleUtility.GetHandleSize, so it keeps roughly the same
            // size on screen at any zoom; the factor 3 makes it wider than the handle.
            Handles.RectangleCap(100, Controller.transform.TransformPoint(slicer.position), slicer.rotation, HandleUtility.GetHandleSize(Controller.transform.TransformPoint(slicer.position)) * 3f);

        }

        /// <summary>
        /// Rebuilds, while no slice is running, the list of mesh edges the slicer's plane crosses
        /// and the points where it crosses them. It then draws them.
        /// </summary>
        public static void CheckContactEdges()
        {
            if (!isSlicing)
            {
                Plane plane = new Plane(slicer.RotationToNormal, Controller.transform.TransformPoint(slicer.position));
                sliceEdges = new List<GDMesh.Edge>(); slicePoints = new List<Vector3>(); spoints = new List<Vector3>(); highlightPoints = new List<Vector3>();
                foreach (var edge in Controller.GDMesh.Edges)
                {
                    // relatedVertices maps a vertex's hashCode to mesh vertex indices; the first
                    // index is enough to read the shared position.
                    var v0 = Controller.mesh.vertices[Controller.GDMesh.relatedVertices[edge.Vertex0.Traits.hashCode][0]];
                    var v1 = Controller.mesh.vertices[Controller.GDMesh.relatedVertices[edge.Vertex1.Traits.hashCode][0]];

                    var _v0 = Controller.transform.TransformPoint(v0);
                    var _v1 = Controller.transform.TransformPoint(v1);
                    // The edge crosses the plane when its two ends lie on different sides.
                    if (!plane.SameSide(_v0, _v1))
                    {
                        Vector3 intersection;
                        Mathfx.LinePlaneIntersection(out intersection, _v1, _v0 - _v1, plane.normal, Controller.transform.TransformPoint(slicer.position));
                        if (!sliceEdges.Contains(edge))
                        {
                            sliceEdges.Add(edge);

                            highlightPoints.Add(_v0);
                            highlightPoints.Add(_v1);

                            // Ray normalizes its direction, so the raycast distance is in world
                            // units. Dividing it by the edge length gives the blend factor: a
                            // 4-unit edge crossed 1 unit from _v1 gives 0.25, a quarter of the way
                            // toward _v0.
                            var distance = Vector3.Distance(_v1, _v0);
                            var lineRay = new Ray(_v1, _v0 - _v1);
                            var _distance = 0f;
                            plane.Raycast(lineRay, out _distance);
                            var point = Vector3.Lerp(_v1, _v0, _distance / distance);
                            // Each crossing is stored in local space in slicePoints and in world
                            // space in spoints, which the highlight draws.
                            slicePoints.Add(Controller.transform.InverseTransformPoint(point));
                            spoints.Add(point);




                        }

                    }
                }

                DrawSlicehighlight();
            }
        }

        /// <summary>
        /// Draws a red line through the world-space crossing points and a blue rectangle at
        /// slicer.position, turned to face the slicer plane's normal.
        /// </summary>
        public static void DrawSlicehighlight()
        {
            var _c = new Color(1, 0, 0, 0.9f);
            GLDrawUtility.DrawLine(_c, _c, _c, spoints.ToArray(), true);

            Handles.color = Color.blue;
            Handles.RectangleCap(100, slicer.position, Quaternion.FromToRotation(Vector3.forward, slicer.getPlane.normal), HandleUtility.GetHandleSize(Controller.transform.TransformPoint(slicer.position)));
        }

        /// <summary>
        /// Draws a move handle at the pivot. Each time its local position changes, the new position
        /// is recorded and updatePivot is set, so that UpdatePivot applies the move.
        /// </summary>
        public static void DrawPivotHandles()
        {
            if (tool == Tool.Move)
            {
                if (GUIUtility.hotControl == 0) lastHandleID = 0;
                var _pivotOffset = Controller.transform.InverseTransformPoint(Handles.PositionHandle(Controller.transform.TransformPoint(pivotPosition), Quaternion.identity));
                if (movePivotOffset != _pivotOffset)
                {
                    if (GUIUtility.hotControl != 0)
                    {
                        // A different hot control means a new drag has begun, so the scene undo
                        // and buffer update happen once per drag, before the first change.
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            Undo.RegisterSceneUndo("Move Pivot");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;


                        EditorUtility.SetDirty(Manager);

                    }
                    movePivotOffset = _pivotOffset;

                    updatePivot = true;
                }
            }
        }

        /// <summary>
        /// Applies a pending pivot move once and clears the flag. For example, a pivot at (0,0,0)
        /// with the handle dragged to local (1,0,0) passes (-1,0,0) to MoveObjectPivot.
        /// </summary>
        public static void UpdatePivot()
        {
            if (updatePivot)
            {
                PivotManager.MoveObjectPivot(pivotPosition - movePivotOffset, Controller.referencedGO);

                updatePivot = false;
            }
        }




        /// <summary>
        /// Takes an object so it also fits a ParameterizedThreadStart. It tests each index in the
        /// half-open range [start, end) of GDMesh.vertices against the current frustum and selects
        /// the vertices inside it.
        /// </summary>
        static void CheckVertexDragSelection(object obj)
        {
            ThreadData data = obj as ThreadData;
            for (int i = data.start; i < data.end; i++)
            {

                if (FrustumUtil.PointInFrustum(Controller.GDMesh.vertices[i]))
                    SelectVertex(Controller.GDMesh.vertices[i]);
            }
            data = null;
        }

        /// <summary>
        /// A triangle is selected only when all three of its corners lie inside the frustum, so
        /// faces that cross the box edge are left out.
        /// </summary>
        static void CheckTriangleDragSelection(object obj)
        {
            ThreadData data = obj as ThreadData;
            for (int i = data.start; i < data.end; i++)
            {

                if (FrustumUtil.PointInFrustum(Controller.GDMesh.faces[i].vertices[0]) && FrustumUtil.PointInFrustum(Controller.GDMesh.faces[i].vertices[1]) && FrustumUtil.PointInFrustum(Controller.GDMesh.faces[i].vertices[2]))
                    SelectTriangle(i);

            }
            data = null;
        }
        static void CheckEdgeDragSelection(object obj)
        {
            ThreadData data = obj as ThreadData;
            for (int i = data.start; i < data.end; i++)
            {
                if (FrustumUtil.LineInFrustum(Controller.GDMesh.edges[i]))
                    SelectEdge(i);
            }
            data = null;
        }

        /// <summary>
        /// Unlike the other checkers, this one also removes elements that lie outside the frustum,
        /// under elementLocker. A drag in element mode therefore deselects outside elements even
        /// when shift or control kept the old selection.
        /// </summary>
        static void CheckElementDragSelection(object obj)
        {
            ThreadData data = obj as ThreadData;
            var element = data.custom as GDMesh.Element;
            if (FrustumUtil.ElementInFrustum(element))
            {
                SelectElement(element.Index);
            }
            else
            {
                lock (elementLocker)
                    Controller.selection.selectedElements.Remove(element.Index);
            }
            data = null;
        }


        /// <summary>
        /// Runs only when FrustumUtil has both a frustum and rays. It then dispatches on selection
        /// type to the matching checker.
        /// </summary>
        static void CheckDragSelection()
        {
            if (FrustumUtil.frustum != null && FrustumUtil.rays != null)
            {
                if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
                {
                    var threadCount = 1;

                    // Work is split into equal ranges, and the last range takes the remainder.
                    // With threadCount 4 and 10 items: 0–2, 2–4, 4–6, then 6–10. With threadCount
                    // 1 the loop runs zero times and one range covers everything.
                    var vertsPerThread = Controller.GDMesh.relatedVertices.Keys.Count / threadCount;
                    threads = new List<Thread>();
                    if (threadCount >= 1)
                    {
                        // FrustumUtil.localmatrix is only kept; the frustum test reads the rays, which
                        // ApplyMatrix has already moved into the object's local space.
                        localMatrix = Controller.transform.localToWorldMatrix;
                        FrustumUtil.localmatrix = localMatrix;
                        for (int i = 0; i < threadCount - 1; i++)
                        {
                            var data = new ThreadData(vertsPerThread * i, vertsPerThread * (i + 1));
                            CheckVertexDragSelection(data);
                        }
                        var last = new ThreadData(vertsPerThread * (threadCount - 1), Controller.GDMesh.relatedVertices.Keys.Count);
                        CheckVertexDragSelection(last);
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    tempTris = Controller.mesh.triangles;

                    var threadCount = 1;

                    var facesPerThread = Controller.GDMesh.faces.Count / threadCount;
                    threads = new List<Thread>();
                    if (threadCount >= 1)
                    {
                        localMatrix = Controller.transform.localToWorldMatrix;
                        FrustumUtil.localmatrix = localMatrix;
                        for (int i = 0; i < threadCount - 1; i++)
                        {
                            var data = new ThreadData(facesPerThread * i, facesPerThread * (i + 1));
                            CheckTriangleDragSelection(data);
                        }
                        var last = new ThreadData(facesPerThread * (threadCount - 1), Controller.GDMesh.faces.Count);
                        CheckTriangleDragSelection(last);
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
                {
                    var threadCount = 1;

                    var edgesPerThread = Controller.GDMesh.edges.Count / threadCount;
                    threads = new List<Thread>();
                    if (threadCount >= 1)
                    {
                        localMatrix = Controller.transform.localToWorldMatrix;
                        FrustumUtil.localmatrix = localMatrix;
                        for (int i = 0; i < threadCount - 1; i++)
                        {
                            var data = new ThreadData(edgesPerThread * i, edgesPerThread * (i + 1));
                            CheckEdgeDragSelection(data);
                        }
                        var last = new ThreadData(edgesPerThread * (threadCount - 1), Controller.GDMesh.edges.Count);
                        CheckEdgeDragSelection(last);
                    }
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
                {

                    threads = new List<Thread>();

                    // Each element is tested on its own, with the element passed through
                    // ThreadData.custom instead of an index range.
                    foreach (var element in Controller.GDMesh.elements)
                    {
                        localMatrix = Controller.transform.localToWorldMatrix;
                        FrustumUtil.localmatrix = localMatrix;
                        {
                            var data = new ThreadData(0, 1) { custom = element };
                            CheckElementDragSelection(data);
                        }
                    }

                }
                // Clears this class's own frustum and rays, then recomputes the selection center
                // from the new selection.
                frustum = null;
                rays = null;
                UpdateCenter();
            }
        }


        /// <summary>
        /// Rectangle selection, handled only while no handle is hot. Mouse down starts the box,
        /// drag resizes it, and mouse up turns it into a selection.
        /// </summary>
        public static void DragSelection()
        {
            if (GUIUtility.hotControl == 0)
            {
                if (Event.current.button == 0 && Event.current.isMouse && Event.current.type == EventType.mouseDown)
                {
                    Controller.selection.StartDrag(Event.current.mousePosition);
                    Controller.selection.ClearCheckers();
                }
                else if (Event.current.button == 0 && Event.current.isMouse && Event.current.type == EventType.mouseDrag)
                {
                    Controller.selection.Dragging(Event.current.mousePosition);
                    // A drag counts as a selection drag only once a single move exceeds 2 pixels
                    // on an axis, so small jitter during a click does not start one.
                    if (Mathf.Abs(Event.current.delta.x) > 2 || Mathf.Abs(Event.current.delta.y) > 2)
                        isDragSelection = true;
                }
                else if (Event.current.button == 0 && Event.current.isMouse && Event.current.type == EventType.mouseUp)
                {
                    ValidateClearSelection();

                    // The rays are taken from the box, the frustum is built from them, and both
                    // are moved into the object's local space before the checkers test mesh-space
                    // positions.
                    rays = MeshSelectionEditor.GetRays(Controller.selection);
                    Controller.selection.EndDrag(Event.current.mousePosition, out frustum, rays);
                    FrustumUtil.frustum = frustum;
                    FrustumUtil.rays = rays;
                    FrustumUtil.ApplyMatrix(Controller.transform.worldToLocalMatrix, localMatrix);

                    // Undo is registered before the selection changes, so undoing restores the
                    // selection from before the drag.
                    Undo.RegisterSceneUndo("Drag Selection");
                    Controller.UpdateBuffer();
                    CheckDragSelection();

                    // Vertices are assigned before triangles so the highlight indices always refer
                    // to positions that exist in the preview mesh.
                    previewMesh.vertices = Controller.mesh.vertices;
                    previewMesh.triangles = highlightTris.ToArray();
                    isDragSelection = false;

                    OverMesh = false;
                }

                else if (EditorWindow.focusedWindow != null && EditorWindow.focusedWindow.GetType() == typeof(SceneView) && EditorWindow.focusedWindow == EditorWindow.mouseOverWindow)
                {
                    Handles.BeginGUI();
                    Controller.selection.DrawSelectionBox();
                    Handles.EndGUI();
                }
                else if (Event.current.ToString() != "Ignore")
                {
                    Handles.BeginGUI();
                    Controller.selection.DrawSelectionBox();
                    Handles.EndGUI();
                }


                //leave scene window
                else if (Event.current.ToString() == "Ignore")
                {
                    ValidateClearSelection();

                    selectionPos = new Vector3();
                    BiggestY = SceneView.lastActiveSceneView.position.height + SceneView.lastActiveSceneView.position.y;
                    BiggestX = SceneView.lastActiveSceneView.position.width + SceneView.lastActiveSceneView.position.x;

                    if (Event.current.mousePosition.y > BiggestY)
                    { selectionPos.y = BiggestY - 1; }
                    else
                    {
                        selectionPos.y = SceneView.lastActiveSceneView.position.y + 1;
                    }

                    if (Event.current.mousePosition.x > BiggestX)
                    {
                        selectionPos.x = BiggestX - 1;
                    }
                    else
                    {
                        selectionPos.x = SceneView.lastActiveSceneView.position.x + 1;
                    }


                    rays = MeshSelectionEditor.GetRays(Controller.selection);
                    Controller.selection.EndDrag(selectionPos, out frustum, rays);
                    FrustumUtil.frustum = frustum;
                    FrustumUtil.rays = rays;
                    FrustumUtil.ApplyMatrix(Controller.transform.worldToLocalMatrix, localMatrix);

                    Undo.RegisterSceneUndo("Drag Selection");
                    Controller.UpdateBuffer();
                    CheckDragSelection();

                    previewMesh.vertices = Controller.mesh.vertices;
                    previewMesh.triangles = highlightTris.ToArray();
                    isDragSelection = false;
                }
            }
        }

        /// <summary>
        /// Clears the list for the current selection type only when it is non-empty and neither
        /// shift, control nor OverMesh asks to keep it. Vertex mode also clears the ID list to keep
        /// both in step, and triangle mode also clears the highlight indices.
        /// </summary>
        private static void ValidateClearSelection()
        {
            if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
            {
                if (Controller.selection.selectedVertices.Count > 0 && !isShift && !isControl && !OverMesh)
                {
                    Controller.selection.selectedVertices.Clear();
                    Controller.selection.selectedVerticesIDs.Clear();
                }
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
            {
                if (Controller.selection.selectedTriangles.Count > 0 && !isShift && !isControl && !OverMesh)
                {
                    Controller.selection.selectedTriangles.Clear();
                    highlightTris.Clear();
                }
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
            {
                if (Controller.selection.selectedEdges.Count > 0 && !isShift && !isControl && !OverMesh)
                {
                    Controller.selection.selectedEdges.Clear();
                }
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
            {
                if (Controller.selection.selectedElements.Count > 0 && !isShift && !isControl && !OverMesh)
                {
                    Controller.selection.selectedElements.Clear();
                }

            }

        }


        /// <summary>
        /// Picks only when no handle is hot, so clicks on gizmos are not taken as mesh picks.
        /// </summary>
        public static void HandleSelection()
        {
            if (Controller != null && Controller.selection != null && GUIUtility.hotControl == 0)
            {
                if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
                {
                    SelectVertices();
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    SelectTriangles();
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
                {
                    SelectEdges();

                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
                {
                    SelectElement();

                }
            }
        }

        /// <summary>
        /// When the controller has no selection, one is created from its mesh. Highlighting then
        /// starts on the next call.
        /// </summary>
        public static void HighlightSelection()
        {
            if (Controller != null && Controller.selection != null)
            {
                if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
                {
                    HighlightVertex(false);
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    HighlightTriangle();
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
                {
                    HighlightEdge();

                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
                {
                    HighlightElement();

                }
            }
            else if (Controller != null)
                Controller.selection = new MeshSelection(Controller.mesh);
        }

        public static void DrawSelection()
        {
            if (Controller != null && Controller.selection != null)
            {
                if (Controller.selection.selectionType == MeshSelection.SelectionType.Vertex)
                {
                    DrawVertex();
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Triangle)
                {
                    DrawTriangles();

                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Edge)
                {
                    DrawEdges();
                }
                else if (Controller.selection.selectionType == MeshSelection.SelectionType.Element)
                {
                    DrawElements();
                }
            }
        }
        public static void SetToRoot()
        {

        }

        /// <summary>
        /// Registering a passive control as the default control lets this editor receive Scene-view
        /// clicks instead of Unity's default object picking.
        /// </summary>
        public static void SelectVertices()
        {
            currentControl = GUIUtility.GetControlID(FocusType.Passive);
            HandleUtility.AddDefaultControl(currentControl);

            if (Event.current.type == EventType.MouseDown && Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, Mathf.Infinity))
            {
                // Marks the click as over the mesh so that ValidateClearSelection keeps the
                // selection during the drag that may follow.
                OverMesh = true;

                Undo.RegisterSceneUndo("Vertex Selection Changed");
                nearest = getNearestVertex(hit, out v);
                SelectVertex(v);
                UpdateCenter();
            }
        }
    }
}
