/*
 * An editor window for the layered 2D point outlines of a detail data asset. Init binds the asset,
 * its reference image and a helper utility. On each OnGUI pass, the window merges every layer's
 * points into one list and draws a settings panel at the right edge. Pressing Trace binarizes the
 * texture, traces it into curves, and rebuilds the layers through updatePoints. Each point is then
 * drawn as a tiny draggable window, and a moved point is written back into its own layer. The
 * trace settings start from UnityTrace's static values, and tracing writes them back.
 */
using UnityEditor;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameDraw;
using GameDrawEditor;

public class DetailDataEditorWindow : EditorWindow {
    public float scale = 100;
    public Rect[] windowRects;

    int threshold = 130;
    /// <summary>
    /// These defaults are read from UnityTrace's static settings once, when the window object is
    /// created.
    /// </summary>
    int ignoreArea = UnityTrace.turdsize;
    float tolerance = (float)UnityTrace.opttolerance;
    float cornerThreshold = (float)UnityTrace.alphamax;
    bool optimize = UnityTrace.curveoptimizing;
    Color color = Color.yellow;
    int fontSize = 6;
    bool bold = true;
    bool showTexture = true;

    Vector2 tempVec = new Vector2();
    Vector2 scrollPos = new Vector2();

    public int index = 0;
    public int selection;
    public string[] options = { "Draw", "Trace" };
    GUIStyle style = null;
    SOLRABEXDetailData data;
    List<Vector2> uvs;
    public Texture2D texture;
    System.Collections.ArrayList curves;
    int selectedLayer = 0;
    GO2DUtility utility = null;

    public static void Init() {
    }
    /// <summary>
    /// Opens or focuses the single window and points it at the given asset. The window's texture
    /// starts as the asset's stored reference image.
    /// </summary>
    public static void Init(ref SOLRABEXDetailData data) {
        DetailDataEditorWindow w = (DetailDataEditorWindow)EditorWindow.GetWindow(typeof(DetailDataEditorWindow));
        w.autoRepaintOnSceneChange = true;
        w.data = data;
        w.texture = data.referenceImage;
        w.utility = new GO2DUtility();
        w.utility.element2D = data; 

        GameDrawAnalytics.LogPage("2Dto3D");
    }

    Vector2 scroll = Vector2.zero;
    Vector2 scrollGUI = Vector2.zero;

