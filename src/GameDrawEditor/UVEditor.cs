/*
 * Opens an editor window that draws the selected object's mesh UVs as small draggable points over
 * an optional background texture, lets the user box-select and move them, and writes the changed
 * coordinates back to the shared mesh. Each OnGUI pass rebuilds one tiny GUI window per UV point,
 * finds the one that was dragged, builds a new UV array and assigns it only when something moved.
 * Update keeps the scene-view overlay registered and runs the unwrap a button asks for, while the
 * block flag stops OnGUI in between. The selection list of point indices is shared by the GUI
 * drawing, the box selection and the scene overlay that marks the matching vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using GameDraw;

namespace GameDrawEditor
{
    public class UVEditor : EditorWindow
    {
        //global vars
        public Mesh reference;

        //used to determine window rect position on screen.
        public Rect[] windowRects;
        private Vector2 scrollPos;
        /// <summary>
        /// Channel picked in the three-button grid, as 0, 1 or 2; OnGUI reads and writes back the
        /// UVs through the same branches on it.
        /// </summary>
        public int index = 0;
        /// <summary>
        /// Drag mode read in OnGUI: 0 moves the dragged point and the whole selection by the drag,
        /// 1 rotates the selection about its center, 2 leaves the dragged point's UV as it was.
        /// </summary>
        public int tool =0;
        //scale is used for size of the UV box shown in the UV Editor window
        public float scale = 100;
        /// <summary>
        /// Set from the window height by Init; the layout in OnGUI uses scale.
        /// </summary>
        public float fscale = 100;
        //a variable to hold the current UV Image 
        public Texture2D image;
        /// <summary>
        /// Indices into the current UV array of the box-selected points; filled on mouse up and
        /// cleared on mouse down or when the scene selection changes.
        /// </summary>
        public List<int> selection = new List<int>();

        //displayed point color, selected point color, and edge color
        public Color color = Color.yellow;
        public Color selectedColor = Color.red;
        public Color edgeColor = Color.green;
        private GUIStyle style;
        private GUIStyle selectedStyle;

        public enum UVIndex
        {
            UV,
            UV1,
            UV2
        }

        //TOOL 1: draw window for rotating uvs based on translate window
        private Rect translateWindowRect;
        private Rect cursorWindowRect;
        /// <summary>
        /// Set once the first OnGUI has placed the two tool rects from the screen size.
        /// </summary>
        private bool init = false;

        //TOOL 2: selection
        private bool block;

        /// <summary>
        /// One-pixel translucent texture stretched over the drag box.
        /// </summary>
        private Texture2D selectionRect;
        /// <summary>
        /// Corners of the drag box in window coordinates, in the order the mouse gave them;
        /// getSelectionBox sorts them. All start at 0 and go back to 0 on mouse up, which gives an
        /// empty box.
        /// </summary>
        private float startX, endX, startY, endY = 0;
        private bool drawEdges;
        /// <summary>
        /// 100 by 100 texture whose outer rows and columns Init paints yellow.
        /// </summary>
        private Texture2D border;
        /// <summary>
        /// Set by the Unwrap button and consumed by the next Update, which clears it before
        /// unwrapping.
        /// </summary>
        private bool unwrap = false;

        /// <summary>
        /// Opens or focuses the window, sizes the UV box from the window width, builds the border
        /// texture and takes a background from the selected object's material when it has one.
        /// </summary>
        [MenuItem("Window/UV Editor")]
        public static void Init()
        {
            UVEditor window = (UVEditor)EditorWindow.GetWindow(typeof(UVEditor));
            window.autoRepaintOnSceneChange = true;
            // UV 0 to 1 maps to 0 to scale pixels, so a 400-pixel-wide window gives a 400-pixel
            // square box.
            window.scale = window.position.width;
            window.fscale = window.position.height;
            window.border = new Texture2D(100,100);
            window.selection = new List<int>();
            Color[] color = window.border.GetPixels();
            int pos = 0;
            // Walks the pixels row by row with pos as the flat index, so pixel (x, y) sits at y *
            // 100 + x.
            for (int y = 0; y<100; y++)
            {
                for (int x = 0; x < 100; pos++, x++)
                {
                    // Rows 0 and 99 reach the yellow write for every x; other rows reach it only
                    // at x 0 and 99, because continue inside the switch jumps to the next loop
                    // step, pos++ included. The result is a one-pixel frame.
                    switch (y)
                    {
                        case 0:
                            break;

                        default:
                            if (x == 0 || x == 99){
                                break;
                            } else {
                                continue;
                            }

                        case 99:
                            break;
                    }
                    color[pos] = Color.yellow;
                }
            }
            window.border.SetPixels(color);
            window.border.Apply();
            // Each link is checked in turn so a missing renderer, material or texture leaves image
            // as it was; the as cast gives null when the main texture is not a Texture2D.
            if(Selection.activeGameObject != null && Selection.activeGameObject.GetComponent<Renderer>() != null && Selection.activeGameObject.GetComponent<Renderer>().sharedMaterial != null 
                && Selection.activeGameObject.GetComponent<Renderer>().sharedMaterial.mainTexture != null)
            {
                window.image = Selection.activeGameObject.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
            }

            window.title = "UV Editor BETA";
        }

        private void Update()
        {
            // Adds OnSceneGUI only when the check reports it is not on the delegate yet, so
            // repeated Updates do not stack copies of it.
            if (!GeneralUtilities.IsEventHandlerRegistered(new SceneView.OnSceneFunc(OnSceneGUI), SceneView.onSceneGUIDelegate))
            {
                SceneView.onSceneGUIDelegate += OnSceneGUI;
            }

            // The unwrap runs here, outside OnGUI; block, set together with the flag, keeps OnGUI
            // from drawing until Unwrap clears it.
            if (unwrap)
            {
                unwrap = false;
                GameObject go = Selection.activeGameObject;
                if(go!=null)
                {
                    MeshFilter mf = go.GetComponent<MeshFilter>();
                    if(mf != null && mf.sharedMesh != null) {
                        Mesh mesh = mf.sharedMesh;
                        // Unwrap takes the mesh by ref, so assigning it back keeps the filter in
                        // step if the reference was replaced.
                        Unwrap(ref mesh);
                        mf.sharedMesh = mesh;
                    }
                }
            }
        }

        private void OnGUI()
        {
            // Nothing is drawn while an unwrap is pending.
            if (block)
                return;
            
            if(!init)
            {
                // Places a 100-pixel box near the lower right corner and a 20-pixel square on its
                // center, once per window instance.
                translateWindowRect = new Rect(Screen.width - 110, Screen.height - 150, 100, 100);
                cursorWindowRect = new Rect(translateWindowRect.center.x-10, translateWindowRect.center.y-10, 20, 20);
                init = true;
            }

            // Styles are built on the first draw; DoWindow resets their normal text color on each
            // call, so later edits in the color fields show.
            if(style == null)
            {
                style = new GUIStyle();
                style.normal.textColor = this.color;
                style.hover.textColor = Color.red;
                style.onHover.textColor = Color.red;
                style.fontSize = 24;
            }

            if (selectedStyle == null)
            {
                selectedStyle = new GUIStyle();
                selectedStyle.normal.textColor = Color.red;
                selectedStyle.hover.textColor = Color.red;
                selectedStyle.onHover.textColor = Color.red;
                selectedStyle.fontSize = 24;
            }

            GameObject go = Selection.activeGameObject;
            if(go != null)
            {
                MeshFilter mf = go.GetComponent<MeshFilter>();
                if(mf != null && mf.sharedMesh!=null)
                {
                    // The control column sits 125 pixels in from the window's right edge, stacked
                    // at fixed y offsets.
                    this.index = GUI.SelectionGrid(new Rect(position.width - 125, 5, 120, 20), this.index, new string[] { "UV", "UV1", "UV2" }, 3);
                    EditorGUI.LabelField(new Rect(position.width - 125, 30, 120, 20), "Background", "");
                    this.image = (Texture2D)EditorGUI.ObjectField(new Rect(position.width - 125, 50, 120, 120), this.image, typeof(Texture2D));
                    this.color = EditorGUI.ColorField(new Rect(position.width - 125, 180, 120, 20), this.color);
                    this.selectedColor = EditorGUI.ColorField(new Rect(position.width - 125, 210, 120, 20), this.selectedColor);

                    if (GUI.Button(new Rect(position.width - 125, 300, 120, 20), "Toggle Edges"))
                    {
                        this.drawEdges = !this.drawEdges;
                    }
                    if (GUI.Button(new Rect(position.width - 125, 270, 120, 20), "Unwrap"))
                    {
                        this.unwrap = true;
                        this.block = true;
                    }
                    if (this.image != null)
                    {
                        // The background is drawn at (5, 25), the same offset the edge drawing
                        // adds, so the edges line up with the texture.
                        GUI.DrawTexture(new Rect(5, 25, this.scale, this.scale), this.image);
                    }
                    // uv stays null only for an index outside 0 to 2, which the three-button grid
                    // does not return.
                    Vector2[] uv = null;
                    if (this.index == 0)
                    {
                        uv = mf.sharedMesh.uv;
                    }
                    else if (this.index == 1)
                    {
                        uv = mf.sharedMesh.uv2;
                    }
                    else if (this.index == 2)
                    {
                        uv = mf.sharedMesh.uv2;
                    }
                    // Rects are rebuilt from the UV array on every event, so a point's position
                    // always comes from the mesh and not from an earlier drag.
                    this.windowRects = new Rect[uv.Length];
                    Vector2[] nuv = new Vector2[uv.Length];
                    BeginWindows();
                    bool dirty = false;
                    int idx = 0;
                    // Indices already given a new value in this pass; Add throws if the same index
                    // is added twice.
                    Dictionary<int, bool> written = new Dictionary<int, bool>();
                    for (idx=0; idx<uv.Length; idx++)
                    {
                        // V is flipped because GUI y grows downward: with scale 200, UV (0.25,
                        // 0.75) gives a rect at (50, 50).
                        windowRects[idx] = new Rect(uv[idx].x * scale, (1f - uv[idx].y) * scale, 5f, 5f);
                        // GUILayout.Window returns the rect after any drag this event, so
                        // comparing it with the rect passed in detects a move, along x, y or both.
                        Rect rect = GUILayout.Window(idx, windowRects[idx], DoWindow, "", style);
                        if (rect.x != windowRects[idx].x || rect.y != windowRects[idx].y)
                        {
                        // The y terms are taken from 1 so the vertical pixel change flips sign:
                        // dragging 20 right and 10 down gives delta (20, -10), and with scale 200
                        // the UV change is (0.1, -0.05).
                        Vector2 delta = new Vector2(rect.x, 1f-rect.y) - new Vector2(windowRects[idx].x, 1f-windowRects[idx].y);
                            if (this.tool == 0)
                            {

                                nuv[idx] = new Vector2(uv[idx].x, uv[idx].y) + (delta / scale);
                            }
                            else if(this.tool == 1)
                            {
                                // Each selected point's pixel position is turned by q about the
                                // selection center, and its offset from the dragged point's old
                                // rect, with y flipped as for delta, is added to its UV.
                                Quaternion q = Quaternion.Euler(0, 1f, 0);
                                Vector2 rotationCenter = getCenter();
                                for(int i=0; i<selection.Count; i++)
                                {
                                    Vector2 nv = (Vector2)(q * (new Vector2(windowRects[selection[i]].x, windowRects[selection[i]].y) - rotationCenter)) + rotationCenter;
                                    Vector2 delta2 = new Vector2(nv.x, 1f - nv.y) - new Vector2(windowRects[idx].x, 1f - windowRects[idx].y);
                                    int j = selection[i];
                                    nuv[j] = new Vector2(uv[j].x, uv[j].y) + (delta2 / scale);
                                    written.Add(j, true);
                                    windowRects[j] = new Rect(uv[j].x * scale, (1f - uv[j].y) * scale, 5f, 5f); //update within cycle, or wrong calculations
                                }
                            }
                            else if (this.tool == 2)
                            {
                                // The dragged point keeps its old UV, yet dirty is still set, so
                                // the array is written back unchanged.
                                nuv[idx] = new Vector2(uv[idx].x, uv[idx].y);
                            }
                            if (this.tool == 0)
                            {
                                // Every selected point gets the same UV offset as the dragged one,
                                // so the group moves together; a dragged point that is also
                                // selected gets the same value twice.
                                for (int j=0; j<selection.Count; j++)
                                {
                                    int i = selection[j];
                                    nuv[i] = new Vector2(uv[i].x, uv[i].y) + (delta / scale);
                                    // written marks indices already set so the copy branch below
                                    // does not overwrite them on later iterations.
                                    written.Add(i, true);
                                    windowRects[i] = new Rect(uv[i].x * scale, (1f - uv[i].y) * scale, 5f, 5f);
                                }
                            }
                            dirty = true;
                        }
                        else
                        {
                            // An unmoved point copies its old UV unless the selection loop has
                            // already set it.
                            if (!written.ContainsKey(idx))
                            {
                                nuv[idx] = uv[idx];
                            }
                        }
                    }
                    EndWindows();
                    

                    // A press that a point window has used is no longer a MouseDown, so it keeps
                    // the selection and starts no box.
                    if(Event.current.type == EventType.MouseDown)
                    {
                        // A new press starts a new box, so the old selection is dropped and both
                        // corners start at the press point, giving a zero-size box.
                        selection.Clear();
                        this.startX = Event.current.mousePosition.x;
                        this.startY = Event.current.mousePosition.y;
                        this.endY = this.startY;
                        this.endX = this.startX;
                    }
                    if (Event.current.type == EventType.MouseDrag)
                    {
                        this.endX = Event.current.mousePosition.x;
                        this.endY = Event.current.mousePosition.y;
                    }
                    if (Event.current.type == EventType.MouseUp)
                    {
                        // The box picks the points first; the corners are zeroed after, so no box
                        // is drawn once the mouse is released.
                        this.updateSelection();
                        startX = startY = endX = endY = 0;
                    }

                    // The 1x1 texture is made once; its pixel is set and uploaded on each event
                    // before it is stretched over the box.
                    if(selectionRect == null)
                    {
                        selectionRect = new Texture2D(1, 1);
                    }
                    selectionRect.SetPixel(0,0,new Color(.3f, .3f, .5f, .5f));
                    selectionRect.Apply();
                    GUI.DrawTexture(getSelectionBox(), selectionRect);
                    
                    //draw edges

                    if(this.drawEdges)
                    {
                        // Steps through the triangle list three indices at a time; each index
                        // picks a UV corner, mapped to pixels with the same V flip and offset as
                        // the background.
                        for(int j=0; j<mf.sharedMesh.triangles.Length; j+=3)
                        {
                        Vector3 p = Vector3.zero;
                        Vector3 q = Vector3.zero;
                        Vector3 r = Vector3.zero;
                        p.x = uv[mf.sharedMesh.triangles[j]].x * scale + 5;
                        p.y = (1-uv[mf.sharedMesh.triangles[j]].y) * scale + 25;
                        q.x = uv[mf.sharedMesh.triangles[j+1]].x * scale + 5;
                        q.y = (1-uv[mf.sharedMesh.triangles[j+1]].y) * scale + 25;
                        r.x = uv[mf.sharedMesh.triangles[j+2]].x * scale + 5;
                        r.y = (1-uv[mf.sharedMesh.triangles[j+2]].y) * scale + 25;
                        GameDraw.GLDrawUtility.DrawLine(edgeColor, edgeColor, edgeColor,new Vector3[] { p, q }, false);
                        GameDraw.GLDrawUtility.DrawLine(edgeColor, edgeColor, edgeColor,new Vector3[] { q, r }, false);
                        GameDraw.GLDrawUtility.DrawLine(edgeColor, edgeColor, edgeColor,new Vector3[] { r, p }, false);
                        }
                        //garbage collect
                        System.GC.Collect();
                    }
                    
                    // UVs are written back only when a point moved during this event, through the
                    // same channel branches used for the read, and then the scene views repaint to
                    // show the change.
                    if(dirty)
                        {
                        if (this.index == 0)
                        {
                            mf.sharedMesh.uv = nuv;
                        }
                        else if (this.index == 1)
                        {
                            mf.sharedMesh.uv2 = nuv;
                        }
                        else if (this.index == 2)
                        {
                            mf.sharedMesh.uv2 = nuv;
                        }

                        SceneView.RepaintAll();
                    }
                }
                else
                {
                    GUI.Label(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 50, 400, 100), "Current selected GameObject has no meshfilter or without mesh.");
                }
            }
            else
            {
                GUI.Label(new Rect(Screen.width / 2 - 200, Screen.height/2 - 50, 400, 100), "Please select a GameObject with a meshfilter from the scene.");
            }
        }

        /// <summary>
        /// Copies the generated layout into uv and clears block, so OnGUI draws again on its next
        /// call.
        /// </summary>
        public void Unwrap(ref Mesh mesh)
        {
            Vector2[] nuv = UnwrapUVs(ref mesh);
            mesh.uv = nuv;
            block = false;
        }

        /// <summary>
        /// Finds the UVs of a mesh with an algorithm, and then sets the UV2s to the resulting UVs.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static Vector2[] UnwrapUVs(ref Mesh mesh)
        {
            //unwraps mesh and returns uvs.
            // Returns three UVs per triangle, so its length equals the triangle index count. They
            // are stored as uv2 and read back. Unwrap then copies them into uv, so both channels
            // end up with the generated layout.
            Vector2[] newUV = Unwrapping.GeneratePerTriangleUV(mesh);
            MeshUtility.SetPerTriangleUV2(mesh, newUV);

            return mesh.uv2;
        }

        /// <summary>
        /// Controls the onnGUI of the SceneView to render points from the UV Editor as an overlay to
        /// show which selected vertices are going to be affected by applied changes.
        /// </summary>
        /// <param name="scnView"></param>
        private void OnSceneGUI(SceneView scnView)
        {
            // Selection entries are UV indices, and Unity keeps one UV per vertex, so each one is
            // also a vertex index.
            Handles.color = this.selectedColor;
            GameObject go = Selection.activeGameObject;
            MeshFilter mf = go != null ? go.GetComponent<MeshFilter>() : null;
            if(selection!=null && selection.Count>0 && mf != null && mf.sharedMesh != null)
            {
                Mesh mesh = mf.sharedMesh;
                Vector3[] vertices = mesh.vertices;
                for(int i=0; i<selection.Count; i++)
                {
                    // Skips indices beyond this mesh, such as a selection left over from before
                    // the mesh lost vertices.
                    if (selection[i] >= vertices.Length)
                        continue;
                    // Vertices are in mesh space; TransformPoint puts the dot where that vertex
                    // sits in the scene.
                    Vector3 t = go.transform.TransformPoint(vertices[selection[i]]);
                    // Dividing the handle size by 50 keeps each dot about the same size on screen
                    // at any zoom.
                    Handles.DotCap( i, t, Quaternion.identity, HandleUtility.GetHandleSize(t)/50f);
                }
            }
            // Repainting on every scene draw keeps the dots in step with edits made in the UV
            // window.
            SceneView.RepaintAll();
        }

        /// <summary>
        /// Callback to DoWindow
        /// </summary>
        /// <param name="id"></param>
        private void DoWindow(int id)
        {
            // Runs inside each point window; id is the UV index passed to GUILayout.Window, so it
            // can be looked up in selection.
            if(selection==null)
            {
                selection = new List<int>();
            }
            style.normal.textColor = this.color;
            selectedStyle.normal.textColor = this.selectedColor;
            if (selection.Contains(id))
            {
                GUILayout.Label(".", selectedStyle);
            }
            else
            {
                GUILayout.Label(".", style);
            }
            // Makes the whole point window a drag handle, which is what lets its rect move between
            // events.
            GUI.DragWindow();
        }

        /// <summary>
        /// Callback to DoWindow.
        /// </summary>
        /// <param name="id"></param>
        private void DoTranslatingWindow(int id)
        {
            // A blank 100 by 100 label fills a draggable box.
            GUILayout.Label("", style, GUILayout.Width(100), GUILayout.Height(100));
            GUI.DragWindow();
        }

        private void DoCursor(int id)
        {
            // Copies style so the white text leaves the point style's color untouched.
            var labelStyle = new GUIStyle(style);
            labelStyle.normal.textColor = Color.white;
            GUILayout.Label("+", labelStyle);
            GUI.DragWindow();
        }

        /// <summary>
        /// Averages the selected points' rect corners in pixels; with an empty selection it divides
        /// zero by zero and returns NaN components.
        /// </summary>
        public Vector2 getCenter()
        {
            Vector2 center = new Vector2();
            for(int i=0; i< selection.Count; i++)
            {
                center += new Vector2(windowRects[selection[i]].x, windowRects[selection[i]].y);
            }
            return center / selection.Count;
        }

        /// <summary>
        /// Adds each point whose rect center, moved down 30 pixels, falls inside the drag box; it
        /// does not clear the list, which the mouse-down step has already done.
        /// </summary>
        public void updateSelection()
        {
            Rect r = getSelectionBox();
            for(int i=0; i<windowRects.Length; i++)
            {
                if(r.Contains(new Vector2(windowRects[i].center.x, windowRects[i].center.y + 30)))
                {
                    selection.Add(i);
                }
            }
        }
        /// <summary>
        /// Sorts the two corners into a rect of non-negative size: start (50, 80) and end (20, 30)
        /// give x 20, y 30, w 30, h 50. Equal coordinates fall into the else branches and give a
        /// width or height of 0.
        /// </summary>
        public Rect getSelectionBox()
        {
            float x = 0f;
            float y = 0f;
            float w = 0f;
            float h = 0f;
            if(startX < endX)
            {
                if(startY<endY)
                {
                    x = startX;
                    y = startY;
                    w = Mathf.Abs(endX - startX);
                    h = Mathf.Abs(endY-startY);
                }
                else
                {
                    x = startX;
                    y = endY;
                    w = Mathf.Abs(endX - startX);
                    h = Mathf.Abs(endY - startY);
                }
            }
            else
            {
                if (startY < endY)
                {
                    x = endX;
                    y = startY;
                    w = Mathf.Abs(endX - startX);
                    h = Mathf.Abs(endY - startY);
                }
                else
                {
                    x = endX;
                    y = endY;
                    w = Mathf.Abs(endX - startX);
                    h = Mathf.Abs(endY - startY);
                }
            }
            return new Rect(x, y, w, h);
        }

        /// <summary>
        /// The selection holds UV indices of the object selected so far, so another object starts
        /// with none.
        /// </summary>
        private void OnSelectionChange()
        {
            selection = new List<int>();
        }

        #region destructors
        private void OnDisable()
        {
            // Only this window's handler is taken off the shared delegate. Update adds it back
            // while it runs.
            SceneView.onSceneGUIDelegate -= OnSceneGUI;
        }

        /// <summary>
        /// Removing a handler that OnDisable has already taken off leaves the delegate as it is.
        /// </summary>
        private void OnDestroy()
        {
            SceneView.onSceneGUIDelegate -= OnSceneGUI;
        }
        #endregion
    }
}
