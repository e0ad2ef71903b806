/*
 * Turns 2D silhouette images into 3D meshes: each layer holds a front, a side and an optional top
 * texture, and the inspector edits layers, opens the painter on them and starts a build. execute
 * walks the layers, fills the shared voxel grid through GetFromSides and BuildFromSides, and
 * meshes it with UpdateMeshBySurfaceNets into a child of target. execute points selectedLayer at
 * each layer being built, because the meshing step reads its settings from there. UpdateMesh is a
 * second meshing path that splits its output over several GameObjects.
 */
using UnityEditor;
using UnityEngine;
using System.Collections.Generic;
using GameDraw;
using UnityEditorInternal;
using Poly2Tri;
using ClipperLib;
using System.Linq;
namespace GameDrawEditor
{
    public class inst3D : GameDrawUtility
    {
        public List<TraceLayer> layers = new List<TraceLayer>();
        /// <summary>
        /// Indexed [x, y, z]: x and y follow the front texture's width and height, z the side
        /// texture's width; 1 marks a filled cell.
        /// </summary>
        public float[,,] voxels;
        /// <summary>
        /// Set to the layer resolution in execute and passed to the visualizer; Construct sizes a
        /// fresh grid from them.
        /// </summary>
        public int xSize;
        public int ySize;
        public int zSize;
        public int resolution = 32;
        public float size = 1;
        private int xSample = 0;
        private int ySample = 0;
        private int zSample = 0;
        public float isoLevel = .9f;
        public Transform target;
        Rect windowRect = new Rect(10, 100, 300, 500);
        bool showOptions = false;
        bool drawCanvas = false;
        Texture2D selected;
        /// <summary>
        /// Index into layers; kept within range when a layer is removed.
        /// </summary>
        int selectedLayer = 0;
        Texture2D highlight;
        string label = "";
        Vector2 scrollCanvas;
        Vector2 sidesScroll;
        MarchingCubeVisualizer visualizer = new MarchingCubeVisualizer();

        /// <summary>
        /// Starts with one empty layer and targets the object selected when the utility is created.
        /// </summary>
        public inst3D()
            : base("inst3D", "Converts images to 3D models using 2 or more references", "MixedDimensons", "BETA", "0.5", System.DateTime.Now, typeof(Object))
        {

            this.content = new GUIContent("inst3D", "Create 2D/3D content");
            layers = new List<TraceLayer>();
            layers.Add(new TraceLayer());
            target = Selection.activeTransform;
        }

