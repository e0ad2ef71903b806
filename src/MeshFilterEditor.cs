/*
 * A custom inspector and scene-view editor for MeshFilter components that puts a mesh into an
 * editing mode run by a GDController and the shared GDManager. OnEnable resolves these references,
 * points the manager's MeshCollider at the mesh or its flipped copy, and adds UndoRedo to the
 * editor's undo callback. OnSceneGUI registers Update with EditorApplication.update once a
 * controller exists. Update, OnInspectorGUI and OnSceneGUI each check that the target is not an
 * asset and the editor is not entering play mode; otherwise they clear the selection and mark the
 * controller unbuilt. OnDisable removes the callbacks and resets the manager's draw flags and
 * collider mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using System;
using System.Linq;
using System.Reflection;
using GameDraw;
using GameDrawEditor;

/// <summary>
/// Replaces Unity's inspector for every MeshFilter, so this editor is created for any selected
/// object with that component, whether or not editing is switched on for it.
/// </summary>
[CustomEditor(typeof(MeshFilter))]
public class MeshFilterEditor : Editor
{

    /// <summary>
    /// Obtained from the manager by UpdateReferences when the target has a shared mesh; it stays
    /// null after wrongTopology has been set.
    /// </summary>
    public GDController controller;
    public GDManager manager;

    public MeshFilter filter;
    /// <summary>
    /// Set when getController throws; after that, UpdateReferences no longer tries to obtain a
    /// controller for this editor instance.
    /// </summary>
    public bool wrongTopology;
    /// <summary>
    /// Counts CleanManager calls. Starting from 0, the first 36 calls only increment it, and the
    /// 37th call (counter 36, above 35) scans the manager lists and resets it.
    /// </summary>
    int counter = 0;
    /// <summary>
    /// True when the target object is stored in the asset database; editing, the undo hookup and
    /// the play-mode teardown paths all branch on it.
    /// </summary>
    bool isAsset = false;
    /// <summary>
    /// When set, the next editing pass in OnSceneGUI resets the selection type to Normal and clears
    /// the flag.
    /// </summary>
    bool isPlaying = false;

    bool checkConsistency = false;
    public List<int> selectedVerticesTemp;

    int skipCounter = 0;

    /// <summary>
    /// Snapshot of the target's world transform, taken in OnEnable and compared in
    /// UpdateManagerTransform to detect movement.
    /// </summary>
    Vector3 tempPos;
    Vector3 tempScale;
    Quaternion tempRotation;

    /// <summary>
    /// Set while scripts compile. The first Update after compiling rebuilds the controller, and
    /// OnSceneGUI skips its editing branch while the flag is set.
    /// </summary>
    bool compiling = false;
    /// <summary>
    /// When isAlt is set, lastTool and beforeAltTool hold Unity's tool and GDEditor's tool so that
    /// both can be restored on the first scene event without Alt held.
    /// </summary>
    bool isAlt = false;
    Tool lastTool = Tool.None;
    Tool beforeAltTool;

    KeyCode lastKey;

    /// <summary>
    /// Shared by all instances. OnSceneGUI shows only the notice and the enable button while this
    /// is true or the controller is disabled; pressing that button sets it to false.
    /// </summary>
    public static bool GDDisabled = true;
    /// <summary>
    /// Whether the scene-view notice has been hidden. It is loaded from EditorPrefs in OnEnable and
    /// replaced by the manager's flag in CheckConflict whenever a manager exists.
    /// </summary>
    public static bool messageRead = false;

    /// <summary>
    /// Its GUI is drawn only in the optimize tab (mainSelectionNum 2).
    /// </summary>
    GDDecimator decimator = new GDDecimator();


    void OnEnable()
    {
        messageRead = EditorPrefs.GetBool("GDMessage", false);
        MeshFilter targ = (MeshFilter)target;
        //initial set up of GD mesh
        if (targ.sharedMesh != null)
        {

            // The transform snapshot lets UpdateManagerTransform move the manager only after the
            // target has actually moved.
            if (targ != null && targ.gameObject != null) {
                isAsset = AssetDatabase.Contains(targ.gameObject);
                tempPos = targ.transform.position;
                tempScale = targ.transform.lossyScale;
                tempRotation = targ.transform.rotation;
            }
            // For an asset target nothing is set up, including the undo callback.
            if (!isAsset)
            {
                // Setup runs when editing is on globally or the controller already exists and is
                // enabled.
                if (!GDDisabled || (controller != null && !controller.disabled))
                {
                    UpdateReferences();

                    GDEditor.SetActiveObject(controller, manager, targ);

                    // The manager's MeshCollider is added on demand and given the same mesh the
                    // manager draws: the flipped copy when drawFlipped is set, otherwise the
                    // target's shared mesh.
                    MeshCollider collider = manager.GetComponent<MeshCollider>();
                    if (collider == null)
                    {
                        collider = manager.gameObject.AddComponent<MeshCollider>();
                    }
                    if (manager.drawFlipped)
                    {
                        collider.sharedMesh = manager.flippedMesh;
                    }
                    else
                    {
                        collider.sharedMesh = targ.sharedMesh;
                    }
                }



                // The private undoRedoPerformed delegate is reached through reflection; this
                // editor's UndoRedo is added beside the other listeners and removed in OnDisable.
                FieldInfo info = typeof(EditorApplication).GetField("undoRedoPerformed", BindingFlags.NonPublic | BindingFlags.Static);
                // Delegate.Combine returns a new invocation list holding the existing listeners
                // plus UndoRedo. Removal in OnDisable works with a fresh delegate because
                // delegates compare equal by target and method.
                info.SetValue(null, Delegate.Combine((Delegate)info.GetValue(null), new EditorApplication.CallbackFunction(UndoRedo)));

            }
        }    
    }

    /// <summary>
    /// Lazily resolves manager, then controller. A controller is requested with false only when the
    /// target has a shared mesh. If a controller exists but has no selection, getController is
    /// called again with true, and its result is not stored, so the existing controller field is
    /// kept.
    /// </summary>
    void UpdateReferences()
    {
        if (manager == null)
        {
            manager = GDManager.getManager();
        }
        if (controller == null && !wrongTopology)
        {
            try
            {
                filter = (MeshFilter)target;

                if (filter != null && filter.sharedMesh != null)
                {
                    controller = manager.getController(filter.gameObject, false);
                }

            }
            catch
            {
                // Any exception from getController is taken as an unsupported mesh, and the flag
                // stops later attempts.
                wrongTopology = true;
            }
        }
        else if (controller != null && controller.selection == null) {
            manager.getController(filter.gameObject, true);
        }
    }

    /// <summary>
    /// Removes index pairs from manager.objects and manager.controllers where either entry is null,
    /// removing at the same index in both so the lists stay aligned. It only scans when both lists
    /// have equal length, and each RemoveAt is guarded by a length check.
    /// </summary>
    public void CleanManager()
    {
        if (counter > 35)
        {
            if (manager.objects.Count == manager.controllers.Count)
            {
                for (int j = 0; j < manager.objects.Count; j++)
                {
                    if (manager.objects[j] == null || manager.controllers[j] == null)
                    {
                        if (manager.objects.Count > j)
                        {
                            manager.objects.RemoveAt(j);
                        }
                        if (manager.controllers.Count > j)
                        {
                            manager.controllers.RemoveAt(j);
                        }

                    }
                }
            }


            // The counter is reset whether or not the scan ran, so the next scan again comes 37
            // calls later.
            counter = 0;
        }
        else
        {
            counter++;
        }
    }

    /// <summary>
    /// Undo or redo throws away the built mesh. The selection is restored from the last buffer, if
    /// any, before CheckAndBuild, so the rebuild and the triangle list refresh see it.
    /// </summary>
    public void UndoRedo()
    {
        if (controller == null)
        {
            return;
        }
        // Clearing built and the cached GD mesh keeps CheckAndBuild from reusing the state from
        // before the undo.
        controller.built = false;
        controller._gdmesh = null;

        if (controller.buffers.Count > 0)
        {
            controller.selection = controller.buffer.selection;
        }
        controller.CheckAndBuild(false);

        SceneView.RepaintAll();
        // While transformed is set, OnSceneGUI does not draw transform handles.
        GDEditor.transformed = true;

        GameDraw.GDMesh.GDMeshUtils.RefreshTriangleList(controller);

        GDEditor.UpdateCenter();
    }


    /// <summary>
    /// Called each editor tick once OnSceneGUI has added it to EditorApplication.update. It
    /// re-resolves references when the controller, its mesh or its selection is missing, then does
    /// the per-frame editing work, or, for assets and play mode, clears the selection and the built
    /// mesh.
    /// </summary>
    public void Update()
    {
        if (controller == null || controller.mesh == null || controller.selection == null)
        {
            UpdateReferences();
            controller.built = false;
        }

        if (!GDDisabled || (controller != null && !controller.disabled))
        {

            //Force Garbage Collection if necessary
            GDEditor.forceGCPended();

            // During compilation the selection is cleared and the rest of the frame is skipped.
            // The compiling flag triggers a rebuild on the first frame after compiling ends.
            if (EditorApplication.isCompiling)
            {
                compiling = true;
                controller.selection.Clear();
                return;
            }

			if (!isAsset && !EditorApplication.isPlayingOrWillChangePlaymode)
            {
                UpdateReferences();

                MeshFilter targ = (MeshFilter)target;

                // With no active controller anywhere, this target's controller is fetched again
                // and made the active one.
                if (GDManager.activeController == null)
                {
                    manager = GDManager.getManager();
                    controller = manager.getController(targ.gameObject, false);
                    GDEditor.SetActiveObject(controller, manager, targ);
                }

                // First frame after compiling: built is cleared so CheckAndBuild does not reuse
                // the state from before the compile.
                if (compiling)
                {
                    compiling = false;
                    controller.built = false;
                    controller.CheckAndBuild(false);
                }

                if (targ!=null && targ.sharedMesh != null )
                {

                    //Force Repaint if necessary
                    if (GDEditor.forceRepaint)
                    {
                        // forceRepaint is consumed here, so one request causes one inspector
                        // repaint.
                        Repaint();
                        GDEditor.forceRepaint = false;
                    }
                    //Perform updates and transformation
                    if (controller != null && !controller.disabled && !controller.locked && controller.built)
                    {
                        CleanManager();

                        GDEditor.UpdatePivot();

                        // In the edit tab (mainSelectionNum 1) the material array length is kept
                        // in step with the mesh.
                        if (controller.gui.mainSelectionNum == 1)
                        {
                            GDEditor.EnsureMaterialsLength();

                        }

                        GDEditor.TransformMesh();

                    }

                    // Runs even when the controller is disabled, locked or unbuilt, so the manager
                    // keeps following the target.
                    UpdateManagerTransform();
                }

            }
            else
            {

                // Asset target or play mode: selected vertices are cleared, the tool goes back to
                // Move, and the built mesh is dropped so a fresh build happens when editing
                // resumes.
                if (controller != null && controller.selection != null && controller.selection.selectedVertices != null)
                {
                    controller.selection.selectedVertices.Clear();
                }
                GDEditor.tool = Tool.Move;
                if (controller != null)
                {
                    controller.built = false;
                    controller._gdmesh = null;
                }
            }
        }
         
    }

    /// <summary>
    /// Uses the filter set by UpdateReferences. The chained assignments store the assigned filter
    /// values in the snapshot. For example, an object with local scale 2 under a parent of scale 3
    /// has lossy scale 6, so the manager gets local scale 6 and tempScale becomes 6.
    /// </summary>
    public void UpdateManagerTransform() {
        if (filter != null)
        {
            // The manager follows the filter when its position, rotation or lossy scale has
            // changed since the last snapshot. The filter's lossy scale becomes the manager's
            // local scale.
            if (tempPos != filter.transform.position 
            || tempRotation != filter.transform.rotation 
            || tempScale != filter.transform.lossyScale)
            {
                tempPos = manager.transform.position = filter.transform.position;
                tempRotation = manager.transform.rotation = filter.transform.rotation;
                tempScale = manager.transform.localScale = filter.transform.lossyScale;
            }
        }

    }


    /// <summary>
    /// Returns false unconditionally, so in OnSceneGUI only the compiling flag can send control to
    /// the branch that records tools and returns.
    /// </summary>
    public bool isArrows()
    {
        return false;
    }

    /// <summary>
    /// Draws the default inspector, then, for a non-asset target outside play mode, the enable
    /// toggle and the tab GUI. Shift and Control are copied to GDEditor first so the tab drawers
    /// can read them.
    /// </summary>
    public override void OnInspectorGUI()
    {

        GDEditor.isShift = Event.current.shift;
        GDEditor.isControl = Event.current.control;

        DrawDefaultInspector();

        if (!isAsset && !EditorApplication.isPlayingOrWillChangePlaymode)
        {

            MeshFilter targ = (MeshFilter)target;

            if (targ != null && targ.sharedMesh != null)
            {
                // The toggle and tabs appear only once a controller exists. Until then, a target
                // with a mesh shows just the default inspector.
                if( controller != null ){
                    UpdateReferences();
                  
                    if (EditorUtility.IsPersistent(targ.sharedMesh) || controller != null)
                    {

                     
                        bool disabled =
                            EditorGUILayout.Toggle("Toggle GameDraw", controller.disabled);
                        GDEditor.useOldGUI = EditorGUILayout.Toggle("Use Old GUI", GDEditor.useOldGUI);

                        // WelcomeScreen opens and an analytics page is logged only when the toggle
                        // actually changes, not on every repaint.
                        if (disabled != controller.disabled)
                        {
                            if (disabled == false)
                            {
                                WelcomeScreen.Init();
                                GameDrawAnalytics.LogPage("Enable GameDraw");
                            }
                            else { 
                                GameDrawAnalytics.LogPage("Disable GameDraw");
                            }

                            controller.disabled = disabled;

                        }

                        controller.disabled = disabled;



                        // Tabs by mainSelectionNum: 0 general, 1 edit (drawn only after a
                        // successful build), 2 optimize and decimator, 3 UV, 4 create, 5 sculpt.
                        // Values 6 and 7 open a window or page and fall back to 0.
                        if (!controller.disabled && GDEditor.useOldGUI)
                        {

                            GUIHelper.LoadForEditor();

                            GDEditor.DrawMeshSelector();

                            GUILayout.Space(10);
                            GDEditor.DrawMainToolbar();

                            if (controller.gui.mainSelectionNum == 0)
                            {
                                GDEditor.DrawGeneral();

                            }
                            else if (controller.gui.mainSelectionNum == 1)
                            {
                                controller.CheckAndBuild(false);
                      

                                if (controller.built)
                                {
                                    GDEditor.DrawEditGUI();
                                }

                            }
                            else if (controller.gui.mainSelectionNum == 2)
                            {

                                GDEditor.DrawOptimizeGUI();


                                decimator.DrawGUI();
                            }
                            else if (controller.gui.mainSelectionNum == 3)
                            {
                                GDEditor.DrawUVGUI();
                            }
                            else if (controller.gui.mainSelectionNum == 4)
                            {
                                GDEditor.DrawCreateGUI(0);
                            }
                            else if (controller.gui.mainSelectionNum == 5)
                            {
                                // Sculpting needs a selectedMesh other than 0, so 0 is changed to
                                // 1 before the sculpt GUI is drawn.
                                if (controller.selectedMesh == 0)
                                {
                                    controller.selectedMesh = 1;
                                }
                                GDEditor.DrawSculptGUI();
                            }
                            else if (controller.gui.mainSelectionNum == 6)
                            {
                                // Resetting to 0 makes this tab act like a button: the window
                                // opens once and the next repaint shows the general tab.
                                controller.gui.mainSelectionNum = 0;
                                WarehouseWindow.Init();
                            }
                            else if (controller.gui.mainSelectionNum == 7)
                            {
                                Help.BrowseURL("http://docs.example");
                                controller.gui.mainSelectionNum = 0;
                            }


                            // In the UV tab, a Z key event refreshes the UVs and repaints every
                            // scene view.
                            if (controller.gui.mainSelectionNum == 3)
                            {
                                //undo and rebuild for UV
                                if (Event.current.keyCode == KeyCode.Z)
                                {
                                    GDEditor.RefreshUV();
                                    SceneView.RepaintAll();
                                }
                            }
                        }

                    }
                    else {
                        // Shows a notice and a save button.
                        GUILayout.TextArea("The mesh is not persistant and need to be saved in order to be edited!",GUILayout.Height(50));
                        SaveNow();
                    }
		}
            }
            else
            {
                // With no shared mesh, the primitives panel is drawn under the default inspector.
                base.OnInspectorGUI();
                Primitives.drawInspector(0);
            }

        }
        else {
            // Asset target or play mode: the selection is cleared and reset to Normal, and the
            // built mesh is dropped.
            if (controller != null)
            {
               
                if (controller.selection != null)
                {
                    controller.selection.Clear();
                    controller.selection.selectionType = MeshSelection.SelectionType.Normal;
                }
                
                controller.built = false;
                controller._gdmesh = null;
            }
        }

    }

    /// <summary>
    /// Draws a save button. On click it asks for a path inside the project and writes the mesh as a
    /// .asset file. A mesh already in the asset database is first copied with Instantiate, because
    /// one object cannot belong to two assets. An empty path, as when the dialog is cancelled,
    /// writes nothing.
    /// </summary>
    void SaveNow()
    {
        MeshFilter targ = (MeshFilter)target;
        GUIHelper.LoadForEditor();

        if (GUILayout.Button(GUIHelper.saveContent[0]) && targ != null)
        {

            string filePath = EditorUtility.SaveFilePanelInProject(
                "Save Model as an asset", targ.mesh.name + ".asset", "asset",
                "Please enter a file name to save the model as an asset to");

            if (filePath.Length != 0)
            {
                if (AssetDatabase.Contains(targ.mesh))
                {

                    AssetDatabase.CreateAsset(UnityEngine.Object.Instantiate(targ.mesh) as Mesh, filePath);
                }
                else
                {

                    AssetDatabase.CreateAsset(targ.mesh, filePath);
                }

            }
        }
    }

    /// <summary>
    /// Created once on first use and shared by all instances.
    /// </summary>
    public static GUIStyle messageStyle;

    /// <summary>
    /// Draws the scene-view notice and its Hide button near the bottom edge, placed by absolute
    /// Rects computed from Screen size. It is called inside the Handles GUI block that OnSceneGUI
    /// opens.
    /// </summary>
    void CheckConflict()
    {
        if (messageStyle == null)
        {
            messageStyle = new GUIStyle();
            messageStyle.wordWrap = true;
            messageStyle.normal.textColor = Color.white;
            messageStyle.stretchWidth = true;
        }

        if (manager != null)
        {
            // When a manager exists, its flag takes precedence over the value read from
            // EditorPrefs.
            messageRead = manager.messageRead;
        }

        //Message
        if (!messageRead)
        {
            GUILayout.BeginHorizontal();


            GUI.Label(new Rect(10, Screen.height - 80, Screen.width - 60, 40), "IMPORTANT: GameDraw does not work while Lightmap, Navigation or Occlusion culling windows are open since they own the sceneview! please close them to use GameDraw.", messageStyle);

            if (GUI.Button(new Rect(Screen.width - 50, Screen.height - 80, 40, 20), "Hide"))
            {
                messageRead = true;
                if (manager != null)
                {
                    manager.messageRead = true;
                }
                EditorPrefs.SetBool("GDMessage", false);
            }

            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Handles each scene-view event. When editing is off for this target, it draws only the notice
    /// and an enable button. Otherwise it registers Update, restores tools after Alt, sends the
    /// event to editing calls chosen by tab, mouse button and active tool, and then syncs Unity's
    /// tool with GDEditor.tool.
    /// </summary>
    void OnSceneGUI()
    {

        if (controller == null || controller.mesh == null )
        {
            UpdateReferences();
            // A filter without a mesh gets no controller; there is nothing to draw for it.
            if (controller == null)
                return;
            controller.built = false;
        }

        MeshFilter targ = (MeshFilter)target;
        if (targ.sharedMesh != null)
        {
            GUIHelper.LoadForEditor();

            //Disabled from GameDraw

            if (GDDisabled || (controller != null && controller.disabled))
            {
                Handles.BeginGUI();

                CheckConflict();

                EditorUtility.ClearProgressBar();

                // Pressing the enable button turns editing on both globally and for this
                // controller, and sets up the collider as OnEnable does. The progress bar is
                // cleared again later in the same event.
                if (GUI.Button(new Rect(5, 5, 40, 40), GUIHelper.mainContent[8]))
                {
                    UpdateReferences();

                    GDEditor.SetActiveObject(controller, manager, targ);

                    EditorUtility.DisplayProgressBar("Processing Mesh", "Processing model information for GameDraw, please wait.", 0.50f);
                    GameDrawAnalytics.LogPage("GameDraw 0.869 f10");

                    GDDisabled = false;
                    GDEditor.UpdateHighlight();

                    controller.disabled = false;


                    MeshCollider collider = manager.GetComponent<MeshCollider>();
                    if (collider == null)
                    {
                        collider = manager.gameObject.AddComponent<MeshCollider>();
                    }
                    if (manager.drawFlipped)
                    {
                        collider.sharedMesh = manager.flippedMesh;
                    }
                    else
                    {
                        collider.sharedMesh = targ.sharedMesh;
                    }
                }


                EditorUtility.ClearProgressBar();


                Handles.EndGUI();

                return;
            }


            if (controller != null)
            {
                // OnSceneGUI runs for every event, so the registration check keeps Update from
                // being added more than once.
                if (!GeneralUtilities.IsEventHandlerRegistered(new EditorApplication.CallbackFunction(Update), EditorApplication.update))
                {
                    EditorApplication.update += Update;
                }

                if (!isArrows() && !compiling)
                {
                    //Hack to disable notification in SceneView
                    if (SceneView.currentDrawingSceneView != null && Event.current.rawType == EventType.mouseDown)
                    {
                        SceneView.currentDrawingSceneView.RemoveNotification();
                    }

                    GDEditor.isShift = Event.current.shift;
                    GDEditor.isControl = Event.current.control;

                    if (!isAsset && !EditorApplication.isPlayingOrWillChangePlaymode
                        && (!Event.current.alt))
                    {

                        // First event without Alt after Alt was recorded: both tool values go back
                        // to what they were.
                        if (isAlt)
                        {
                            isAlt = false;
                            GDEditor.tool = beforeAltTool;
                            Tools.current = lastTool;
                        }

                        //Handle sculpting
                        if (controller.gui.mainSelectionNum == 5)
                        {
                            GDEditor.HandleSculpt();
                        }

                        //Handle editing
                        if (controller != null && !controller.disabled && controller.GDMesh != null && !controller.locked && controller.built)
                        {

                            var mesh = controller.GDMesh;


                            if (isPlaying)
                            {
                                controller.selection.selectionType = MeshSelection.SelectionType.Normal;
                                isPlaying = false;
                            }

                            UpdateReferences();

                            if (controller != null && controller.selection != null)
                            {
                                // Selection lookup tables are refreshed before any selection code
                                // runs in this event.
                                controller.selection.UpdateTables();
                            }

                            if (controller.gui.mainSelectionNum == 1)
                            {
                                // Brush selection on mouse drag. The y coordinate is flipped
                                // because GUI y grows downward while screen y grows upward: mouse
                                // y 100 on a 600-pixel screen gives 500. The return skips the tool
                                // sync and repaint below.
                                if (controller.gui.SelectionByBrush && Event.current.rawType == EventType.MouseDrag)
                                {
                                    Vector3 mousepos = new Vector3(Event.current.mousePosition.x, Screen.height - Event.current.mousePosition.y, 0);
                                    GDEditor.SelectionByBrush(controller.gui.SelectionBrushTexture, mousepos, controller.selection.selectedVerticesIDs.ToArray(), controller.gui.SoftSelectionBrushRadius, controller.transform);
                                    GDEditor.DrawSelection();
                                    return;
                                }
                                else if (GUIUtility.hotControl == 0 &&
                                    ((GDEditor.tool == Tool.View) || ((int)GDEditor.tool == -1)) &&
                                    Event.current.button == 0)
                                {

                                    //CUT TOOL
                                    if (GDEditor.isCut)
                                    {
                                        GDEditor.DrawCutLine();
                                    }
                                    else
                                    { //SELECT AND TRANSFORM
                                        GDEditor.DrawSelection();
                                        GDEditor.HandleSelection();

                                        GDEditor.HighlightSelection();

                                    }

                                }
                                else
                                {

                                    // Left button with another tool or a held handle: the first of
                                    // cut, slice and pivot that is active is drawn, otherwise the
                                    // selection with its handles. Selection handling follows for
                                    // every case, and dragging follows except under View.
                                    if (Event.current.button == 0)
                                    {


                                        if (GDEditor.isCut)
                                        { //CUT TOOL

                                            GDEditor.HandleDragCut();

                                            GDEditor.DrawCutLine();

                                        }
                                        else if (GDEditor.isSlice)
                                        { //SLICE TOOL

                                            GDEditor.DrawSliceHandle();

                                        }
                                        else if (GDEditor.movePivot)
                                        { // OBJECT TOOLS
                                            GDEditor.DrawPivotHandles();

                                        }
                                        else
                                        {
                                            //DRAW SELECTION
                                            GDEditor.DrawSelection();

                                            GDEditor.HighlightSelection();
                                            // A handle was used earlier and none is held now, so
                                            // the collider is refreshed once the drag has ended.
                                            if (GDEditor.lastHandleID != 0 && GUIUtility.hotControl == 0)
                                            {
                                                controller.UpdateCollider();
                                            }

                                            if (!GDEditor.transformed)
                                            {
                                                GDEditor.drawTransformHandles();
                                            }

                                        }

                                        GDEditor.HandleSelection();
                                        if (GDEditor.tool != Tool.View)
                                        {
                                            GDEditor.DragSelection();
                                        }


                                    }
                                    else if (Event.current.button == 1)
                                    {
                                        GDEditor.DrawSelection();
                                    }

                                }

                                // Unity's current tool is copied into GDEditor.tool unless it is
                                // View or -1. Unity's tool is then set to None whenever the
                                // editor's tool is not View, which hides Unity's built-in handles
                                // so only GDEditor's handles appear.
                                if (Tools.current != Tool.View && (int)Tools.current != -1)
                                {
                                    GDEditor.tool = Tools.current;
                                }
                                else if(Tools.current==Tool.View)
                                {
                                    GDEditor.tool = Tool.View;
                                }

                                if (GDEditor.tool != Tool.View)
                                {
                                    Tools.current = Tool.None;
                                }

                                SceneView.RepaintAll();

                                // GUI changes mark the target, the manager and this editor dirty.
                                if (GUI.changed)
                                {
                                    EditorUtility.SetDirty(target);
                                    EditorUtility.SetDirty(manager);
                                    EditorUtility.SetDirty(this);
                                }

                                //Refactored mesh needs to be applied to the warehouse items!
                                if (controller.gui.editSelectionNum == 1)
                                {
                                    if (controller.gui.CreateStatesFromMesh && controller.gui.ImportedMesh != null)
                                    {

                                        SOLRABEXCharacterImport.CheckForChanges(controller.characterCustomizer.reference.root, controller.gui.ImportedMesh, controller);

                                        controller.gui.CreateStatesFromMesh = false;
                                    }

                                    CharacterCustomizerEditor.DrawSceneGUI(this.controller);
                                }

                            }
                            else if (controller.gui.mainSelectionNum == 3)
                            {
                                GDEditor.DrawSelection();

                            }

                        }
                        else
                        {
                            // No built GD mesh yet: the manager is asked for this object's
                            // controller again, and the returned value is not stored.
                            MeshFilter currFilter = (MeshFilter)target;

                            if (currFilter.sharedMesh != null)
                            {
                                manager.getController(currFilter.gameObject, false);
                            }

                        }

                    }
                    else
                    {
                        // While Alt is held, the event is left to Unity's own scene navigation.
                        if (Event.current.alt)
                        {

                            //ARROWS OF EDITOR
                            return;
                        }
                        else { 
                        //BLOCK EDITING IN PLAY MODE
                            if (controller != null)
                            {
                                // Asset target or play mode: the built mesh is dropped so it is
                                // rebuilt when editing resumes.
                                controller.built = false;
                                controller._gdmesh = null;
                            }


                        }

                    }
                }
                else
                {
                    // Reached only while compiling, since isArrows always returns false. The tools
                    // are recorded and isAlt is set, so they are restored on the first event that
                    // reaches the editing branch without Alt.
                    isAlt = true;
                    lastTool = Tools.current;
                    beforeAltTool = GDEditor.tool;

                    return;
                }


                // The scene-view overlay GUI is drawn only when the old inspector GUI is off; the
                // early returns above skip it.
                if (!GDEditor.useOldGUI)
                {
                    Handles.BeginGUI();
                    GDEditor.DrawSceneGUI();
                    Handles.EndGUI();
                }

            }




        }


    }


    /// <summary>
    /// Removes UndoRedo from the undo callback, unregisters Update for non-asset targets, drops the
    /// cached GD mesh, clears the manager's draw flags and detaches the collider's mesh.
    /// </summary>
    void OnDisable()
    {
        FieldInfo info = typeof(EditorApplication).GetField("undoRedoPerformed", BindingFlags.NonPublic | BindingFlags.Static);
        info.SetValue(null, Delegate.Remove((Delegate)info.GetValue(null), new EditorApplication.CallbackFunction(UndoRedo)));

        if (manager != null)
        {
            if (!isAsset)
            {
                EditorApplication.update -= Update;
            }

            if (controller != null)
            {
                controller._gdmesh = null;
            }

            manager.drawTriangles = false;
            manager.drawElements = false;
            manager.drawFlipped = false;

            MeshCollider collider = manager.GetComponent<MeshCollider>();
            if (collider != null)
            {
                collider.mesh = null;
            }
        }
    }
}