    /// <summary>
    /// The steps run in a fixed order: make sure layers exist, rebuild the point and rect buffers,
    /// draw the panel, then draw and move the point windows.
    /// </summary>
    void OnGUI() {
        if (data != null) {
            if (data.layers == null) { data.layers = new List<DetailDataLayer>(); } else if (data.layers.Count == 0) { data.layers.Add(new DetailDataLayer()); }
            if (style == null) {
                style = new GUIStyle();
                style.normal.textColor = Color.yellow;
                style.hover.textColor = Color.red;
                style.onHover.textColor = Color.red;
            }
            if (data.layers == null || data.layers.Count == 0) { 
                data.layers = new List<DetailDataLayer>();
                data.layers.Add(new DetailDataLayer());
            }
            // count is the total number of points in non-null layers. windowRects is sized to
            // match, so point window i uses rect i.
            int count = 0;
            for (int i = 0; i < data.layers.Count; i++) {
                if (data.layers[i] != null) {
                    if (data.layers[i].points != null) {
                        count += data.layers[i].points.Count;
                    }
                }
            }
            windowRects = new Rect[count];
            uvs = new List<Vector2>();
            // uvs keeps layer order, first layer's points first. The drag loop below depends on
            // this order to map a flat index back to its layer.
            foreach (DetailDataLayer l in data.layers) {
                if (l.points != null) { 
                    uvs.AddRange(l.points);
                }
            }
            // Because selection is set to 1 just before the switch, the Trace panel is what gets
            // drawn.
            selection = 1;
            switch(selection) {
                case (0):
                    style = new GUIStyle();
                    style.normal.textColor = Color.yellow;
                    style.hover.textColor = Color.red;
                    style.onHover.textColor = Color.red;
                break;
                case (1):
                    texture = (Texture2D)EditorGUI.ObjectField(new Rect(Screen.width - 200, 40, 190, 190), texture, typeof(Texture2D));
                    data.referenceImage = texture;
                    ignoreArea = EditorGUI.IntField(new Rect(Screen.width - 200, 230, 190, 20), "Ignore Area", ignoreArea);
                    tolerance = EditorGUI.FloatField(new Rect(Screen.width - 200, 250, 190, 20), "Tolerance", tolerance);
                    cornerThreshold = EditorGUI.FloatField(new Rect(Screen.width - 200, 280, 190, 20), "Corner Threshold", cornerThreshold);
                    optimize = EditorGUI.Toggle(new Rect(Screen.width - 200, 310, 190, 20), "Optimize", optimize);
                    threshold = EditorGUI.IntField(new Rect(Screen.width - 200, 340, 190, 20), "Threshold", threshold);

                    // The threshold is kept within 0 to 255, so an entry of 300 becomes 255 and -5
                    // becomes 0.
                    if (threshold > 255) { threshold = 255; }
                    if (threshold < 0) { threshold = 0; }

                    if (GUI.Button(new Rect(Screen.width - 200, 370, 190, 20), "Trace")) {
                        string path = AssetDatabase.GetAssetPath(data.referenceImage);
                        Debug.Log(path);
                        // The importer is switched to readable RGBA32 and reimported before
                        // binarization, so that step can read the texture's pixels.
                        TextureImporter ti = (TextureImporter)AssetImporter.GetAtPath(path);
                        if (!ti.isReadable) {
                            ti.textureFormat = TextureImporterFormat.RGBA32;
                            ti.isReadable = true;
                            AssetDatabase.ImportAsset(path, ImportAssetOptions.ForceUpdate);
                        }
                        curves = new ArrayList();
                        // The panel values are copied into UnityTrace's static settings before
                        // tracing, and they stay set for any later trace.
                        UnityTrace.alphamax = cornerThreshold;
                        UnityTrace.curveoptimizing = optimize;
                        UnityTrace.opttolerance = tolerance;
                        UnityTrace.turdsize = ignoreArea;
                        // bin is the thresholded image, and the trace call fills curves with the
                        // traced outlines.
                        bool[,] bin = UnityTrace.BitMapToBinary(texture, threshold);
                        UnityTrace.UnityTrace_trace(bin, curves);
                        curves.TrimToSize();
                        // updatePoints replaces every existing layer, so any hand-dragged points
                        // are lost when Trace is pressed.
                        updatePoints();
                        EditorUtility.SetDirty(data);
                    }

                    color = EditorGUI.ColorField(new Rect(Screen.width - 200, 400, 190, 20), "Color", color);
                    fontSize = EditorGUI.IntField(new Rect(Screen.width - 200, 430, 190, 20), "Size", fontSize);
                    bold = EditorGUI.Toggle(new Rect(Screen.width - 200, 460, 190, 20), "Bold", bold);
                    showTexture = EditorGUI.Toggle(new Rect(Screen.width - 200, 490, 190, 20), "Background", showTexture);
                    style.normal.textColor = color;
                    style.fontSize = fontSize;
                    // Inside the group, coordinates are relative, so the utility's inspector draws
                    // within this 190 by 100 area.
                    GUI.BeginGroup(new Rect(Screen.width - 200, 520, 190, 100));
                    utility.CustomInspectorWindow();
                    GUI.EndGroup();

                    if (bold) { style.fontStyle = FontStyle.Bold; } else { style.fontStyle = FontStyle.Normal; }
                    // The background is drawn at the texture's pixel size from the window origin,
                    // but only once a trace has produced curves. This lets the points, which are
                    // in texture pixel space, line up over it.
                    if (curves != null) { 
                        if (showTexture) { 
                            GUI.DrawTexture(new Rect(0, 0, texture.width, texture.height), texture);
                        }
                    }
                break;
            }

            bool hasChanged = false;
            BeginWindows ();

            // Each point becomes a 2 by 2 window at its position. GUILayout.Window returns the
            // rect after any drag handled in this event.
            for (int i = 0; i < uvs.Count; i++) {
                tempVec = uvs[i];
                windowRects[i] = new Rect(uvs[i].x, uvs[i].y , 2, 2);
                Rect position = GUILayout.Window (i, windowRects[i], DoWindow, "", style);
                // A returned position that differs from the point means the user dragged it.
                if (position.x != uvs[i].x || position.y != uvs[i].y) {
                    var diff = new Vector2(position.x, position.y) - new Vector2(windowRects[i].x, windowRects[i].y); 
                    // windowRects[i] was set from uvs[i], so adding diff moves the point to the
                    // dragged spot. For example, (10,20) dragged by (3,-2) becomes (13,18).
                    uvs[i] = new Vector2(uvs[i].x, uvs[i].y) + diff;
                    int layerEnd = 0;
                    int layerStart = 0;
                    // layerEnd counts points through layer j and layerStart counts points before
                    // layer j, so i - layerStart is the index inside the layer. With layers of 3 and
                    // 4 points, i = 5 lands in layer 1 at index 2.
                    for (int j = 0; j < data.layers.Count; j++) {
                        layerEnd += data.layers[j].points.Count;
                        if (i < layerEnd) {
                            data.layers[j].points[(i - layerStart)] = uvs[i];
                            break;
                        } else {
                            layerStart = layerEnd;
                        }
                    }
                    hasChanged = true;
                }
            }

            EndWindows ();
            // The asset is marked dirty at most once per pass, and only if a point moved, so Unity
            // saves the change.
            if (hasChanged) { EditorUtility.SetDirty(data); }
        }
    }

    /// <summary>
    /// curves holds lists of Curve arrays. Each array becomes one layer whose points are the A
    /// point of each segment.
    /// </summary>
    void updatePoints() {
        if (curves == null) {
            return;
        }
        data.layers.Clear();
        int index = 1;
        for (int i = 0; i < curves.Count; i++)
        {
            ArrayList list = (ArrayList)curves[i];
            for(int j = 0; j < list.Count; j++)
            {
                GameDrawEditor.Curve[] curve = (GameDrawEditor.Curve[])list[j];
                // A pointScale of 1 leaves the traced coordinates unscaled.
                float pointScale = 1f;

                DetailDataLayer layer = new DetailDataLayer();
                layer.curves = curve;
                layer.points = new List<Vector2>();

                for(int k = 0; k < curve.Length; k++)
                {
                    index++;
                    // Each point is shifted by 1.5 and its y is mirrored across the texture
                    // height. With height 100, A = (10.5, 20.5) becomes (9, 81).
                    Vector2 p = new Vector2((float)(curve[k].A.x * pointScale - 1.5), texture.height - (float)(curve[k].A.y * pointScale - 1.5));

                    layer.points.Add(p);
                }
                data.layers.Add(layer);
            }

        }
    }

    /// <summary>
    /// Draws an "o" marker, and GUI.DragWindow makes the whole window draggable, which is how the
    /// points are moved.
    /// </summary>
    public void DoWindow (int id) {
        GUILayout.Label("o", style);
        GUI.DragWindow();
    }
}