        public override void CustomInspector()
        {
            GUILayout.Space(10);
            GUILayout.Label("Layers");
            GUILayout.BeginHorizontal();
            if (layers.Count > 0)
            {
                // The slider's float is truncated to a layer index from 0 to Count-1.
                selectedLayer = (int)GUILayout.HorizontalSlider(selectedLayer, 0, layers.Count - 1);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                layers.Add(new TraceLayer());
            }
            if (layers.Count > 0)
            {
                if (GUILayout.Button("-", GUILayout.Width(20)))
                {
                    layers.RemoveAt(selectedLayer);
                    // Clamps after removal: with 3 layers and index 2 removed, 2 equals the new
                    // count and becomes 1; removing the only layer gives -1, which is reset to 0.
                    if (selectedLayer == layers.Count)
                        selectedLayer = layers.Count - 1;
                    if (selectedLayer < 0)
                        selectedLayer = 0;
                }
            }
            GUILayout.EndHorizontal();
            sidesScroll = GUILayout.BeginScrollView(sidesScroll, GUILayout.Height(250));
            // Guarded because layers[selectedLayer] would throw once every layer is removed.
            if (layers.Count > 0)
            for (var i = 0; i < layers[selectedLayer].sideTextures.Length; i++)
            {
                var texture = layers[selectedLayer].sideTextures[i];
                GUILayout.BeginHorizontal();
                // Slot i is shown under the TraceSides name for i; GetFromSides reads slot 0 as
                // front, 1 as side and 2 as top.
                GUILayout.Label(((TraceSides)i).ToString(), GUILayout.Width(75));
                EditorGUIUtility.LookLikeControls();
                layers[selectedLayer].sideTextures[i] = EditorGUILayout.ObjectField(texture, typeof(Texture2D), GUILayout.Height(75), GUILayout.Width(75)) as Texture2D;

                GUILayout.BeginVertical();

                if (GUILayout.Button("P", GUILayout.Width(30)))
                {
                    SOLRABEXTexturePainterWindow.Init(layers[selectedLayer].sideTextures[i]);
                    PainterEditor.showBG = false;
                }

                // N replaces the slot with a blank square texture at the layer's resolution and
                // opens it in the painter.
                if (GUILayout.Button("N", GUILayout.Width(30)))
                {
                    layers[selectedLayer].sideTextures[i] = new Texture2D(layers[selectedLayer].resolution, layers[selectedLayer].resolution);
                    SOLRABEXTexturePainterWindow.Init(layers[selectedLayer].sideTextures[i]);
                    PainterEditor.showBG = false;
                }

                if (GUILayout.Button("C", GUILayout.Width(30)))
                {
                    layers[selectedLayer].sideTextures[i] = null;
                }
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();
            GUILayout.Space(10);

            if (layers.Count > 0)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Resolution (" + layers[selectedLayer].resolution.ToString() + ")");
                layers[selectedLayer].resolution = (int)GUILayout.HorizontalSlider(layers[selectedLayer].resolution, 8, 256);
                // Above 128 the optimize flag is forced on each GUI pass, so the toggle below
                // cannot keep it off at those resolutions.
                if (layers[selectedLayer].resolution > 128)
                {
                    layers[selectedLayer].optimize = true;
                }
                GUILayout.EndHorizontal();
                layers[selectedLayer].optimize = GUILayout.Toggle(layers[selectedLayer].optimize, "Optimize");
                layers[selectedLayer].corners = (TraceLayer.CornerType)EditorGUILayout.EnumPopup("Corner Type", layers[selectedLayer].corners);

                if (GUILayout.Button("Execute"))
                {
                    // Re-reads the selection so the model is parented under the object selected at
                    // click time.
                    target = Selection.activeTransform;
                    execute();
                }
            }
        }

        public void execute()
        {

            visualizer.renderer = target != null ? target.GetComponent<Renderer>() : null;

            // Remembers the shown layer; execute reassigns selectedLayer per built layer and
            // restores it at the end.
            int shownLayer = selectedLayer;
            for (var i = 0; i < layers.Count; i++)
            {
                if (layers[i].sideTextures[0] != null && layers[i].sideTextures[1] != null)
                {
                    xSize = ySize = zSize = layers[i].resolution;
                    // The grid takes the textures' own sizes, not the resolution: a 64×64 front
                    // and a 64-wide side give 64×64×64 cells.
                    voxels = new float[layers[i].sideTextures[0].width, layers[i].sideTextures[0].height, layers[i].sideTextures[1].width];


                    visualizer.sizeX = xSize;
                    visualizer.sizeY = ySize;
                    visualizer.sizeZ = zSize;
                    selectedLayer = i;
                    // Every given texture must be square; the first non-square one stops the run,
                    // so later layers are not built.
                    if (layers[i].sideTextures[0].width != layers[i].sideTextures[0].height ||
                        layers[i].sideTextures[1].width != layers[i].sideTextures[1].height ||
                        (layers[i].sideTextures[2] != null && layers[i].sideTextures[2].width != layers[i].sideTextures[2].height)
                        )
                    {
                        Debug.LogWarning("One of the textures on layer " + i.ToString() + " given to inst3D has a width and a height that are not equal, please make your texture's width and height the same until we add support for different values.");
                        SceneView.currentDrawingSceneView.ShowNotification(new GUIContent("Width and height Missmatch. Please make your texture's width and height the same."));
                        return;
                    }

                    GetFromSides(i);
                    UpdateMeshBySurfaceNets();
                }
            }
            selectedLayer = shownLayer;
        }

