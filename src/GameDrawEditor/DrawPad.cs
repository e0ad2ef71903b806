/*
 * Lets a user paint freehand strokes or straight lines over an editor scene view and turns each
 * finished drawing into a scene object. A menu command adds or removes OnSceneGUI on the scene
 * view's GUI callback. When it is added, the view is aligned, then Start builds two transparent
 * canvas textures sized to the view and sets up the tool settings. Each scene GUI pass draws the
 * visible canvas and runs Update. Update turns mouse down, drag and up into canvas pixels and
 * paints with the brush, eraser or line tool. On mouse up it passes the second canvas to
 * GenerateMesh.generateObject, places the result in front of the camera and clears both canvases.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using UnityEditor;

namespace GameDrawEditor
{
    /// <summary>
    /// Keeps all state in static fields, because the menu command, the settings window and every
    /// scene GUI pass must share one canvas and one set of tool settings.
    /// </summary>
    public class DrawPad
    {
        public static Color color = Color.yellow;
        public static int size = 500;

        public static Texture2D pen0;
        public static Texture2D pen1;
        public static Texture2D pen2;
        public static PhysicMaterial pen1Mat;
        public static PhysicMaterial pen2Mat;
        public static int pen = 0;
        public static bool drawCursor = false;


        public static SceneView sceneview;
        /// <summary>
        /// Canvas drawn over the whole scene view; the brush, eraser and line tool write into it,
        /// and it is cleared to transparent after every mouse up.
        /// </summary>
        private static Texture2D baseTex;
        /// <summary>
        /// Second canvas that the brush and eraser also paint into; this is the texture handed to
        /// mesh generation on mouse up.
        /// </summary>
        private static Texture2D baseTex2;
        /// <summary>
        /// Filled by GenerateMesh.generateObject through its out parameter and read straight after
        /// to pick the screen point where the new object is placed.
        /// </summary>
        private static Rect bounds;

        public static GUIStyle timeStyle;
        private static GUIStyle myInkStyle;
        private static GUIStyle itemsStyle;

        /// <summary>
        /// Copied into MeshDrawing.NumSamples before each brush, eraser or line operation, so
        /// changing it affects the next paint call.
        /// </summary>
        public static MeshDrawing.Samples AntiAlias = MeshDrawing.Samples.Samples4;

        private static AudioClip tick;

        public static Texture2D inkTexture;

        public static float lineWidth = 1f;
        public static float strokeWidth = 1f;

        //Positions
        private static Vector2 dragStart;
        /// <summary>
        /// With dragStart, holds the current gesture in canvas pixels with y measured up from the
        /// bottom; a zero dragStart means no gesture is in progress, so a press that rounds to the
        /// canvas origin is treated as none.
        /// </summary>
        private static Vector2 dragEnd;

        //Tools
        private static LineTool lineTool;
        private static BrushTool brush;
        private static EraserTool eraser;

        //Stroke
        private static Stroke stroke;
        /// <summary>
        /// Screen-to-canvas scale; mouse offsets are divided by it, so at 1 a view pixel maps to
        /// one canvas pixel.
        /// </summary>
        private static int zoom = 1;
        /// <summary>
        /// Once set by the lock check in Update, mouse up only clears the canvases and no longer
        /// generates objects.
        /// </summary>
        private static bool blockInteraction = false;

        //Other Stuff
        private static BezierPoint[] BezierPoints;

        /// <summary>
        /// Start sets this to 1000; Update runs the resting-bodies lock check only when it is zero
        /// and generates objects only when it is nonzero.
        /// </summary>
        public static int drawCount = 5;
        public static int starCount = 0;

        /// <summary>
        /// dragEnd from the previous pass, used as the other end of each brush or eraser segment so
        /// consecutive drag events join into one line.
        /// </summary>
        private static Vector2 preDrag;
        private static int used = 0;

        private static bool isMeshDrawing = false;

        public static bool isStaticObject = true;
        public static bool hasCollider = true;
        public static bool isConvex = false;
        public static bool hasRigid = false;

        public enum Tool { None, Line, Brush, Eraser };
        public static int tool2 = (int)Tool.Brush;
        /// <summary>
        /// Decides which branch reacts: Brush and Eraser paint during drag, Line draws once on
        /// mouse up.
        /// </summary>
        public static Tool tool = Tool.Brush;

        /// <summary>
        /// Paint colour for brush and line; Start overwrites it with blue and DrawWindowGUI lets
        /// the user change it.
        /// </summary>
        public static Color col = Color.yellow;
        public static Color col2 = Color.yellow;

        public static float extrudeWidth = 30;

        private static bool hasPlayed = false;
        /// <summary>
        /// Set from a raycast on press, then overwritten on mouse up with the point derived from
        /// the generated object's bounds.
        /// </summary>
        private static Vector3 spawnLocation;
        private static Vector3 screenStart;
        /// <summary>
        /// Objects generated in this session; Update scans their Rigidbodies to see whether
        /// anything is still moving.
        /// </summary>
        private static List<GameObject> shapes;

        public static TextMesh stars;
        public static TextMesh time;

        public static PhysicMaterial physicalMat;
        public static RigidbodyConstraints constrains;
        public static Texture2D texture;

        /// <summary>
        /// Size the canvases were last built for; OnSceneGUI compares it with the view size to
        /// detect a resize.
        /// </summary>
        public static Vector2 originalSize;

        public static GameObject ending;
        public static bool canErase = true;

        public static bool generateCollider = true;
        public static bool generateRigidbody = true;

        public static bool skipFirstLayer = true;
        /// <summary>
        /// Scene view rectangle captured by EnablePaint; Start sizes both canvases from its width
        /// and height.
        /// </summary>
        private static Rect position;

        [MenuItem("GameDraw/GameDraw 2D/Enable-Disable Paint", priority = 21)]
        static void EnablePaint()
        {
            GameDrawStartup.dragEnabled = false;

            // Acts as a toggle: the first call subscribes OnSceneGUI, and a call while it is
            // registered unsubscribes it and closes the painter window.
            if (!GeneralUtilities.IsEventHandlerRegistered(OnSceneGUI, SceneView.onSceneGUIDelegate))
            {
                // Other scene GUI handlers stay registered; OnSceneGUI is added once.
                SceneView.onSceneGUIDelegate += (OnSceneGUI);
                // currentDrawingSceneView may be null when invoked from a menu, so the else branch
                // uses lastActiveSceneView for the same setup.
                SceneView view = SceneView.currentDrawingSceneView;

                PainterWindow.Init();
                if (view != null)
                {
                    position = SceneView.currentDrawingSceneView.position;
                    // A temporary object at the camera position with zero rotation exists only so
                    // AlignViewToObject turns the view to face along world +Z; it is destroyed
                    // immediately.
                    GameObject viewpoint = new GameObject();
                    viewpoint.transform.position = SceneView.currentDrawingSceneView.camera.transform.position;
                    viewpoint.transform.rotation = Quaternion.Euler(0, 0, 0);
                    view.AlignViewToObject(viewpoint.transform);
                    UnityEngine.Object.DestroyImmediate(viewpoint);
                }
                else
                {
                    position = SceneView.lastActiveSceneView.position;
                    GameObject viewpoint = new GameObject();
                    viewpoint.transform.position = SceneView.lastActiveSceneView.camera.transform.position;
                    viewpoint.transform.rotation = Quaternion.Euler(0, 0, 0);
                    SceneView.lastActiveSceneView.AlignViewToObject(viewpoint.transform);

                    UnityEngine.Object.DestroyImmediate(viewpoint);

                }
                // Start takes the canvas size from position, so it runs after the view is set up.
                Start();
            }
            else
            {
                SceneView.onSceneGUIDelegate -= (OnSceneGUI);
                PainterWindow.CloseWindow();
            }

            // Logged on both enabling and disabling.
            GameDrawAnalytics.LogPage("Paint");


        }

        // ************ GUI **********************
        public static void DrawWindowGUI()
        {
            // Controls are stacked at fixed y positions from 35 to 250. Align Cam copies the scene
            // camera pose into the main camera and makes it orthographic with a size of a third of
            // the view width, e.g. a 900-pixel view gives 300; it does nothing unless all three
            // cameras and views exist.
            if (GUI.Button(new Rect(10, 35, Screen.width - 20, 20), "Align Cam"))
            {
                if (Camera.main != null && SceneView.currentDrawingSceneView != null && SceneView.currentDrawingSceneView.camera != null)
                {
                    Camera.main.orthographic = true;
                    Camera.main.orthographicSize = SceneView.currentDrawingSceneView.position.width / 3;
                    Camera.main.transform.position = SceneView.currentDrawingSceneView.camera.transform.position;
                    Camera.main.transform.rotation = SceneView.currentDrawingSceneView.camera.transform.rotation;
                }
            }


            col = EditorGUI.ColorField(new Rect(10, 70, Screen.width - 20, 20),
                    col);

            // Each toggle button shows the current state as its label, and a click flips the flag.
            string title = "Static";
            if (isStaticObject == false)
            {
                title = "Dynamic";
            }

            if (GUI.Button(new Rect(10, 100, Screen.width - 20, 20), title))
            {
                isStaticObject = !isStaticObject;
            }
            title = "Collider";

            if (hasCollider == false)
            {
                title = "No Collider";
            }

            if (GUI.Button(new Rect(10, 130, Screen.width - 20, 20), title))
            {
                hasCollider = !hasCollider;
            }


            // Convex, Rigid and Width are only shown while a collider is chosen; their values are
            // kept while hidden.
            if (hasCollider)
            {
                title = "Convex";

                if (isConvex == false)
                {
                    title = "Not Convex";
                }

                if (GUI.Button(new Rect(10, 160, Screen.width - 20, 20), title))
                {
                    isConvex = !isConvex;
                }

                title = "Rigid";

                if (hasRigid == false)
                {
                    title = "Not Rigid";
                }

                if (GUI.Button(new Rect(10, 190, Screen.width - 20, 20), title))
                {
                    hasRigid = !hasRigid;
                }

                extrudeWidth = EditorGUI.FloatField(new Rect(10, 220, Screen.width - 20, 20), "Width", extrudeWidth);

            }

            // Texture picker drawn 100 pixels tall, assigned to the shared texture field.
            texture = EditorGUI.ObjectField(new Rect(10, 250, Screen.width - 20, 100), texture, typeof(Texture2D)) as Texture2D;

        }

        public static void OnSceneGUI(SceneView view)
        {
            // When the scene view is resized, both canvases are rebuilt at the new size and
            // cleared, so any unfinished drawing is lost.
            if (originalSize.x != SceneView.currentDrawingSceneView.position.width ||
                originalSize.y != SceneView.currentDrawingSceneView.position.height)
            {
                baseTex = new Texture2D((int)SceneView.currentDrawingSceneView.position.width,
                        (int)SceneView.currentDrawingSceneView.position.height);
                baseTex2 = new Texture2D((int)SceneView.currentDrawingSceneView.position.width,
                        (int)SceneView.currentDrawingSceneView.position.height);

                SetColors(baseTex, new Color(0, 0, 0, 0));
                baseTex2.SetPixels(baseTex.GetPixels());
                baseTex2.Apply();
                originalSize = new Vector2(baseTex.width, baseTex.height);
            }

            if (baseTex != null && view != null)
            {
                Handles.BeginGUI();
                // The canvas is stretched over the whole view, so at zoom 1 each canvas pixel
                // matches one view pixel.
                GUI.DrawTexture(new Rect(0, 0, view.position.width, view.position.height), baseTex);

                // Same teardown as the menu toggle: unsubscribe from scene GUI and close the
                // painter window.
                if (GUI.Button(new Rect(10, 10, 100, 20), "Exit Paint Mode"))
                {
                    SceneView.onSceneGUIDelegate -= (OnSceneGUI);
                    PainterWindow.CloseWindow();
                }
                // Called between BeginGUI and EndGUI so event positions are in view GUI
                // coordinates.
                Update();

                // Drawn after Update, four boxes frame the view: 10-pixel strips along the top,
                // left and right, and a strip 30 pixels above the bottom.
                GUI.Box(new Rect(0, 0, view.position.width, 10), "");
                GUI.Box(new Rect(0, 10, 10, view.position.height - 10), "");
                GUI.Box(new Rect(view.position.width - 10, 10, 10, view.position.height - 10), "");
                GUI.Box(new Rect(10, view.position.height - 30, view.position.width - 10, 10), "");

                Handles.EndGUI();


            }

        }

        private static void Start()
        {
            shapes = new List<GameObject>();
            Texture2D tempTex = new Texture2D(1, 1);
            tempTex.SetPixel(0, 0, new Color(0, 0, 0, 0));
            tempTex.Apply();

            // A large nonzero count keeps the resting-bodies lock check off and lets each mouse up
            // generate an object.
            drawCount = 1000;
            baseTex = new Texture2D((int)position.width,
                    (int)position.height);
            baseTex2 = new Texture2D((int)position.width,
                    (int)position.height);
            originalSize = new Vector2(baseTex.width, baseTex.height);

            col = Color.blue;

            // New textures are not transparent by default, so the visible canvas is cleared and
            // its pixels copied into the second canvas.
            SetColors(baseTex, new Color(0, 0, 0, 0));
            baseTex2.SetPixels(baseTex.GetPixels());
            baseTex2.Apply();

            // Stroke settings used by the line tool: while enabled, DrawLine is also given
            // Color.white and a width of 10.
            stroke = new Stroke();
            stroke.enabled = true;
            stroke.width = 10;




            //Brush on-boarding
            brush = new BrushTool();
            brush.width = 10;
            brush.hardness = 10;

            eraser = new EraserTool();

            //Line On-boarding
            lineTool = new LineTool();



        }

        /// <summary>
        /// Fills every pixel with one colour and uploads it with Apply; the cost grows with the
        /// pixel count, e.g. an 800x600 canvas rewrites 480,000 pixels on every mouse up.
        /// </summary>
        private static void SetColors(Texture2D tex, Color c)
        {
            Color[] pixels = tex.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = c;
            }
            tex.SetPixels(pixels);
            tex.Apply();
        }

        private static void OnMouseEnter()
        {
            drawCursor = true;

        }

        private static void OnMouseExit()
        {
            drawCursor = false;

        }

        /// <summary>
        /// Handles one GUI event per call: press records the gesture start, drag paints segments,
        /// release finishes a line and then generates or clears; preDrag is updated at the end of
        /// every call.
        /// </summary>
        private static void Update()
        {
            // Resets the scene camera rotation each pass so the canvas always maps onto a view
            // facing +Z.
            SceneView.currentDrawingSceneView.camera.transform.rotation = Quaternion.Euler(0, 0, 0);
            // Registering a passive default control makes scene clicks reach this handler instead
            // of selecting objects.
            int controlId = GUIUtility.GetControlID(FocusType.Passive);
            HandleUtility.AddDefaultControl(controlId);


            Rect canvasRect = new Rect(1, 1, baseTex.width * zoom, baseTex.height * zoom);

            Vector2 flippedMouse = Event.current.mousePosition;
            // GUI y grows downward, so it is flipped to count up from the bottom; with a 600-pixel
            // view, mouse y 100 becomes 500.
            flippedMouse.y = SceneView.currentDrawingSceneView.position.height - flippedMouse.y;


            // When the count is zero, the scan stops at the first awake Rigidbody; if none is
            // awake, the time text turns red and further generation is blocked.
            if (drawCount == 0)
            {
                //Once no shape is moving any more, interaction is locked

                bool hasPlayed = false;
                for (int i = 0; i < shapes.Count; i++)
                {

                    Rigidbody[] rigidbodies = shapes[i].GetComponentsInChildren<Rigidbody>();
                    foreach (Rigidbody rig in rigidbodies)
                    {
                        if (rig.IsSleeping() == false)
                        {
                            hasPlayed = true;
                            break;
                        }

                    }
                    if (hasPlayed)
                    {
                        break;
                    }

                }


                if (hasPlayed == false)
                {
                    timeStyle.normal.textColor = Color.red;
                    blockInteraction = true;
                }



            }

            //Check for Mouse
            if (Event.current.button == 0 && Event.current.isMouse && Event.current.rawType == EventType.MouseDown)
            {
                //We use this to help with selection and dragging
                Event.current.Use();
                // Consumes the press so the scene view does not act on it, and records where it
                // happened.
                screenStart = Event.current.mousePosition;
                Ray ray = Camera.current.ScreenPointToRay(Event.current.mousePosition);

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    spawnLocation = hit.point;
                }

                // dragStart is not clamped while dragEnd is clamped to the canvas; both are
                // divided by zoom and rounded. With zoom 1, a flipped mouse at (301.6, 200.2)
                // minus the (1, 1) canvas offset gives (300.6, 199.2), which rounds to (301, 199).
                dragStart = (flippedMouse - new Vector2(canvasRect.x, canvasRect.y));
                dragStart.x = (dragStart.x / zoom);
                dragStart.y = (dragStart.y / zoom);

                //Round these values off to avoid errors
                dragStart.x = Mathf.Round(dragStart.x);
                dragStart.y = Mathf.Round(dragStart.y);

                dragEnd = (flippedMouse - new Vector2(canvasRect.x, canvasRect.y));
                dragEnd.x = Mathf.Clamp(dragEnd.x, 0, canvasRect.width);
                dragEnd.y = Mathf.Clamp(dragEnd.y, 0, canvasRect.height);
                dragEnd.x = (dragEnd.x / zoom);
                dragEnd.y = (dragEnd.y / zoom);

                //Round these values off to avoid errors
                dragEnd.x = Mathf.Round(dragEnd.x);
                dragEnd.y = Mathf.Round(dragEnd.y);
            }

            if (Event.current.button == 0 && Event.current.isMouse && Event.current.rawType == EventType.MouseDrag)
            {
                Event.current.Use();
                Ray ray = Camera.current.ScreenPointToRay(Event.current.mousePosition);

                //Pick brush-pen based on tool
                //Start drawing

                //Should clamp for only width and height
                //The mouse position is dynamic, so we must clamp
                if (dragStart == Vector2.zero)
                    return;

                // Drag events arriving with no recorded press have already returned, so this runs
                // only during a real gesture.
                dragEnd = (flippedMouse - new Vector2(canvasRect.x, canvasRect.y));
                dragEnd.x = Mathf.Clamp(dragEnd.x, 0, canvasRect.width);
                dragEnd.y = Mathf.Clamp(dragEnd.y, 0, canvasRect.height);
                dragEnd.x = (dragEnd.x / zoom);
                dragEnd.y = (dragEnd.y / zoom);

                //Round these values off to avoid errors
                dragEnd.x = Mathf.Round(dragEnd.x);
                dragEnd.y = Mathf.Round(dragEnd.y);

                // Both ends must lie strictly inside a margin of 20 pixels on the left, right and
                // top and 40 at the bottom; on an 800-pixel-wide canvas x must be 21 to 779. A
                // segment outside is skipped, but preDrag still moves.
                if (dragStart.x > 20 && dragStart.x < baseTex.width - 20 && dragStart.y > 40 && dragStart.y < baseTex.height - 20
                && dragEnd.x > 20 && dragEnd.x < baseTex.width - 20 && dragEnd.y > 40 && dragEnd.y < baseTex.height - 20)
                {
                    if (tool == Tool.Brush)
                    {
                        // Paints from the current point back to the previous pass's point, giving
                        // continuous strokes.
                        Brush(dragEnd, preDrag);

                    }
                    else if (tool == Tool.Eraser)
                    {
                        Eraser(dragEnd, preDrag);

                    }
                }


            }

            // Release of a real gesture: the line tool draws once from press to release point,
            // then the gesture is cleared.
            if (Event.current.rawType == EventType.MouseUp && dragStart != Vector2.zero)
            {
                //Mouse Up Event - check for Line drawing

                if (tool == Tool.Line)
                {
                    dragEnd = (flippedMouse - new Vector2(canvasRect.x, canvasRect.y));
                    dragEnd.x = Mathf.Clamp(dragEnd.x, 0, canvasRect.width);
                    dragEnd.y = Mathf.Clamp(dragEnd.y, 0, canvasRect.height);
                    dragEnd.x = (dragEnd.x / zoom);
                    dragEnd.y = (dragEnd.y / zoom);
                    //Round these values off to avoid errors
                    dragEnd.x = Mathf.Round(dragEnd.x);
                    dragEnd.y = Mathf.Round(dragEnd.y);
                    MeshDrawing.NumSamples = AntiAlias;

                    if (dragStart.x > 20 && dragStart.x < baseTex.width - 20 && dragStart.y > 40 && dragStart.y < baseTex.height - 20
                    && dragEnd.x > 20 && dragEnd.x < baseTex.width - 20 && dragEnd.y > 40 && dragEnd.y < baseTex.height - 20)
                    {
                        // With stroke enabled, DrawLine also gets Color.white and the stroke
                        // width; otherwise only the line colour and width are passed.
                        if (stroke.enabled)
                        {
                            baseTex = MeshDrawing.DrawLine(dragStart, dragEnd, (int)lineTool.width, col, baseTex, true, Color.white, (int)stroke.width);

                        }
                        else
                        {
                            baseTex = MeshDrawing.DrawLine(dragStart, dragEnd, (int)lineTool.width, col, baseTex);
                        }
                    }

                }

                //Reset Frame
                dragStart = Vector2.zero;
                // Resetting to zero makes later drag events ignored until the next press.
                dragEnd = Vector2.zero;

            }



            //Now start generating objects after the mouse is released
            if (Event.current.rawType == EventType.MouseUp)
            {
                // Runs on every mouse up, even without a gesture: it either generates an object
                // from the second canvas or only clears both canvases.
                if (drawCount != 0 && blockInteraction == false)
                {
                    // generateObject may return null, in which case the canvases are still cleared
                    // but nothing is placed or recorded.
                    GameObject obj = GenerateMesh.generateObject(baseTex2, out bounds);
                    SetColors(baseTex, new Color(0, 0, 0, 0));
                    baseTex2.SetPixels(baseTex.GetPixels());
                    baseTex2.Apply();
                    // The screen point is near the lower-left of the drawing's bounds, and its
                    // depth comes from getSpawnTranslation.
                    spawnLocation = SceneView.currentDrawingSceneView.camera.ScreenToWorldPoint(new Vector3(bounds.x + 10, bounds.y + bounds.height - 30, getSpawnTranslation()));
                    if (obj != null)
                    {
                        obj.transform.position = spawnLocation;
                        obj.transform.rotation = Quaternion.identity;
                        // Rotated 90 degrees about world X after its rotation is reset to
                        // identity.
                        obj.transform.Rotate(90, 0, 0, Space.World);
                        shapes.Add(obj);
                    }
                }
                else
                {
                    SetColors(baseTex, new Color(0, 0, 0, 0));
                    baseTex2.SetPixels(baseTex.GetPixels());
                    baseTex2.Apply();
                }


            }

            //Need to save this position for Eraser and Brush
            preDrag = dragEnd;
        }

        /// <summary>
        /// Depth at which the screen height exactly fills the vertical field of view, height / (2
        /// tan(fov/2)); with height 600 and a 60 degree field of view, 600 / (2 x 0.577) is about
        /// 520, where one world unit spans roughly one pixel.
        /// </summary>
        private static float getSpawnTranslation()
        {
            return (float)(Screen.height / (2.0 * Mathf.Tan((float)(SceneView.currentDrawingSceneView.camera.fieldOfView * 0.5 * Mathf.Deg2Rad))));
        }


        /// <summary>
        /// A zero previous point is treated as a single dab at p1. Paints into both canvases and
        /// uploads both, so the visible canvas and the generation source stay in step.
        /// </summary>
        private static void Brush(Vector2 p1, Vector2 p2)
        {
            MeshDrawing.NumSamples = AntiAlias;

            if (p2 == Vector2.zero)
            {
                p2 = p1;
            }

            MeshDrawing.PaintLine(p1, p2, brush.width, col, brush.hardness, baseTex, baseTex2);
            baseTex.Apply();
            baseTex2.Apply();

        }


        /// <summary>
        /// Paints Color.white with the eraser's width and hardness through the same PaintLine call
        /// as the brush, again treating a zero previous point as a single dab.
        /// </summary>
        private static void Eraser(Vector2 p1, Vector2 p2)
        {
            MeshDrawing.NumSamples = AntiAlias;

            if (p2 == Vector2.zero)
            {
                p2 = p1;
            }

            //Color.white for eraser
            MeshDrawing.PaintLine(p1, p2, eraser.width, Color.white, eraser.hardness, baseTex, baseTex2);
            baseTex.Apply();

        }





    }



    /// <summary>
    /// Its width is cast to int for DrawLine; Start leaves the default, so lines are 1 pixel wide
    /// unless changed elsewhere.
    /// </summary>
    public class LineTool
    {

        public float width = 1;

        public LineTool()
        {

        }


    }

    /// <summary>
    /// Start keeps both defaults, so erasing uses width 1 and hardness 1.
    /// </summary>
    public class EraserTool
    {

        public float width = 1;

        public float hardness = 1;

        public EraserTool()
        {

        }

    }

    /// <summary>
    /// Start sets width and hardness to 10 each; both are passed to PaintLine on every drag
    /// segment.
    /// </summary>
    public class BrushTool
    {
        public float width = 1;

        public float hardness = 1;

        public float spacing = 10;

        public BrushTool()
        {

        }


    }

    /// <summary>
    /// Its enabled flag decides which DrawLine call the line tool makes, and its width is cast to
    /// int for it.
    /// </summary>
    public class Stroke
    {

        public bool enabled = false;

        public float width = 1;

        public Stroke()
        {

        }
    }







}