        public void UpdateMeshBySurfaceNets()
        {
            var surfaceNet = new NaiveSurfaceNets();
            var mesh = new Mesh();

            // The layer resolution gives both the grid size and the bounds, centered on the
            // origin.
            var res = layers[selectedLayer].resolution;
            Vector3 resolution = new Vector3(res, res, res);
            
            if (layers[selectedLayer].optimize)
            {
                // When optimizing, the closing filter returns a new grid and reports its
                // resolution through resolution, which then sizes the mesh and bounds.
                var voxSample = ClosingFilter.Apply(voxels, new Vector3(res, res, res), out resolution);
                surfaceNet.UpdateMesh(resolution, voxSample, new Bounds(Vector3.zero, resolution), mesh, (int)layers[selectedLayer].corners);
            }
            else
            {
                surfaceNet.UpdateMesh(resolution, voxels, new Bounds(Vector3.zero, resolution), mesh, (int)layers[selectedLayer].corners);

            }
            mesh.uv = new Vector2[mesh.vertexCount];
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();


            // Each run adds a new Model child at the target's origin with its own Diffuse
            // material; with no target it lands at the scene root.
            GameObject model = new GameObject("Model", new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
            model.transform.parent = target;
            model.transform.localPosition = Vector3.zero;
            model.GetComponent<MeshFilter>().sharedMesh = mesh;
            model.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        }

        /// <summary>
        /// Returns false without touching voxels when front or side is missing. With no top
        /// texture, a blank texture of the front's size is passed and the flag is true, so
        /// BuildFromSides skips the top test.
        /// </summary>
        public bool GetFromSides(int layer = 0)
        {
            Texture2D front = layers[layer].sideTextures[0];
            Texture2D side = layers[layer].sideTextures[1];
            if (front == null || side == null)
                return false;
            Texture2D top = new Texture2D(front.width, front.height);
            bool bottomValid = true;
            if (layers[layer].sideTextures[2] != null)
            {
                top = layers[layer].sideTextures[2];
                bottomValid = false;
            }
            BuildFromSides(front, side, top, bottomValid);
            return true;
        }

        public void Construct()
        {
            // Keeps an existing grid; only allocates one of xSize by ySize by zSize when none
            // exists.
            if (voxels != null)
                return;

            voxels = new float[xSize, ySize, zSize];
        }

        /// <summary>
        /// Meshes voxels through Voxels using the layer's size, resolution and iso level, giving
        /// each triangle three unshared vertices, and spreads the result over children of target
        /// named Name_0, Name_1 and so on.
        /// </summary>
        public void UpdateMesh(int layer, string Name = "Layer")
        {
            Voxels cubes = new Voxels();
            cubes.gridSize = layers[layer].size;
            cubes.length = layers[layer].resolution;
            cubes.Isolevel = layers[layer].isoLevel;
            cubes.Load(voxels);
            List<Vector3> vertices = new List<Vector3>(cubes.triangles.Count * 3);
            List<int> indices = new List<int>(cubes.triangles.Count * 3);
            int amount = 0;
            int max = 0;
            foreach (Triangle t in cubes.triangles)
            {
                // A chunk is flushed once it holds 64998 vertices (21666 triangles), which stays
                // below the 65535 limit of 16-bit mesh indices.
                if (amount < 65000 && vertices.Count < 64997)
                {
                    indices.Add(vertices.Count);
                    vertices.Add(t.pointOne);
                    indices.Add(vertices.Count);
                    vertices.Add(t.pointTwo);
                    indices.Add(vertices.Count);
                    vertices.Add(t.pointThree);
                    amount++;
                }
                else
                {
                    amount = 0;
                    Mesh mesh = new Mesh();
                    mesh.vertices = vertices.ToArray();
                    mesh.triangles = indices.ToArray();
                    mesh.uv = new Vector2[mesh.vertexCount];
                    mesh.RecalculateBounds();
                    mesh.RecalculateNormals();
                    GameObject go = new GameObject(Name + "_" + max.ToString(), new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
                    go.transform.parent = target;
                    go.GetComponent<MeshFilter>().sharedMesh = mesh;
                    go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                    indices.Clear();
                    vertices.Clear();
                    max++;
                }
            }
            {
                // Writes whatever remains as the last chunk, even when it is empty.
                Mesh mesh = new Mesh();
                mesh.vertices = vertices.ToArray();
                mesh.triangles = indices.ToArray();
                mesh.uv = new Vector2[mesh.vertexCount];
                mesh.RecalculateBounds();
                mesh.RecalculateNormals();
                {
                    GameObject go = new GameObject(Name + "_" + max.ToString(), new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
                    go.transform.parent = target;
                    go.GetComponent<MeshFilter>().sharedMesh = mesh;
                    go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
                    indices.Clear();
                    vertices.Clear();
                }
            }
        }

        public void Update()
        {
        }

        /// <summary>
        /// Fills a cell when the front, side and top pixels over it are all non-transparent,
        /// carving the solid that all three silhouettes share; without a top, front and side alone
        /// decide. Cells under transparent front pixels are not written and keep their old value.
        /// </summary>
        public void BuildFromSides(Texture2D front, Texture2D right, Texture2D bottom, bool isBottomEmptry = false)
        {
            var f = front.GetPixels();
            var r = right.GetPixels();
            var b = bottom.GetPixels();

            int th = front.height;
            int tw = front.width;

            int rw = right.width;
            int rh = right.height;
            int bw = bottom.width;
            int bh = bottom.height;

            for (var y = 0; y < th; y++)
            {
                for (var x = 0; x < tw; x++)
                {
                    if (f[(y * tw) + x].a > 0)
                    { //plane 2d
                        for (var z = 0; z < rw; z++)
                        {
                            // Side and top images of another size are read at the same fraction
                            // of their height and width, so a 16-pixel side serves a 32-pixel front.
                            if (r[(y * rh / th * rw) + z].a > 0 && (isBottomEmptry || b[(z * bh / rw * bw) + (x * bw / tw)].a > 0))
                            {//plane y
                                // The top texture is read at row z*bh/rw and column x*bw/tw: with
                                // 32-wide front and side and a 64×64 top, x=5 and z=10 read row
                                // 20, column 10.
                                voxels[x, y, z] = 1;
                            }
                            else
                            {
                                voxels[x, y, z] = 0;
                            }
                        }
                    }
                }
            }
        }
        #region Surface Extraction
        /// <summary>
        /// Pushes each filled cell along x by an amount taken from the side pixel's grayscale:
        /// cells from x up to the offset are cleared and the offset cell is filled. With tw 64, x
        /// 10 and grayscale 0.5, off is 10 + (int)5.4 = 15, so cells 10 to 14 clear and 15 fills;
        /// pure white leaves the cell alone.
        /// </summary>
        private void ApplyTextureOffset(Texture2D front, Texture2D right, Texture2D bottom, bool isBottomEmptry = false)
        {
            var r = right.GetPixels();

            int th = front.height;
            int tw = front.width;

            int rw = right.width;

            for (var y = 0; y < th; y++)
            {
                for (var x = 0; x < tw; x++)
                {
                    for (var z = 0; z < rw; z++)
                    {
                        var r1 = r[(y * rw) + z];
                        if (voxels[x, y, z] == 1 && r1.grayscale != 1)
                        {

                            int off = x + (int)(r1.grayscale * (tw - x) * .2f);
                            for (int i = x; i < off; i++)
                            { 
                                if(i < tw && i >= 0)
                                    voxels[i, y, z] = 0;
                            }
                            if(off >= 0 && off < tw)
                               voxels[off, y, z] = 1;
                        }

                    }
                }
            }
        }
        #endregion
    }

}
