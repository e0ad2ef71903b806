/*
 * Editor window that shows the UV layout of the selected object's mesh on a zoomable grid. The
 * user picks vertices, edges or triangles by click or drag box, then moves, rotates or scales
 * their UVs by dragging a handle at the selection's centre. OnGUI hands each event to DrawGUI,
 * which draws canvas, wireframe, selection and hover highlight, then toolbars and side panels, and
 * last runs the mouse logic that feeds UpdatePosition. The selection lists, the pixel box
 * centerBounds and the zoom scale are shared across these steps. Undo keeps whole copies of mesh
 * and selection, and OnSceneGUI shows the selection in the scene view.
 */
using System;
using System.Collections.Generic;
using GameDraw;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using System.Reflection;

/// <summary>
/// Throughout the window a UV (u, v) maps to scroll-content pixels as x = u*W/2 + X + W/2 and y =
/// (1 - v)*H/2 + Y, with X, Y, W, H taken from gridCanvas. So the 0..1 UV square fills the
/// top-right quarter of the canvas, with v growing upward on screen. At the default scale 1.95 the
/// canvas is (487.5, 487.5, 975, 975), and UV (0.5, 0.5) lands at pixel (1218.75, 731.25).
/// </summary>
public class GDUVEditor : EditorWindow {

	/// <summary>
	/// Taken from the selected object. When there is no MeshFilter, the renderer has to be a
	/// SkinnedMeshRenderer; OnGUI checks for one of the two before drawing anything.
	/// </summary>
	public MeshFilter filter;
	public Renderer renderer;

	/// <summary>
	/// Pixel spacing of the main grid lines. DrawCanvas resets it on every draw to OriginalStepSize
	/// * scale, for example 25 * 1.95 = 48.75, so a value set anywhere else lasts only until the
	/// next draw.
	/// </summary>
	public float stepSize = 25;

	/// <summary>
	/// Per-axis factors used by the Scale tool. They go back to 1 on each new handle press and on
	/// each change of drag direction on that axis, and move by 0.001 per pixel of drag.
	/// UpdatePosition applies them on every drag event, so the effect compounds over a drag.
	/// </summary>
	private float deltaX = 1;
	private float deltaY = 1;
	public float OriginalStepSize = 25;
	/// <summary>
	/// Scroll offset of the canvas viewport. At scale 1.95 the UV square spans x 975..1462.5 and y
	/// 487.5..975, so the default 970, 485 opens the 520-px viewport just above and to the left of
	/// it.
	/// </summary>
	public Vector2 scrollPos = new Vector2(970, 485);
	/// <summary>
	/// bg fills the canvas background, grid holds the texture built by createGridTexture, and the
	/// overlay textures are the flat grey fills DrawOverlay paints around the viewport.
	/// </summary>
	Texture2D grid, bg, overlay, overlay2, overlay3;
	private bool crop = true;
	/// <summary>
	/// Zoom factor. DrawCanvas multiplies OriginalGridCanvas and OriginalStepSize by it. The slider
	/// keeps it within 0.9..20, but the scroll wheel applies no limit. Above 0.8, scrollPos is
	/// added when a mouse box is turned into canvas coordinates.
	/// </summary>
	private float scale = 1.95f;

	/// <summary>
	/// The position in this array is selectedTool: 0 pans the view, and 1, 2 and 3 move, rotate and
	/// scale the selection.
	/// </summary>
	GUIContent[] toolbar = {
		new GUIContent("Pan"),		
		new GUIContent("Move"),
		new GUIContent("Rotate"),
		new GUIContent("Scale")

	};

	/// <summary>
	/// The position here is selectedType, which decides whether vertices, edges or triangles is the
	/// live selection list for drawing, picking and editing.
	/// </summary>
	GUIContent[] typeToolbar = {
		new GUIContent("Vertex"),		
		new GUIContent("Edge"),
		new GUIContent("Triangle")

	};

	/// <summary>
	/// Labels for selectedUv: 0 means the uv set, and any other value means uv2.
	/// </summary>
	GUIContent[] uvToolbar = {
		new GUIContent("UVs"),
		new GUIContent("Lightmap UVs")
	};

	/// <summary>
	/// Number of tabs docked with this window, read through _numTabs on each OnGUI. DrawOverlay
	/// shifts its top strip right by 100 px for each extra tab.
	/// </summary>
	private int tabCount = 1;

	/// <summary>
	/// One-pixel fills stretched by GUI.DrawTexture: selectionTex for the drag box, highlightTex
	/// for selected vertices and highlightTex2 for the hovered vertex.
	/// </summary>
	Texture2D selectionTex, highlightTex, highlightTex2;
	/// <summary>
	/// Mouse position at the previous handle event; the Move tool's pixel offset is measured from
	/// it.
	/// </summary>
	Vector2 lastMousePos;
	Vector2 offset;
	/// <summary>
	/// Sum of the UVs of the points caught by the last box selection, not divided by their count.
	/// </summary>
	Vector2 center = Vector2.zero;
	/// <summary>
	/// Rotation for a single drag event, in degrees: the sum of the mouse delta on both axes. A
	/// drag event of (3, -1) px turns the selection by 2 degrees.
	/// </summary>
	private float angle;
	/// <summary>
	/// Whether the last drag on that axis went in the negative direction. A change of sign resets
	/// the matching scale factor to 1.
	/// </summary>
	private bool deltaXNegative;
	private bool deltaYNegative;

	/// <summary>
	/// Pixel box around the selection, in scroll-content coordinates. Its centre places the handle
	/// (centerRec) and is the pivot for rotate and scale. The Move tool shifts it along with the
	/// UVs, and RecalculateBounds or a box selection rebuild it.
	/// </summary>
	Rect centerBounds;

	/// <summary>
	/// Hover results, -1 when nothing is under the mouse. The Highlight methods reset and set them,
	/// and OnSceneGUI draws them in 3D. activeTri and activeEdge are flat keys into the whole-mesh
	/// triangles array; activeVertex is a vertex index.
	/// </summary>
	public int activeTri = -1;
	public int activeVertex = -1;
	public int activeEdge = -1;

	/// <summary>
	/// The edited mesh: the MeshFilter's, or the skinned renderer's when there is no filter.
	/// </summary>
	public Mesh referencedMesh{
		get{
			return filter != null ? filter.sharedMesh : ((SkinnedMeshRenderer)renderer).sharedMesh;
		}
	}

	/// <summary>
	/// Object whose transform OnSceneGUI draws with. It is set only in internalInit, and
	/// OnSelectionChange compares the new selection against it.
	/// </summary>
	public GameObject referencedGO;

	/// <summary>
	/// Drawing materials. Each is created with a highlight shader the first time it is found
	/// missing; the !mat tests also catch materials Unity has already destroyed.
	/// </summary>
	public Material lineMat;
	public Material uvMat;
	public Material line2Mat;
	public Material meterMat;
	public Material borderMat;
	public Material selectedMat;
	public Material selectedMat2;
	public Material debugMat;
	public Material canvasBorderMat;
	public Material sceneDebugMat;
	public Material FreeFormMat;

	private bool isAdvanced;

	/// <summary>
	/// Switches to a newly selected object only when it differs from the one being edited.
	/// Selecting nothing, or the same object again, keeps all current state and just repaints.
	/// </summary>
	void OnSelectionChange () {
		if(Selection.activeGameObject != null && Selection.activeGameObject != referencedGO){
			filter = Selection.activeGameObject.GetComponent<MeshFilter>();
			renderer = Selection.activeGameObject.GetComponent<Renderer>();
			// The selection lists, material settings and undo steps belong to the object edited so
			// far. They are dropped here, and internalInit builds them again for the new object.
			vertices = null;
			activeTri = activeVertex = activeEdge = -1;
			undoVerts.Clear();
			undoTris.Clear();
			undoEdges.Clear();
			undoMesh.Clear();
			redoVerts.Clear();
			redoTris.Clear();
			redoEdges.Clear();
			redoMesh.Clear();
			internalInit();
		}
		Repaint();
	}

	/// <summary>
	/// Not serialized, so it is false again whenever Unity restores the window, and
	/// GUIHelper.LoadForEditor then runs once more.
	/// </summary>
	[System.NonSerialized] bool guiLoaded;

	static GUIStyle sliderStyle = new GUIStyle();

	/// <summary>
	/// Builds a width x height texture filled with one colour. The callers ask for 1 x 1 and let
	/// the GUI stretch it over the target rect.
	/// </summary>
	Texture2D createTexture(int width, int height, Color color){
		var pixels = new Texture2D(width, height);
		var cols = pixels.GetPixels();
		for(var i = 0 ; i < cols.Length; i++){
			cols[i] = color;
		}
		pixels.SetPixels(cols);
		pixels.Apply();
		return pixels;
	}

	/// <summary>
	/// Paints LineColor on every column whose x (i % width) is a multiple of offsetX and every row
	/// whose y (i / width) is a multiple of offsetY, and BGcolor elsewhere. For 500 x 500 with
	/// spacing 25, 25 that gives lines at 0, 25, ..., 475 in both directions. An offset of 0 would
	/// make the integer modulo throw.
	/// </summary>
	Texture2D createGridTexture(int width, int height, int offsetX, int offsetY, Color BGcolor, Color LineColor){
		var pixels = new Texture2D(width, height);
		var cols = pixels.GetPixels();
		for(var i = 0 ; i < cols.Length; i++){
			if(i%width%offsetX == 0 || i/width%offsetY == 0){
				cols[i] = LineColor;
            }
			else{
				cols[i] = BGcolor;
            }
		}
		pixels.SetPixels(cols);
		pixels.Apply();
		return pixels;
	}

	/// <summary>
	/// Takes a full copy of the selection lists and of the mesh: both UV sets and, since an unwrap
	/// splits the vertices per triangle corner, the vertex layout too. It has to be called before
	/// the mesh is changed, since undo restores exactly this copy. A new edit clears the redo
	/// stacks, as the states there no longer follow from this one.
	/// </summary>
	public void RegisterUndoUV(){
		PushState(undoVerts, undoTris, undoEdges, undoMesh);
		redoVerts.Clear();
		redoTris.Clear();
		redoEdges.Clear();
		redoMesh.Clear();
	}

	/// <summary>
	/// Four parallel stacks for each direction. One entry in each stack makes one step, so
	/// PushState and PopState always touch all four together and keep them at the same depth.
	/// </summary>
	Stack<List<int>> undoVerts = new Stack<List<int>>();
	Stack<List<int>> undoTris = new Stack<List<int>>();
	Stack<List<int>> undoEdges = new Stack<List<int>>();
	Stack<Mesh> undoMesh = new Stack<Mesh>();

	Stack<List<int>> redoVerts = new Stack<List<int>>();
	Stack<List<int>> redoTris = new Stack<List<int>>();
	Stack<List<int>> redoEdges = new Stack<List<int>>();
	Stack<Mesh> redoMesh = new Stack<Mesh>();

	/// <summary>
	/// Copies the three selection lists and clones the mesh with Instantiate, so later edits to
	/// referencedMesh do not reach the saved step.
	/// </summary>
	void PushState(Stack<List<int>> verts, Stack<List<int>> tris, Stack<List<int>> edgs, Stack<Mesh> meshes){
		verts.Push(new List<int>(vertices));
		tris.Push(new List<int>(triangles));
		edgs.Push(new List<int>(edges));
		meshes.Push((Mesh)Instantiate(referencedMesh));
	}

	/// <summary>
	/// Brings back a saved state. The mesh is written into the referenced mesh in place, so
	/// everything that holds that mesh sees the change. A mesh with no uv2 is saved with none,
	/// and assigning the empty array leaves it without one.
	/// </summary>
	void PopState(Stack<List<int>> verts, Stack<List<int>> tris, Stack<List<int>> edgs, Stack<Mesh> meshes){
		// The popped lists become the live selection directly; nothing else holds them once they
		// leave the stack.
		vertices = verts.Pop();
		triangles = tris.Pop();
		edges = edgs.Pop();
		// The dictionaries are rebuilt from the restored lists because every selection method
		// tests membership through them rather than through the lists.
		vertCheck = new Dictionary<int, bool>();
		foreach(var i in vertices) vertCheck[i] = true;
		triCheck = new Dictionary<int, bool>();
		foreach(var i in triangles) triCheck[i] = true;
		edgeCheck = new Dictionary<int, bool>();
		foreach(var i in edges) edgeCheck[i] = true;
		Mesh saved = meshes.Pop();
		Mesh mesh = referencedMesh;
		// Clearing first lets vertex arrays of a different length from the current ones be
		// assigned. Vertices go in before the triangles so every index is in range when
		// SetTriangles runs.
		mesh.Clear();
		mesh.vertices = saved.vertices;
		mesh.normals = saved.normals;
		mesh.tangents = saved.tangents;
		mesh.colors = saved.colors;
		mesh.uv = saved.uv;
		mesh.uv2 = saved.uv2;
		mesh.subMeshCount = saved.subMeshCount;
		for(int i = 0; i < saved.subMeshCount; i++){
			mesh.SetTriangles(saved.GetTriangles(i), i);
		}
		// mesh.RecalculateBounds refreshes the mesh's own bounds; the window's RecalculateBounds
		// then rebuilds centerBounds so the handle sits on the restored selection.
		mesh.RecalculateBounds();
		RecalculateBounds();
	}

	/// <summary>
	/// The undo and redo stacks always move together, so each set stays the same depth. Undo
	/// saves the present state on the redo stacks and then brings back the state saved by
	/// RegisterUndoUV before the edit; Redo does the same the other way round, so an undone edit
	/// comes back.
	/// </summary>
	public void UndoUV(){
		// An empty undo stack makes this a no-op; RedoUV guards its own stack the same way.
		if(undoVerts.Count > 0){
			PushState(redoVerts, redoTris, redoEdges, redoMesh);
			PopState(undoVerts, undoTris, undoEdges, undoMesh);
		}
	}
	public void RedoUV(){
		if(redoVerts.Count > 0){
			PushState(undoVerts, undoTris, undoEdges, undoMesh);
			PopState(redoVerts, redoTris, redoEdges, redoMesh);
		}
	}

	/// <summary>
	/// Both overloads replace uv with the per-corner unwrap from UnwrapUVs. The vertex layout of
	/// the mesh changes as part of this, which is why the GUI saves an undo step before calling
	/// them.
	/// </summary>
	public void Unwrap(Mesh mesh){
		Vector2[] uv2 = UnwrapUVs(mesh);
		mesh.uv=uv2;
	}
	public void Unwrap(Mesh mesh, UnwrapParam param){
		Vector2[] uv2 = UnwrapUVs(mesh, param);
		mesh.uv=uv2;
	}

	/// <summary>
	/// Static form of Unwrap with default settings; it needs no window instance.
	/// </summary>
	public static void UnwrapMesh(Mesh mesh){
		Vector2[] uv2 = UnwrapUVs(mesh);
		mesh.uv=uv2;
	}

	/// <summary>
	/// GeneratePerTriangleUV returns one UV per triangle corner. SetPerTriangleUV2 writes them into
	/// the mesh's uv2, splitting vertices where corners need different UVs, and the resulting uv2
	/// is returned so callers can copy it into uv. The mesh keeps the new uv2 as well.
	/// </summary>
	public static Vector2[] UnwrapUVs(Mesh mesh){
		Vector2[] uv2 = Unwrapping.GeneratePerTriangleUV(mesh);
		MeshUtility.SetPerTriangleUV2(mesh, uv2);
		return mesh.uv2;
	}

	/// <summary>
	/// Same as the overload above, but with the caller's UnwrapParam settings.
	/// </summary>
	public static Vector2[] UnwrapUVs(Mesh mesh, UnwrapParam param){
		Vector2[] uv2 = Unwrapping.GeneratePerTriangleUV(mesh, param);
		MeshUtility.SetPerTriangleUV2(mesh, uv2);
		return mesh.uv2;
	}

    /// <summary>
    /// Set by internalInit to whichever window initialised last.
    /// </summary>
    public static GDUVEditor activeWindow = null;

    [MenuItem("GameDraw/UV Editor", false, 39)]
    public static void Init() {
        var instance = EditorWindow.GetWindow<GDUVEditor>();
        instance.autoRepaintOnSceneChange = true;
        instance.minSize = new Vector2(750, 550);
        instance.internalInit();
    }

	/// <summary>
	/// Prepares the window for the selected object: scene hook, object references, canvas, fill
	/// textures, per-material settings, the tab-count method and, when none exist yet, the
	/// selection containers. OnGUI calls it again whenever the lists are null and something is
	/// selected.
	/// </summary>
	void internalInit(){

        activeWindow = this;

        // Hooks OnSceneGUI into the scene view so that the selection and checker can also be drawn
        // in 3D, once however often this runs.
        if (!GeneralUtilities.IsEventHandlerRegistered(new SceneView.OnSceneFunc(OnSceneGUI), SceneView.onSceneGUIDelegate))
		{
			SceneView.onSceneGUIDelegate = (SceneView.OnSceneFunc)System.Delegate.Combine(SceneView.onSceneGUIDelegate,
				new SceneView.OnSceneFunc(OnSceneGUI));
		}

		// With nothing selected, the previous filter, renderer and object stay in place.
		if(Selection.activeGameObject != null){
			filter = Selection.activeGameObject.GetComponent<MeshFilter>();
			renderer = Selection.activeGameObject.GetComponent<Renderer>();
			referencedGO = Selection.activeGameObject;
		}

		// Unscaled canvas: a 500-px square at (250, 250). DrawCanvas scales a copy of it by the
		// zoom on every draw.
		OriginalGridCanvas = gridCanvas = new Rect (250,250,500,500);

		stepSize = 30;
		overlay = createTexture(1,1,new Color(0.4f,0.4f,0.4f,1f));
		bg = createTexture(1,1,new Color(0.2f,0.2f,0.2f,1f));
		overlay2 = createTexture(1,1,new Color(0.4f,0.4f,0.4f,1f));
		overlay3 = createTexture(1,1,new Color(0.4f,0.4f,0.4f,1f));
		selectionTex = createTexture(1,1,new Color(0.7f,0.7f,0.7f,0.5f));
		highlightTex = createTexture(1,1,Color.red);
		highlightTex2 = createTexture(1,1,Color.yellow);


		// One settings entry per shared material, in material order. The drawing and picking loops
		// read entry x for submesh x.
		if(renderer != null){
			matSettings = new List<MaterialSettings>(renderer.sharedMaterials.Length);
			foreach(var mat in renderer.sharedMaterials){
				var newSettings = new MaterialSettings();
				newSettings.material = mat;
				matSettings.Add(newSettings);
			}
		}

		// GetNumTabs is not public on EditorWindow, so it is fetched by reflection. OnGUI calls it
		// only when the lookup produced a method.
		var flags = BindingFlags.NonPublic|BindingFlags.Instance;

		_numTabs = typeof(EditorWindow).GetMember("GetNumTabs",flags)[0] as MethodInfo;

			#region STORE SELECTED


			// Allocated only when no selection exists yet. The sizes are capacities taken from the
			// mesh (vertex count, triangle count, corner count), and the lists start empty. With
			// neither a filter nor a skinned renderer they stay null.
			if(vertices == null){
				if(filter != null){
					vertices = new List<int>(filter.sharedMesh.vertexCount);
					vertCheck = new Dictionary<int, bool>(filter.sharedMesh.vertexCount);
					triangles = new List<int>(filter.sharedMesh.triangles.Length / 3);
					triCheck = new Dictionary<int, bool>(filter.sharedMesh.triangles.Length / 3);
					edges = new List<int>(filter.sharedMesh.triangles.Length);
					edgeCheck = new Dictionary<int, bool>(filter.sharedMesh.triangles.Length);
					visited = new Dictionary<int, bool>(filter.sharedMesh.triangles.Length);
				}else if(renderer is SkinnedMeshRenderer){
					vertices = new List<int>(((SkinnedMeshRenderer)renderer).sharedMesh.vertexCount);
					vertCheck = new Dictionary<int, bool>(((SkinnedMeshRenderer)renderer).sharedMesh.vertexCount);
					triangles = new List<int>(((SkinnedMeshRenderer)renderer).sharedMesh.triangles.Length / 3);
					triCheck = new Dictionary<int, bool>(((SkinnedMeshRenderer)renderer).sharedMesh.triangles.Length / 3);
					edges = new List<int>(((SkinnedMeshRenderer)renderer).sharedMesh.triangles.Length);
					edgeCheck = new Dictionary<int, bool>(((SkinnedMeshRenderer)renderer).sharedMesh.triangles.Length);
					visited = new Dictionary<int, bool>(((SkinnedMeshRenderer)renderer).sharedMesh.triangles.Length);
				}
			}
			#endregion
	}



	/// <summary>
	/// Keys already handled in the current box or click pass, cleared at the start of each pass.
	/// This way a vertex or edge shared by several triangles is processed only once per pass.
	/// </summary>
	Dictionary<int, bool> visited;

	MethodInfo _numTabs;

	/// <summary>
	/// Scaled canvas in scroll-content pixels, rebuilt from OriginalGridCanvas times scale in each
	/// DrawCanvas. Every UV-to-pixel conversion reads it.
	/// </summary>
	public Rect gridCanvas;
	public Rect OriginalGridCanvas;
	/// <summary>
	/// Toolbar indices as listed on their arrays. They are read by nearly every draw, pick and edit
	/// step.
	/// </summary>
	private int selectedTool = 0;
	private int selectedType = 0;
	private int selectedUv = 0;

	/// <summary>
	/// Choices for the checker popup. checkerNumbers holds the values it returns: 0 selects the
	/// plain checker image and 1 the coloured one.
	/// </summary>
	string[] checkerNames = {
		"Normal","Colored"
	};
	int[] checkerNumbers = {
		0,1
	};


	/// <summary>
	/// True when the last mouse press fell inside the canvas viewport (x 20..520, y 30..520 in
	/// window pixels). Panning follows only drags that started there.
	/// </summary>
	private bool clickedInside;

	/// <summary>
	/// Current selection. vertices holds vertex indices. edges holds flat corner keys whose edge
	/// runs to the next corner of the same triangle (key + 1, or key - 2 when key % 3 is 2).
	/// triangles holds the flat key of each triangle's first corner. Each list has a matching
	/// dictionary for constant-time membership, and every change must go to both.
	/// </summary>
	List<int> vertices;
	Dictionary<int, bool> vertCheck;
	List<int> triangles;
	Dictionary<int, bool> triCheck;
	List<int> edges;
	Dictionary<int, bool> edgeCheck;
	/// <summary>
	/// Vertices already changed in the current UpdatePosition call, so a vertex shared by several
	/// selected edges or triangles moves only once per event.
	/// </summary>
	Dictionary<int, bool> visitedUV;

	List<MaterialSettings> matSettings;
	

	/// <summary>
	/// Per-event entry point. It makes sure the window is initialised and keeps the scene view
	/// repainting while the 3D overlay is on. It draws the editor only when the selection has a
	/// MeshFilter or a skinned renderer, and otherwise shows a prompt.
	/// </summary>
	void OnGUI(){

        if (vertices == null && Selection.activeGameObject != null) {
            internalInit();
        }

		if(drawInScene){
			SceneView.lastActiveSceneView.Repaint();
		}

        if (!guiLoaded) {
            GUIHelper.LoadForEditor();
            guiLoaded = true;
        }

        if ((filter != null || (renderer != null && renderer is SkinnedMeshRenderer))){
			if(_numTabs != null){
				// Refreshed on every event so DrawOverlay matches the current docking.
				tabCount = (int)_numTabs.Invoke(this,null);
			}

			DrawGUI();

			return;
		}

		GUI.Label(new Rect(Screen.width/2 - 150, Screen.height/2 - 20, 300, 40), "Please select a GameObject holding a mesh.");
		
	}

	/// <summary>
	/// Finds the submesh a flat corner index falls in by adding up submesh index counts until the
	/// sum reaches the index. With counts 6 and 9, index 8 passes 6 and then 15, and the method
	/// returns 1. An index of 0 never enters the loop and returns -1.
	/// </summary>
	int GetSubmeshIndex(int index){

		List<int> counts = new List<int>(referencedMesh.subMeshCount);

		for(int i = 0; i < referencedMesh.subMeshCount; i++){
			counts.Add(referencedMesh.GetTriangles(i).Length);
		}

		int val = 0;
		int subIndex = 0;

		while(val < index){
			val += counts[subIndex];
			subIndex++;
		}

		return subIndex-1;
	}
	/// <summary>
	/// Scene-view hook added by internalInit. With debugInScene it draws the mesh again, with the
	/// chosen checker texture, at the object's transform. With drawInScene it draws the current
	/// selection and hover element in 3D, but only the parts whose normals face the camera.
	/// </summary>
	public void OnSceneGUI(SceneView scnView)
	{
		if(debugInScene){
			// The checker material is built once. After that its texture is swapped only when the
			// popup has raised updateDebugMat, which is cleared here once applied.
			if(!sceneDebugMat){
				sceneDebugMat = new Material(Shader.Find("GameDraw/HighlightTextured"));
				sceneDebugMat.color = Color.white;
				if(checkerIndex == 0){
					sceneDebugMat.SetTexture("_MainTex", GUIHelper.uvEditorContent[3].image);
				}else{
					sceneDebugMat.SetTexture("_MainTex", GUIHelper.uvEditorContent[4].image);
				}
				
				sceneDebugMat.SetColor("_Color", Color.white);
				sceneDebugMat.SetColor("_Emission", Color.white);
				sceneDebugMat.SetColor("_Ambient", Color.white);
			}
			else{
				if(updateDebugMat){
					if(checkerIndex == 0){
						sceneDebugMat.SetTexture("_MainTex", GUIHelper.uvEditorContent[3].image);
					}else{
						sceneDebugMat.SetTexture("_MainTex", GUIHelper.uvEditorContent[4].image);
					}
					updateDebugMat = false;
				}
			}
			// DrawMeshNow uses the pass set just before it and places the mesh with the object's
			// local-to-world matrix.
			sceneDebugMat.SetPass(0);
			Graphics.DrawMeshNow(referencedMesh, referencedGO.transform.localToWorldMatrix);			
		}

		if(drawInScene){
			int[] tris = referencedMesh.triangles;
			Vector3[] normals = referencedMesh.normals;

			if(!selectedMat){
				selectedMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
				selectedMat.color = Color.red;
				selectedMat.SetColor("_Color", Color.red);
				selectedMat.SetColor("_Emission", Color.red);
				selectedMat.SetColor("_Ambient", Color.red);
			}

			if(!selectedMat2){
				selectedMat2 = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
				selectedMat2.color = new Color(1,0,0,0.5f);
				selectedMat2.SetColor("_Color", selectedMat2.color);
				selectedMat2.SetColor("_Emission", selectedMat2.color);
				selectedMat2.SetColor("_Ambient", selectedMat2.color);
			}

			var transform = referencedGO.transform;
			var verts = referencedMesh.vertices;

			if(selectedType == 0){
				Handles.color = Color.red;
				foreach(var i in vertices){
					Vector3 position = transform.TransformPoint(referencedMesh.vertices[i]);
					// A normal facing the camera points against the camera's forward axis, so only
					// vertices whose dot product is 0 or less are drawn. The handle-size factor
					// keeps the dot the same size on screen at any distance.
					float result = Vector3.Dot(transform.TransformDirection(normals[i]), Camera.current.transform.forward);
					if(result <= 0){
						Handles.DotCap(0, position, Quaternion.identity, HandleUtility.GetHandleSize(position) * 0.03f);
					}
				}
				if(activeVertex != -1){
					Vector3 position = transform.TransformPoint(referencedMesh.vertices[activeVertex]);
					float result = Vector3.Dot(transform.TransformDirection(normals[activeVertex]), Camera.current.transform.forward);
					if(result <= 0){
						Handles.DotCap(0, position, Quaternion.identity, HandleUtility.GetHandleSize(position) * 0.03f);
					}
				}				
			}

			if(selectedType == 1){
				selectedMat.SetPass(0);
				// Edges are drawn in the object's local space after pushing its local-to-world
				// matrix, so mesh vertices can be used as stored.
				GL.PushMatrix();
				GL.MultMatrix(referencedGO.transform.localToWorldMatrix);
				GL.Begin(GL.LINES);

				GL.Color(Color.red);
				int offset = 0;
				// Each edge key names its first corner. The second corner is the next one in the
				// same triangle: one on for corners 0 and 1, two back for corner 2. Key 5, for
				// example, is corner 2 of the triangle at 3, so its edge runs from tris[5] to
				// tris[3]. An edge is drawn when either end faces the camera.
				foreach(var i in edges){
					if(i%3==0 || i%3 == 1){
						offset = 1;
					}
					else{
						offset = -2;
					}
					var result = Vector3.Dot(transform.TransformDirection(normals[tris[i]]), Camera.current.transform.forward);
					var result2 = Vector3.Dot(transform.TransformDirection(normals[tris[i+offset]]), Camera.current.transform.forward);
					if(result <= 0 || result2 <= 0){
						GL.Vertex(verts[tris[i]]);
						GL.Vertex(verts[tris[i+offset]]);
					}
				}
				if(activeEdge != -1){
					if(activeEdge%3 == 0 || activeEdge%3 == 1){
						offset = 1;
					}
					else{
						offset = -2;
					}
					var result = Vector3.Dot(transform.TransformDirection(normals[tris[activeEdge]]), Camera.current.transform.forward);
					var result2 = Vector3.Dot(transform.TransformDirection(normals[tris[activeEdge+offset]]), Camera.current.transform.forward);
					if(result <= 0 || result2 <= 0){
						GL.Vertex(verts[tris[activeEdge]]);
						GL.Vertex(verts[tris[activeEdge+offset]]);
					}
				}

				GL.End();
				GL.PopMatrix();
			}else if(selectedType == 2){
				selectedMat2.SetPass(0);
				GL.PushMatrix();
				GL.MultMatrix(referencedGO.transform.localToWorldMatrix);
				GL.Begin(GL.TRIANGLES);

				GL.Color(Color.red);
				// Triangles are walked per submesh with a running offset, so the flat key offset +
				// i matches the keys in triangles and activeTri. Submeshes with showUV off are
				// skipped but still advance the offset.
				List<int[]> triList = new List<int[]>(referencedMesh.subMeshCount);
				for(int x = 0; x < referencedMesh.subMeshCount; x++){
					triList.Add(referencedMesh.GetTriangles(x));
				}
				int offset2 = 0;
				for(int x = 0; x < triList.Count; x++){
					tris = triList[x];
					if(matSettings[x].showUV){
						for(int i = 0; i < tris.Length; i+=3){
							if(triangles.Contains(i + offset2) || i + offset2 == activeTri){

								var a1 = Vector3.Dot(transform.TransformDirection(normals[tris[i]]), Camera.current.transform.forward);
								var a2 = Vector3.Dot(transform.TransformDirection(normals[tris[i+1]]), Camera.current.transform.forward);
								var a3 = Vector3.Dot(transform.TransformDirection(normals[tris[i+2]]), Camera.current.transform.forward);

								// A triangle is drawn when any one of its corners faces the
								// camera.
								if(a1 <= 0 || a2 <= 0 || a3 <= 0){
									GL.Vertex(verts[tris[i]]);
									GL.Vertex(verts[tris[i+1]]);
									GL.Vertex(verts[tris[i+2]]);
								}
							}
						}
					}
					offset2 += tris.Length;
				}
				GL.End();
				GL.PopMatrix();
			
			}
			
			// Tells Unity to drop its cached render state after the immediate-mode GL drawing.
			GL.InvalidateState();
		}
	}

	void OnDestroy ()
	{
		// Takes this window's handler, which internalInit adds once, off the scene GUI callback chain.
		SceneView.onSceneGUIDelegate = (SceneView.OnSceneFunc)System.Delegate.Remove(SceneView.onSceneGUIDelegate,
			new SceneView.OnSceneFunc(OnSceneGUI));
	}

	/// <summary>
	/// Side panel with one row per material setting. The material field writes into a copy of the
	/// renderer's material array by position, and the array is assigned back at the end so a
	/// changed material reaches the renderer. The positions line up because DrawGUI rebuilds
	/// matSettings whenever its count differs from the material count.
	/// </summary>
	void DrawMaterialSettings(){
		materialsScroll = GUILayout.BeginScrollView(materialsScroll, GUILayout.Height(350));
		var mats = referencedGO.GetComponent<Renderer>().sharedMaterials;
		int i = 0;

		foreach(var setting in matSettings){
			GUILayout.BeginHorizontal();
			GUILayout.Space(10);
			GUILayout.BeginVertical();
			setting.material = EditorGUILayout.ObjectField(setting.material, typeof(Material)) as Material;
			mats[i] = setting.material;
			setting.showTexture = GUILayout.Toggle(setting.showTexture, "Draw Texture");
			setting.showUV = GUILayout.Toggle(setting.showUV, "Show UVs");
			GUILayout.BeginHorizontal();
			setting.uvColor = EditorGUILayout.ColorField(setting.uvColor);
			setting.debugColor = EditorGUILayout.ColorField(setting.debugColor);
			GUILayout.EndHorizontal();
			// Uses the material's Texture2D main texture, or gives the material a new blank
			// texture at the save size. It then opens the painter on that texture together with a
			// UV wire image of the same size, built from uv and the whole-mesh triangles.
			if(GUILayout.Button("Paint Texture", GUILayout.Height(15))){
				Texture2D tex;

				if(setting.material.mainTexture != null && setting.material.mainTexture is Texture2D){
					tex = setting.material.mainTexture as Texture2D;
				}else{
					setting.material.mainTexture = new Texture2D((int)saveSettings.size.x, (int)saveSettings.size.y);
					tex = setting.material.mainTexture as Texture2D;
				}

				SOLRABEXTexturePainterWindow.Init(tex, SaveUVTexture.buildUVTexture((int)saveSettings.size.x, (int)saveSettings.size.y, setting.uvColor, referencedMesh.uv, referencedMesh.triangles, saveSettings.isAlpha), true);
			}
			GUILayout.EndVertical();
			// A texture dropped on the thumbnail becomes the material's main texture directly.
			setting.material.mainTexture = EditorGUILayout.ObjectField(setting.material.mainTexture, typeof(Texture), GUILayout.Width(60), GUILayout.Height(60)) as Texture;
			GUILayout.EndHorizontal();
			i++;
		}
		referencedGO.GetComponent<Renderer>().sharedMaterials = mats;
		GUILayout.EndScrollView();
	}

	void DrawUVTools(){

	}

	UVSaveSettings saveSettings = new UVSaveSettings();

	/// <summary>
	/// Save panel. Pixel size, file name and alpha option are kept in saveSettings and passed with
	/// the mesh to SaveUVTexture.Save; the same size is also used by the Paint Texture button.
	/// </summary>
	void DrawSaveList(){
		if(saveSettings == null){
			saveSettings = new UVSaveSettings();
		}
		saveSettings.size = EditorGUILayout.Vector2Field("Size (px)", saveSettings.size);
		GUILayout.Label("File Name");
		saveSettings.name = GUILayout.TextField(saveSettings.name);
		GUILayout.BeginHorizontal();
		saveSettings.isAlpha = GUILayout.Toggle(saveSettings.isAlpha, "Use Alpha");
		if(GUILayout.Button("Save PNG", GUILayout.MaxWidth(100))){
			SaveUVTexture.Save(referencedMesh, saveSettings);
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Switches from the bottom bar. showChecker draws the checker on the UV square and
	/// checkerIndex picks which image. updateDebugMat tells OnSceneGUI to swap its texture.
	/// drawInScene and debugInScene turn the two scene-view overlays on and off.
	/// </summary>
	private bool showChecker;
	private int checkerIndex;
	private bool updateDebugMat;
	private bool drawInScene;
	private bool debugInScene;

	/// <summary>
	/// Draws the grid in scroll-content pixels with GL lines: main lines every stepSize, fainter
	/// lines halfway between them, yellow axes through the canvas centre, a border around the
	/// canvas, and 20-px brackets at the corners of the top-right quarter where UV 0..1 is drawn.
	/// It first rescales gridCanvas and stepSize from the zoom, so every later step of this event
	/// uses the new size.
	/// </summary>
	void DrawCanvas(){
		// At scale 1.95, the unscaled (250, 250, 500, 500) becomes (487.5, 487.5, 975, 975).
		gridCanvas.x = OriginalGridCanvas.x * scale;
		gridCanvas.y = OriginalGridCanvas.y * scale;
		gridCanvas.width = OriginalGridCanvas.width * scale;
		gridCanvas.height = OriginalGridCanvas.height * scale;
		stepSize = OriginalStepSize * scale;

		if(grid == null){
			grid = createGridTexture(500, 500, 25, 25, Color.black, Color.gray);
		}
		
		if(!lineMat){
			lineMat = new Material(Shader.Find("Diffuse"));
		}
		lineMat.SetPass(0);

		GL.Begin (GL.LINES);
		GL.Color(Color.green);
		// Lines start at the canvas edge and step by stepSize while still inside the canvas, so
		// the far edge itself is not drawn by these loops.
		for(float x = gridCanvas.x; x < gridCanvas.x + gridCanvas.width; x+= stepSize){
			var x1 = x;
			var y1 = gridCanvas.y;
			var y2 = gridCanvas.y + gridCanvas.height;
			GL.Vertex3(x1, y1, 0);
			GL.Vertex3(x1, y2, 0);
		}
		for(float y = gridCanvas.y; y < gridCanvas.y + gridCanvas.height; y+= stepSize){
			var x1 = gridCanvas.x;
			var x2 = gridCanvas.x + gridCanvas.width;
			var y1 = y;

			GL.Vertex3(x1, y1, 0);
			GL.Vertex3(x2, y1, 0);	
		}
		GL.End ();

		if(!line2Mat){
			line2Mat = new Material(Shader.Find("GameDraw/Highlight"));
			line2Mat.color = new Color(0,0,0,0.1f);
			line2Mat.SetColor("_Color", line2Mat.color);
			line2Mat.SetColor("_Emission", line2Mat.color);
			line2Mat.SetColor("_Ambient", line2Mat.color);
		}
		line2Mat.SetPass(0);

		GL.Begin (GL.LINES);
		GL.Color(line2Mat.color);
		float mod = stepSize/2;
		// hop skips every other position on the half-step walk, leaving only the midpoints. With
		// stepSize 48.75, the faint lines sit 24.375, 73.125, ... px in from the edge.
		bool hop = true;
		for(float x = gridCanvas.x; x < gridCanvas.x + gridCanvas.width; x+= mod){
			if(hop){
				hop = false;
				continue;
			}
			var x1 = x;
			var y1 = gridCanvas.y;
			var y2 = gridCanvas.y + gridCanvas.height;
			GL.Vertex3(x1, y1, 0);
			GL.Vertex3(x1, y2, 0);
			hop = true;
		}
		hop = true;
		for(float y = gridCanvas.y; y < gridCanvas.y + gridCanvas.height; y+= mod){
			if(hop){
				hop = false;
				continue;
			}
			var x1 = gridCanvas.x;
			var x2 = gridCanvas.x + gridCanvas.width;
			var y1 = y;

			GL.Vertex3(x1, y1, 0);
			GL.Vertex3(x2, y1, 0);	
			hop = true;
		}
		GL.End ();



		if(!meterMat){
			meterMat = new Material(Shader.Find("GameDraw/Highlight"));
			meterMat.color = new Color(0.5f,0.5f,0.5f,0.5f);
			meterMat.SetColor("_Color", meterMat.color);
			meterMat.SetColor("_Emission", meterMat.color);
			meterMat.SetColor("_Ambient", meterMat.color);
			meterMat.color = Color.yellow;
		}
		
		GL.Begin (GL.LINES);
		GL.Color(Color.yellow);
		meterMat.SetPass(0);
		
		// hCenter holds the left edge x. hMid and hMidV are the centre lines, and hRight and
		// hBottom the far edges.
		float hCenter = gridCanvas.x;
		float hMid = gridCanvas.x + gridCanvas.width/2;
		float hRight = gridCanvas.x + gridCanvas.width;
		float hTop = gridCanvas.y;
		float hMidV = gridCanvas.y + gridCanvas.height/2;
		float hBottom = gridCanvas.y + gridCanvas.height;

		GL.Vertex3(hMid, hTop, 0);
		GL.Vertex3(hMid, hBottom, 0);
		GL.Vertex3(hCenter, hMidV, 0);
		GL.Vertex3(hRight, hMidV, 0);

		GL.End ();

		

		if(!borderMat){
			borderMat = new Material(Shader.Find("GameDraw/Highlight"));
			borderMat.color = Color.white;
			borderMat.SetColor("_Color", Color.cyan);
			borderMat.SetColor("_Emission", Color.cyan);
			borderMat.SetColor("_Ambient", Color.cyan);
		}

		GL.Begin (GL.LINES);
		GL.Vertex3(hCenter, hTop, 0);
		GL.Vertex3(hRight, hTop, 0);
		GL.Vertex3(hCenter, hTop, 0);
		GL.Vertex3(hCenter, hBottom, 0);
		GL.Vertex3(hCenter, hBottom, 0);
		GL.Vertex3(hRight, hBottom, 0);
		GL.Vertex3(hRight, hBottom, 0);
		GL.Vertex3(hRight, hTop, 0);
		GL.End ();

		if(!canvasBorderMat){
			canvasBorderMat = new Material(Shader.Find("GameDraw/Highlight"));
			canvasBorderMat.color = Color.yellow;
			canvasBorderMat.SetColor("_Color", Color.yellow);
			canvasBorderMat.SetColor("_Emission", Color.yellow);
			canvasBorderMat.SetColor("_Ambient", Color.yellow);
		}
		canvasBorderMat.SetPass(0);
		GL.Begin(GL.LINES);

		// hMidS adds half the height to x, which equals half the width because the canvas stays
		// square. The marks bracket the region from the horizontal middle to the right edge and
		// from the top to the vertical middle.
		float hMidS = gridCanvas.x + gridCanvas.height/2;
		float hMidE = gridCanvas.x + gridCanvas.height/2 + 20;
		float hLineS = gridCanvas.x + gridCanvas.width - 20;
		float hLineE = gridCanvas.x + gridCanvas.width;
		float vTop = gridCanvas.y;
		float vTopL = gridCanvas.y + 20;
		float vBot = gridCanvas.y + gridCanvas.height/2 - 20;
		float vBotL = gridCanvas.y + gridCanvas.height/2;

		GL.Vertex3(hMidS, vTop, 0);
		GL.Vertex3(hMidE, vTop, 0);

		GL.Vertex3(hLineS, vTop, 0);
		GL.Vertex3(hLineE, vTop, 0);

		GL.Vertex3(hMidS, vTop, 0);
		GL.Vertex3(hMidS, vTopL, 0);

		GL.Vertex3(hLineE, vTop, 0);
		GL.Vertex3(hLineE, vTopL, 0);


		GL.Vertex3(hMidS, vBot, 0);
		GL.Vertex3(hMidS, vBotL, 0);

		GL.Vertex3(hLineE, vBot, 0);
		GL.Vertex3(hLineE, vBotL, 0);


		GL.Vertex3(hMidS, vBotL, 0);
		GL.Vertex3(hMidE, vBotL, 0);

		GL.Vertex3(hLineS, vBotL, 0);
		GL.Vertex3(hLineE, vBotL, 0);

		GL.End();

	}

	/// <summary>
	/// Paints grey over the window outside the canvas viewport: a 30-px top bar, a 20-px left
	/// strip, everything below y 520 and everything right of x 520. DrawGUI calls it after closing
	/// the scroll view, so it covers canvas drawing that reaches past the viewport, and the
	/// controls are drawn on top of it afterwards. The Graphics.DrawTexture strip sits above the
	/// client area and starts 100 px further right for each extra docked tab.
	/// </summary>
	void DrawOverlay(){
		if(EditorGUIUtility.isProSkin){
			Graphics.DrawTexture(new Rect(100*(tabCount-1),-25, position.width - 100*(tabCount-1) - 20, 25), overlay2);
		}else{
			Graphics.DrawTexture(new Rect(100*(tabCount-1),-25, position.width - 100*(tabCount-1) - 20, 25), overlay3);
		}
		GUI.DrawTexture(new Rect(0,0,position.width, 30), overlay);
		GUI.DrawTexture(new Rect(0,30,20,position.height - 30), overlay);
		GUI.DrawTexture(new Rect(0,520,position.width, position.height - 520), overlay);
		GUI.DrawTexture(new Rect(520,30,position.width - 520, position.height - 30), overlay);
	}


	/// <summary>
	/// 20 x 20 handle rectangle centred on centerBounds, rebuilt at the start of each DrawGUI.
	/// DrawUV sets its size to zero when the live selection is empty, so it can neither be hovered
	/// nor pressed.
	/// </summary>
	Rect centerRec;

	/// <summary>
	/// Draws the handle icon for the current tool: content slots 0, 1 and 2 for move when idle,
	/// hovered and pressed; 5 and 6 for rotate; 7 and 8 for scale. The pan tool draws no icon.
	/// </summary>
	void drawIcon(){

		if(centerRec.Contains(Event.current.mousePosition)){
			if(selectedTool == 1){
				if(Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[2].image);
				}else{
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[1].image);
				}
			}else if(selectedTool == 2){
				if(Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[6].image);
				}else{
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[6].image);
				}
			}else if(selectedTool == 3){
				if(Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[8].image);
				}else{
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[8].image);
				}
			}
		}else{
			if(selectedTool == 1){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[0].image);
				}else if(selectedTool == 2){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[5].image);
				}else if(selectedTool == 3){
					GUI.DrawTexture(centerRec,GUIHelper.uvEditorContent[7].image);
				}
		}
		
	}

	/// <summary>
	/// Draws the drag box, the handle, and the UV wireframe of every submesh whose settings have
	/// showUV on, using that submesh's uvMaterial tinted with its uvColor. It changes no selection,
	/// and the closing Repaint keeps the window redrawing continuously.
	/// </summary>
	void DrawUV(bool uv2 = false){



		Rect selectionRec;

		// mouseStart and mouseEnd are in window pixels. Subtracting the viewport origin (20, 30)
		// and adding scrollPos turns them into scroll-content pixels. Width and height stay signed
		// here, so a box dragged up or left has a negative size.
		if(scale > 0.8f){
			selectionRec = new Rect(mouseStart.x + scrollPos.x - 20, mouseStart.y + scrollPos.y - 30, mouseEnd.x - mouseStart.x, mouseEnd.y - mouseStart.y);
		}else{
			selectionRec = new Rect(mouseStart.x - 20, mouseStart.y - 30, mouseEnd.x - mouseStart.x, mouseEnd.y - mouseStart.y);
		}



		if(isDrag && Event.current.button == 0){
			GUI.DrawTexture(selectionRec, selectionTex);
		}

		EditorGUIUtility.AddCursorRect(centerRec, MouseCursor.MoveArrow);
		if(selectedType == 0){
			if(vertices.Count > 0){
				drawIcon();
			}else{
				centerRec.width = 0;
				centerRec.height = 0;
			}
		}else if(selectedType == 1){
			if(edges.Count > 0){
				drawIcon();
			}else{
				centerRec.width = 0;
				centerRec.height = 0;
			}
		}else if(selectedType == 2){
			if(triangles.Count > 0){
				drawIcon();
			}else{
				centerRec.width = 0;
				centerRec.height = 0;
			}
		}

		if(!uvMat){
			uvMat = new Material(Shader.Find("GameDraw/HighlightClip"));
			uvMat.color = Color.cyan;
			uvMat.SetColor("_Color", Color.cyan);
			uvMat.SetColor("_Emission", Color.cyan);
			borderMat.SetColor("_Ambient", Color.cyan);
		}

		uvMat.SetPass(0);

		List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
		int i;
		for(i = 0; i < referencedMesh.subMeshCount; i++){
			matTris.Add(referencedMesh.GetTriangles(i));
		}

		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		

		for(int x = 0; x < referencedMesh.subMeshCount; x++){
			// Submeshes without a settings entry are skipped.
			if(matSettings != null && matSettings.Count > x){
				if(matSettings[x].showUV){
					var tris = matTris[x];
					matSettings[x].uvMaterial.SetColor("_Color", matSettings[x].uvColor);
					matSettings[x].uvMaterial.SetColor("_Emission", matSettings[x].uvColor);
					matSettings[x].uvMaterial.SetColor("_Ambient", matSettings[x].uvColor);
					matSettings[x].uvMaterial.SetPass(0);
					GL.Begin (GL.LINES);
					GL.Color(Color.green);
					// Each triangle becomes three GL line segments, so every corner is sent twice.
					for(int i2 = 0; i2 < tris.Length; i2+=3){
						float p1x = (uVs[tris[i2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
						float p1y = ((1-uVs[tris[i2]].y)*gridCanvas.height/2)+gridCanvas.y;
						float p2x = (uVs[tris[i2+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
						float p2y = ((1-uVs[tris[i2+1]].y)*gridCanvas.height/2)+gridCanvas.y;
						float p3x = (uVs[tris[i2+2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
						float p3y = ((1-uVs[tris[i2+2]].y)*gridCanvas.height/2)+gridCanvas.y;
						GL.Vertex3(p1x, p1y, 0);
						GL.Vertex3(p2x, p2y, 0);
						GL.Vertex3(p2x, p2y, 0);
						GL.Vertex3(p3x, p3y, 0);						
						GL.Vertex3(p3x, p3y, 0);
						GL.Vertex3(p1x, p1y, 0);	
					}
					GL.End ();
				}
			}
		}
		Repaint();
	}


	

	/// <summary>
	/// Applies one drag event of the current tool to the selected UVs, then writes the uv array
	/// back to the mesh. It converts the pixel drag, or the pixel pivot, into UV units with the
	/// inverse of the canvas mapping, and changes each affected vertex once. It always edits uv.
	/// </summary>
	void UpdatePosition(){

		Vector2[] uv = referencedMesh.uv;
		int[] tris = referencedMesh.triangles;

		if(visitedUV == null){
			visitedUV = new Dictionary<int, bool>(uv.Length);
		}else{
			visitedUV.Clear();
		}

		if(selectedType == 0){
			foreach(var i in vertices){
				if(!visitedUV.ContainsKey(i)){
					if(selectedTool == 1){
						// Pixels become UV units by dividing by half the canvas size. At scale
						// 1.95 (W/2 = 487.5), a 10-px drag to the right adds about 0.0205 to u. v
						// is decreased because screen y grows downward.
						uv[i].x+= offset.x/(gridCanvas.width/2);
						uv[i].y-= offset.y/(gridCanvas.height/2);						
					}else if(selectedTool == 2){
						// angle is in degrees and comes from a single drag event, so the rotation
						// builds up a little on each event. The pivot is the centre of
						// centerBounds converted from pixels back into UV space.
						Quaternion angleQ = Quaternion.Euler(0,0,angle);
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[i] = (Vector2)(angleQ * (uv[i] - pivot)) + pivot;
					}else if(selectedTool == 3){
						// The pivot conversion inverts the UV-to-pixel mapping. At scale 1.95,
						// pixel (1218.75, 731.25) gives ((1218.75 - 487.5 - 487.5) / 487.5, 1 -
						// (731.25 - 487.5) / 487.5) = (0.5, 0.5). Each offset from the pivot is
						// then multiplied by deltaX and deltaY, so a factor of 1.01 moves u 0.7
						// out to 0.702.
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[i] = new Vector2(deltaX * (uv[i] - pivot).x, deltaY * (uv[i] - pivot).y) + pivot;
					}
					visitedUV.Add(i, true);
				}
			}
			// Only the Move tool shifts centerBounds, so the handle follows the UVs. Rotate and
			// scale leave it alone, which keeps the pivot still for the whole drag.
			if(selectedTool == 1){
				centerBounds.x = centerBounds.x + offset.x;
				centerBounds.y = centerBounds.y + offset.y;
			}
		}

		else if(selectedType == 1){
			foreach(var i in edges){
				// Corner 2 of a triangle closes back to corner 0 (key - 2); the other corners pair
				// with key + 1. The same rule is used in RecalculateBounds, DrawSelection and
				// OnSceneGUI.
				if(i%3==2){
					if(!visitedUV.ContainsKey(tris[i])){
						if(selectedTool == 1){
							uv[tris[i]].x+= offset.x/(gridCanvas.width/2);
							uv[tris[i]].y-= offset.y/(gridCanvas.height/2);
							visitedUV.Add(tris[i], true);
						}else if(selectedTool == 2){
							Quaternion angleQ = Quaternion.Euler(0,0,angle);
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i]] = (Vector2)(angleQ * (uv[tris[i]] - pivot)) + pivot;
							visitedUV.Add(tris[i], true);
						}else if(selectedTool == 3){
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i]] = new Vector2(deltaX * (uv[tris[i]] - pivot).x, deltaY * (uv[tris[i]] - pivot).y) + pivot;
							visitedUV.Add(tris[i], true);
						}
					}
					if(!visitedUV.ContainsKey(tris[i-2])){
						if(selectedTool == 1){
							uv[tris[i-2]].x+= offset.x/(gridCanvas.width/2);
							uv[tris[i-2]].y-= offset.y/(gridCanvas.height/2);
							visitedUV.Add(tris[i-2], true);
						}else if(selectedTool == 2){
							Quaternion angleQ = Quaternion.Euler(0,0,angle);
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i-2]] = (Vector2)(angleQ * (uv[tris[i-2]] - pivot)) + pivot;
							visitedUV.Add(tris[i-2], true);
						}else if(selectedTool == 3){
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i-2]] = new Vector2(deltaX * (uv[tris[i-2]] - pivot).x, deltaY * (uv[tris[i-2]] - pivot).y) + pivot;
							visitedUV.Add(tris[i-2], true);
						}
					}
				}
				else{
					if(!visitedUV.ContainsKey(tris[i])){
						if(selectedTool == 1){
							uv[tris[i]].x+= offset.x/(gridCanvas.width/2);
							uv[tris[i]].y-= offset.y/(gridCanvas.height/2);
							visitedUV.Add(tris[i], true);
						}else if(selectedTool == 2){
							Quaternion angleQ = Quaternion.Euler(0,0,angle);
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i]] = (Vector2)(angleQ * (uv[tris[i]] - pivot)) + pivot;
							visitedUV.Add(tris[i], true);
						}else if(selectedTool == 3){
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i]] = new Vector2(deltaX * (uv[tris[i]] - pivot).x, deltaY * (uv[tris[i]] - pivot).y) + pivot;
							visitedUV.Add(tris[i], true);
						}
					}
					if(!visitedUV.ContainsKey(tris[i+1])){
						if(selectedTool == 1){
							uv[tris[i+1]].x+= offset.x/(gridCanvas.width/2);
							uv[tris[i+1]].y-= offset.y/(gridCanvas.height/2);
							visitedUV.Add(tris[i+1], true);
						}else if(selectedTool == 2){
							Quaternion angleQ = Quaternion.Euler(0,0,angle);
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i+1]] = (Vector2)(angleQ * (uv[tris[i+1]] - pivot)) + pivot;
							visitedUV.Add(tris[i+1], true);
						}else if(selectedTool == 3){
							float pivotX = centerBounds.x + centerBounds.width/2;
							float pivotY = centerBounds.y + centerBounds.height/2;
							Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
							uv[tris[i+1]] = new Vector2(deltaX * (uv[tris[i+1]] - pivot).x, deltaY * (uv[tris[i+1]] - pivot).y) + pivot;
							visitedUV.Add(tris[i+1], true);
						}
					}
				}
			}
			if(selectedTool == 1){
				centerBounds.x = centerBounds.x + offset.x;
				centerBounds.y = centerBounds.y + offset.y;
			}
		}
		else if(selectedType == 2){
			// Triangle keys are first-corner positions in the whole-mesh triangles array, so key,
			// key + 1 and key + 2 are the triangle's three corners.
			foreach(var i in triangles){
				if(!visitedUV.ContainsKey(tris[i])){
					if(selectedTool == 1){
						uv[tris[i]].x+= offset.x/(gridCanvas.width/2);
						uv[tris[i]].y-= offset.y/(gridCanvas.height/2);
						visitedUV.Add(tris[i], true);
					}else if(selectedTool == 2){
						Quaternion angleQ = Quaternion.Euler(0,0,angle);
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i]] = (Vector2)(angleQ * (uv[tris[i]] - pivot)) + pivot;
						visitedUV.Add(tris[i], true);
					}else if(selectedTool == 3){
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i]] = new Vector2(deltaX * (uv[tris[i]] - pivot).x, deltaY * (uv[tris[i]] - pivot).y) + pivot;
						visitedUV.Add(tris[i], true);
					}
				}
				if(!visitedUV.ContainsKey(tris[i+1])){
					if(selectedTool == 1){
						uv[tris[i+1]].x+= offset.x/(gridCanvas.width/2);
						uv[tris[i+1]].y-= offset.y/(gridCanvas.height/2);
						visitedUV.Add(tris[i+1], true);
					}else if(selectedTool == 2){
						Quaternion angleQ = Quaternion.Euler(0,0,angle);
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i+1]] = (Vector2)(angleQ * (uv[tris[i+1]] - pivot)) + pivot;
						visitedUV.Add(tris[i+1], true);
					}else if(selectedTool == 3){
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i+1]] = new Vector2(deltaX * (uv[tris[i+1]] - pivot).x, deltaY * (uv[tris[i+1]] - pivot).y) + pivot;
						visitedUV.Add(tris[i+1], true);
					}
				}
				if(!visitedUV.ContainsKey(tris[i+2])){
					if(selectedTool == 1){
						uv[tris[i+2]].x+= offset.x/(gridCanvas.width/2);
						uv[tris[i+2]].y-= offset.y/(gridCanvas.height/2);
						visitedUV.Add(tris[i+2], true);
					}else if(selectedTool == 2){
						Quaternion angleQ = Quaternion.Euler(0,0,angle);
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i+2]] = (Vector2)(angleQ * (uv[tris[i+2]] - pivot)) + pivot;
						visitedUV.Add(tris[i+2], true);
					}else if(selectedTool == 3){
						float pivotX = centerBounds.x + centerBounds.width/2;
						float pivotY = centerBounds.y + centerBounds.height/2;
						Vector2 pivot = new Vector2((pivotX - gridCanvas.x - gridCanvas.width/2)/(gridCanvas.width/2), 1-(pivotY - gridCanvas.y)/(gridCanvas.height/2));
						uv[tris[i+2]] = new Vector2(deltaX * (uv[tris[i+2]] - pivot).x, deltaY * (uv[tris[i+2]] - pivot).y) + pivot;
						visitedUV.Add(tris[i+2], true);
					}
				}
			}
			if(selectedTool == 1){
				centerBounds.x = centerBounds.x + offset.x;
				centerBounds.y = centerBounds.y + offset.y;
			}
		}

		// Assigning the edited copy back is what changes the mesh.
		referencedMesh.uv = uv;
		
	}

	/// <summary>
	/// Applies a finished box selection on the left-button release after a drag, redrawing the
	/// wireframe in the same pass. The box is made from mouseStart and mouseEnd with min and max
	/// sorted, so any drag direction works. With no modifier the current type's selection is
	/// replaced; shift toggles, control removes, and both together add. It rebuilds centerBounds
	/// from the corners found in the box and finally clears the drag state.
	/// </summary>
	void DrawUVandCheckSelection(bool uv2 = false){
		float selectionMinX = 0;
		float selectionMinY = 0;
		float selectionMaxX = 0;
		float selectionMaxY = 0;
		float minX = (mouseStart.x < mouseEnd.x ? mouseStart.x : mouseEnd.x);
		float maxX = (mouseStart.x > mouseEnd.x ? mouseStart.x : mouseEnd.x);
		float minY = (mouseStart.y < mouseEnd.y ? mouseStart.y : mouseEnd.y);
		float maxY = (mouseStart.y > mouseEnd.y ? mouseStart.y : mouseEnd.y);

		Rect selectionRect;

		if(scale > 0.8f){
			selectionRect = new Rect(minX + scrollPos.x - 20, minY + scrollPos.y - 30, maxX - minX, maxY - minY);
		}else{
			selectionRect = new Rect(minX - 20, minY - 30, maxX - minX, maxY - minY);
		}

		if(isDrag){
			GUI.DrawTexture(selectionRect, selectionTex);
		}

		if(!uvMat){
			uvMat = new Material(Shader.Find("GameDraw/HighlightClip"));
			uvMat.color = Color.cyan;
			uvMat.SetColor("_Color", Color.cyan);
			uvMat.SetColor("_Emission", Color.cyan);
			borderMat.SetColor("_Ambient", Color.cyan);
		}

		uvMat.SetPass(0);


		List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
		int subMesh;
		for(subMesh = 0; subMesh < referencedMesh.subMeshCount; subMesh++){
			matTris.Add(referencedMesh.GetTriangles(subMesh));
		}
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		Event currentEvent = UnityEngine.Event.current;

		


		// A plain box starts a fresh selection and fresh bounds. With shift or control held, the
		// bounds start from the present centerBounds instead.
		if(!currentEvent.shift && !currentEvent.control){
			center = Vector2.zero;
			firstIsSet = false;
			count = 0;
			if(selectedType == 0){
				vertices.Clear();
				if(vertCheck == null){
					vertCheck = new Dictionary<int, bool>(vertices.Capacity);
				}else{
					vertCheck.Clear();
				}
			}else if(selectedType == 1){
				edges.Clear();
				if(edgeCheck == null){
					edgeCheck = new Dictionary<int, bool>(edges.Capacity);
				}else{
					edgeCheck.Clear();
				}
			}else if(selectedType == 2){
				triangles.Clear();
				if(triCheck == null){
					triCheck = new Dictionary<int, bool>(triangles.Capacity);
				}else{
					triCheck.Clear();
				}
			}
		}else{
			selectionMinX = centerBounds.x;
			selectionMinY = centerBounds.y;
			selectionMaxX = centerBounds.x + centerBounds.width;
			selectionMaxY = centerBounds.y + centerBounds.height;
		}

		// Stops a vertex shared by several triangles from being handled twice in this pass. Under
		// shift, a vertex in three triangles would otherwise be toggled on, off and on again.
		if(visited == null){
			visited = new Dictionary<int, bool>();
		}else{
			visited.Clear();
		}

		bool hasVert = false;

		if(selectedType == 0){
			count = vertices.Count;
		}else if(selectedType == 1){
			count = edges.Count;
		}else if(selectedType == 2){
			count = triangles.Count;
		}

		// Sum of the index counts of the submeshes before x, so offset + i2 is a corner's position
		// in the whole-mesh triangles array, the form edge and triangle keys use. Hidden submeshes
		// still add to it.
		int offset = 0;

		for(int x = 0; x < referencedMesh.subMeshCount; x++){
			var tris = matTris[x];
			if(matSettings[x].showUV){
				matSettings[x].uvMaterial.SetColor("_Color", matSettings[x].uvColor);
				matSettings[x].uvMaterial.SetColor("_Emission", matSettings[x].uvColor);
				matSettings[x].uvMaterial.SetColor("_Ambient", matSettings[x].uvColor);
				matSettings[x].uvMaterial.SetPass(0);
				GL.Begin (GL.LINES);
				GL.Color(Color.green);
				for(int i2 = 0; i2 < tris.Length; i2+=3){
					float p1x = (uVs[tris[i2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p1y = ((1-uVs[tris[i2]].y)*gridCanvas.height/2)+gridCanvas.y;
					float p2x = (uVs[tris[i2+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p2y = ((1-uVs[tris[i2+1]].y)*gridCanvas.height/2)+gridCanvas.y;
					float p3x = (uVs[tris[i2+2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p3y = ((1-uVs[tris[i2+2]].y)*gridCanvas.height/2)+gridCanvas.y;

					switch (selectedType)
					{
						case 0:
							// A vertex counts when its own pixel point lies in the box.
							if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
								if(selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(tris[i2]);
									if(!hasVert){
										visited.Add(tris[i2], true);
									}
									if(!vertCheck.ContainsKey(tris[i2]) && !hasVert){
										vertices.Add(tris[i2]);
										vertCheck.Add(tris[i2], true);
									}								
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(tris[i2+1]);
									if(!hasVert){
										visited.Add(tris[i2+1], true);
									}
									if(!vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
										vertices.Add(tris[i2+1]);
										vertCheck.Add(tris[i2+1], true);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(tris[i2+2]);
									if(!hasVert){
										visited.Add(tris[i2+2], true);
									}
									if(!vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
										vertices.Add(tris[i2+2]);
										vertCheck.Add(tris[i2+2], true);
									}
								}
							}else if(currentEvent.shift){
								if(selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(tris[i2]);
									if(!hasVert){
										visited.Add(tris[i2], true);
									}
									if(vertCheck.ContainsKey(tris[i2]) && !hasVert){
										vertices.Remove(tris[i2]);
										vertCheck.Remove(tris[i2]);
										center -= uVs[tris[i2]];
									}else if(!hasVert){
										vertices.Add(tris[i2]);
										vertCheck.Add(tris[i2], true);
									}
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(tris[i2+1]);
									if(!hasVert){
										visited.Add(tris[i2+1], true);
									}
									if(vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
										vertices.Remove(tris[i2+1]);
										vertCheck.Remove(tris[i2+1]);
									}else if(!hasVert){
										vertices.Add(tris[i2+1]);
										vertCheck.Add(tris[i2+1], true);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(tris[i2+2]);
									if(!hasVert){
										visited.Add(tris[i2+2], true);
									}
									if(vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
										vertices.Remove(tris[i2+2]);
										vertCheck.Remove(tris[i2+2]);
									}else if(!hasVert){
										vertices.Add(tris[i2+2]);
										vertCheck.Add(tris[i2+2], true);
									}
								}
							}else if(currentEvent.control){
								if(selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(tris[i2]);
									if(!hasVert){
										visited.Add(tris[i2], true);
									}
									if(vertCheck.ContainsKey(tris[i2]) && !hasVert){
										vertices.Remove(tris[i2]);
										vertCheck.Remove(tris[i2]);
									}
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(tris[i2+1]);
									if(!hasVert){
										visited.Add(tris[i2+1], true);
									}
									if(vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
										vertices.Remove(tris[i2+1]);
										vertCheck.Remove(tris[i2+1]);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(tris[i2+2]);
									if(!hasVert){
										visited.Add(tris[i2+2], true);
									}
									if(vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
										vertices.Remove(tris[i2+2]);
										vertCheck.Remove(tris[i2+2]);
									}
								}
							}
							break;
						case 1:
							if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
								// An edge counts only when both of its ends are in the box. The
								// keys i2, i2 + 1 and i2 + 2 stand for the edges 0-1, 1-2 and 2-0.
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(!edgeCheck.ContainsKey(offset + i2) && !hasVert){
										edges.Add(offset + i2);
										edgeCheck.Add(offset + i2, true);
									}
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2 + 1);
									if(!hasVert){
										visited.Add(offset + i2 + 1, true);
									}
									if(!edgeCheck.ContainsKey(offset + i2 + 1) && !hasVert){
										edges.Add(offset + i2 + 1);
										edgeCheck.Add(offset + i2 + 1, true);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(offset + i2 + 2);
									if(!hasVert){
										visited.Add(offset + i2 + 2, true);
									}
									if(!edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
										edges.Add(offset + i2 + 2);
										edgeCheck.Add(offset + i2 + 2, true);
									}
								}
							}else if(currentEvent.shift){
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(edgeCheck.ContainsKey(offset + i2) && !hasVert){
										edges.Remove(offset + i2);
										edgeCheck.Remove(offset + i2);
									}else if(!hasVert){
										edges.Add(offset + i2);
										edgeCheck.Add(offset + i2, true);
									}
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2 + 1);
									if(!hasVert){
										visited.Add(offset + i2 + 1, true);
									}
									if(edgeCheck.ContainsKey(offset + i2 + 1) && !hasVert){
										edges.Remove(offset + i2 + 1);
										edgeCheck.Remove(offset + i2 + 1);
									}else if(!hasVert){
										edges.Add(offset + i2 + 1);
										edgeCheck.Add(offset + i2 + 1, true);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(offset + i2 + 2);
									if(!hasVert){
										visited.Add(offset + i2 + 2, true);
									}
									if(edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
										edges.Remove(offset + i2 + 2);
										edgeCheck.Remove(offset + i2 + 2);
									}else if(!hasVert){
										edges.Add(offset + i2 + 2);
										edgeCheck.Add(offset + i2 + 2, true);
									}
								}
							}else if(currentEvent.control){
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(edgeCheck.ContainsKey(offset + i2) && !hasVert){
										edges.Remove(offset + i2);
										edgeCheck.Remove(offset + i2);
									}
								}
								if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2 + 1);
									if(!hasVert){
										visited.Add(offset + i2 + 1, true);
									}
									if(edgeCheck.ContainsKey(offset + i2 + 1) && !hasVert){
										edges.Remove(offset + i2 + 1);
										edgeCheck.Remove(offset + i2 + 1);
									}
								}
								if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
									hasVert = visited.ContainsKey(offset + i2 + 2);
									if(!hasVert){
										visited.Add(offset + i2 + 2, true);
									}
									if(edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
										edges.Remove(offset + i2 + 2);
										edgeCheck.Remove(offset + i2 + 2);
									}
								}
							}
							break;
						case 2:
							if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
								// A triangle counts only when all three of its corners are in the
								// box.
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(!triCheck.ContainsKey(offset + i2) && !hasVert){
										triangles.Add(offset + i2);
										triCheck.Add(offset + i2, true);
									}
								}
							}else if(currentEvent.shift){
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(triCheck.ContainsKey(offset + i2) && !hasVert){
										triangles.Remove(offset + i2);
										triCheck.Remove(offset + i2);
									}else if(!hasVert){
										triangles.Add(offset + i2);
										triCheck.Add(offset + i2, true);
									}
								}
							}else if(currentEvent.control){
								if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
									hasVert = visited.ContainsKey(offset + i2);
									if(!hasVert){
										visited.Add(offset + i2, true);
									}
									if(triCheck.ContainsKey(offset + i2) && !hasVert){
										triangles.Remove(offset + i2);
										triCheck.Remove(offset + i2);
									}
								}
							}
							break;
						default:
							break;
					}

						// The bounds take in every corner inside the box, whatever the selection
						// type, starting from the first one met in this pass.
						if(!firstIsSet){
							if(selectionRect.Contains(new Vector2(p1x,p1y))){
								center = uVs[tris[i2]];
								selectionMinX = selectionMaxX = p1x;
								selectionMaxX+=0.00000001f;
								selectionMinY = selectionMaxY = p1y;
								selectionMaxY+=0.00000001f;
								firstIsSet = true;
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y))){
								center += uVs[tris[i2 + 1]];
								if(!firstIsSet){
									selectionMinX = selectionMaxX = p2x;
									selectionMaxX+=0.00000001f;
									selectionMinY = selectionMaxY = p2y;
									selectionMaxY+=0.00000001f;
									firstIsSet = true;
								}else{
									if(selectionMinX > p2x)
										selectionMinX = p2x;
									if(selectionMaxX < p2x)
										selectionMaxX = p2x;
									if(selectionMinY > p2y)
										selectionMinY = p2y;
									if(selectionMaxY < p2y)
										selectionMaxY = p2y;
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y))){
								center += uVs[tris[i2 + 2]];
								if(!firstIsSet){
									selectionMinX = selectionMaxX = p3x;
									selectionMaxX+=0.00000001f;
									selectionMinY = selectionMaxY = p3y;
									selectionMaxY+=0.00000001f;
									firstIsSet = true;
								}else{
									if(selectionMinX > p3x)
										selectionMinX = p3x;
									if(selectionMaxX < p3x)
										selectionMaxX = p3x;
									if(selectionMinY > p3y)
										selectionMinY = p3y;
									if(selectionMaxY < p3y)
										selectionMaxY = p3y;
								}
							}
						}else{
							if(selectionRect.Contains(new Vector2(p1x,p1y))){
								if(selectionMinX > p1x)
									selectionMinX = p1x;
								if(selectionMaxX < p1x)
									selectionMaxX = p1x;
								if(selectionMinY > p1y)
									selectionMinY = p1y;
								if(selectionMaxY < p1y)
									selectionMaxY = p1y;
								
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y))){
								if(selectionMinX > p2x)
									selectionMinX = p2x;
								if(selectionMaxX < p2x)
									selectionMaxX = p2x;
								if(selectionMinY > p2y)
									selectionMinY = p2y;
								if(selectionMaxY < p2y)
									selectionMaxY = p2y;
								
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y))){
								if(selectionMinX > p3x)
									selectionMinX = p3x;
								if(selectionMaxX < p3x)
									selectionMaxX = p3x;
								if(selectionMinY > p3y)
									selectionMinY = p3y;
								if(selectionMaxY < p3y)
									selectionMaxY = p3y;
								
							}
						}


					

					GL.Vertex3(p1x, p1y, 0);
					GL.Vertex3(p2x, p2y, 0);
					GL.Vertex3(p2x, p2y, 0);
					GL.Vertex3(p3x, p3y, 0);						
					GL.Vertex3(p3x, p3y, 0);
					GL.Vertex3(p1x, p1y, 0);	
				}
				GL.End ();
			}
			offset+= tris.Length;
		}
		// The handle now sits on the box around what the selection caught.
		centerBounds = new Rect(selectionMinX, selectionMinY, selectionMaxX - selectionMinX, selectionMaxY - selectionMinY);


		// Clearing the drag points and isDrag ends the box, so it is neither drawn nor applied
		// again.
		mouseStart = new Vector2(0,0);
		mouseEnd = new Vector2(0,0);
		isDrag = false;
	}

	bool isDrag, isDebug;
	bool firstIsSet;
	int count;
	Vector2 mouseStart;
	Vector2 mouseEnd;

	/// <summary>
	/// Variant of the box pass that uses the box as stored, with its start corner and signed size.
	/// It edits the selection lists by the same add, toggle and remove rules, testing membership
	/// through the dictionaries, and draws the whole wireframe in a single GL block.
	/// </summary>
	void DrawUVandCheckClick(bool uv2 = false){
		Rect selectionRect;

		if(scale > 0.8f){
			selectionRect = new Rect(mouseStart.x + scrollPos.x - 20, mouseStart.y + scrollPos.y - 30, mouseEnd.x - mouseStart.x, mouseEnd.y - mouseStart.y);
		}else{
			selectionRect = new Rect(mouseStart.x - 20, mouseStart.y - 30, mouseEnd.x - mouseStart.x, mouseEnd.y - mouseStart.y);
		}

		if(isDrag){
			GUI.DrawTexture(selectionRect, selectionTex);
		}

		if(!uvMat){
			uvMat = new Material(Shader.Find("GameDraw/HighlightClip"));
			uvMat.color = Color.cyan;
			uvMat.SetColor("_Color", Color.cyan);
			uvMat.SetColor("_Emission", Color.cyan);
			borderMat.SetColor("_Ambient", Color.cyan);
		}
		uvMat.SetPass(0);
		GL.Begin (GL.LINES);
		GL.Color(Color.green);
		int[] tris = referencedMesh.triangles;
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		Event currentEvent = UnityEngine.Event.current;
		if(!currentEvent.shift && !currentEvent.control){
			if(selectedType == 0){
				vertices.Clear();
			}else if(selectedType == 1){
				edges.Clear();
			}else if(selectedType == 2){
				triangles.Clear();
			}
		}

		if(visited == null){
			visited = new Dictionary<int, bool>();
		}else{
			visited.Clear();
		}

		bool hasVert = false;

		List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
		int i;
		for(i = 0; i < referencedMesh.subMeshCount; i++){
			matTris.Add(referencedMesh.GetTriangles(i));
		}

		// Same running offset as in the box pass, so offset + i2 is a whole-mesh corner key.
		int offset = 0;

		for(int x = 0; x < referencedMesh.subMeshCount; x++){
			tris = matTris[x];
			if(matSettings[x].showUV){
				for(int i2 = 0; i2 < tris.Length; i2+=3){
					float p1x = (uVs[tris[i2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p1y = ((1-uVs[tris[i2]].y)*gridCanvas.height/2)+gridCanvas.y;
					float p2x = (uVs[tris[i2+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p2y = ((1-uVs[tris[i2+1]].y)*gridCanvas.height/2)+gridCanvas.y;
					float p3x = (uVs[tris[i2+2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					float p3y = ((1-uVs[tris[i2+2]].y)*gridCanvas.height/2)+gridCanvas.y;

					switch (selectedType)
					{
					case 0:
						if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(tris[i2]);
								if(!hasVert){
									visited.Add(tris[i2], true);
								}
								if(!vertCheck.ContainsKey(tris[i2]) && !hasVert){
									vertices.Add(tris[i2]);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(tris[i2+1]);
								if(!hasVert){
									visited.Add(tris[i2+1], true);
								}
								if(!vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
									vertices.Add(tris[i2+1]);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(tris[i2+2]);
								if(!hasVert){
									visited.Add(tris[i2+2], true);
								}
								if(!vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
									vertices.Add(tris[i2+2]);
								}
							}
						}else if(currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(tris[i2]);
								if(!hasVert){
									visited.Add(tris[i2], true);
								}
								if(vertCheck.ContainsKey(tris[i2]) && !hasVert){
									vertices.Remove(tris[i2]);
								}else if(!hasVert){
									vertices.Add(tris[i2]);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(tris[i2+1]);
								if(!hasVert){
									visited.Add(tris[i2+1], true);
								}
								if(vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
									vertices.Remove(tris[i2+1]);
								}else if(!hasVert){
									vertices.Add(tris[i2+1]);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(tris[i2+2]);
								if(!hasVert){
									visited.Add(tris[i2+2], true);
								}
								if(vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
									vertices.Remove(tris[i2+2]);
								}else if(!hasVert){
									vertices.Add(tris[i2+2]);
								}
							}
						}else if(currentEvent.control){
							if(selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(tris[i2]);
								if(!hasVert){
									visited.Add(tris[i2], true);
								}
								if(vertCheck.ContainsKey(tris[i2]) && !hasVert){
									vertices.Remove(tris[i2]);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(tris[i2+1]);
								if(!hasVert){
									visited.Add(tris[i2+1], true);
								}
								if(vertCheck.ContainsKey(tris[i2+1]) && !hasVert){
									vertices.Remove(tris[i2+1]);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(tris[i2+2]);
								if(!hasVert){
									visited.Add(tris[i2+2], true);
								}
								if(vertCheck.ContainsKey(tris[i2+2]) && !hasVert){
									vertices.Remove(tris[i2+2]);
								}
							}
						}
						break;
					case 1:
						if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(!hasVert){
									visited.Add(offset + i2, true);
								}
								if(!edgeCheck.ContainsKey(offset + i2) && !hasVert){
									edges.Add(offset + i2);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2 + 1);
								if(!hasVert){
									visited.Add(offset + i2 + 1, true);
								}
								if(!edgeCheck.ContainsKey(i2 + 1) && !hasVert){
									edges.Add(i2 + 1);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(offset + i2 + 2);
								if(!hasVert){
									visited.Add(offset + i2 + 2, true);
								}
								if(!edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
									edges.Add(offset + i2 + 2);
								}
							}
						}else if(currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(!hasVert){
									visited.Add(offset + i2, true);
								}
								if(edgeCheck.ContainsKey(offset + i2) && !hasVert){
									edges.Remove(offset + i2);
								}else if(!hasVert){
									edges.Add(offset + i2);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2 + 1);
								if(!hasVert){
									visited.Add(offset + i2 + 1, true);
								}
								if(edgeCheck.ContainsKey(offset + i2 + 1) && !hasVert){
									edges.Remove(offset + i2 + 1);
								}else if(!hasVert){
									edges.Add(offset + i2 + 1);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(offset + i2 + 2);
								if(!hasVert){
									visited.Add(offset + i2 + 2, true);
								}
								if(edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
									edges.Remove(offset + i2 + 2);
								}else if(!hasVert){
									edges.Add(offset + i2 + 2);
								}
							}
						}else if(currentEvent.control){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(!hasVert){
									visited.Add(offset + i2, true);
								}
								if(edgeCheck.ContainsKey(offset + i2) && !hasVert){
									edges.Remove(offset + i2);
								}
							}
							if(selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2 + 1);
								if(!hasVert){
									visited.Add(offset + i2 + 1, true);
								}
								if(edgeCheck.ContainsKey(offset + i2 + 1) && !hasVert){
									edges.Remove(offset + i2 + 1);
								}
							}
							if(selectionRect.Contains(new Vector2(p3x,p3y)) && selectionRect.Contains(new Vector2(p1x,p1y))){
								hasVert = visited.ContainsKey(offset + i2 + 2);
								if(!hasVert){
									visited.Add(offset + 2, true);
								}
								if(edgeCheck.ContainsKey(offset + i2 + 2) && !hasVert){
									edges.Remove(offset + i2 + 2);
								}
							}
						}
						break;
					case 2:
						if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(!triCheck.ContainsKey(offset + i2) && !hasVert){
									triangles.Add(offset + i2);
								}
							}
						}else if(currentEvent.shift){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(triCheck.ContainsKey(offset + i2) && !hasVert){
									triangles.Remove(offset + i2);
								}else if(!hasVert){
									triangles.Add(offset + i2);
								}
							}
						}else if(currentEvent.control){
							if(selectionRect.Contains(new Vector2(p1x,p1y)) && selectionRect.Contains(new Vector2(p2x,p2y)) && selectionRect.Contains(new Vector2(p3x,p3y))){
								hasVert = visited.ContainsKey(offset + i2);
								if(triCheck.ContainsKey(offset + i2) && !hasVert){
									triangles.Remove(offset + i2);
								}
							}
						}
						if(!hasVert){
							visited.Add(offset + i2, true);
						}
						break;
					default:
						break;
					}
					

					GL.Vertex3(p1x, p1y, 0);
					GL.Vertex3(p2x, p2y, 0);
					GL.Vertex3(p2x, p2y, 0);
					GL.Vertex3(p3x, p3y, 0);						
					GL.Vertex3(p3x, p3y, 0);
					GL.Vertex3(p1x, p1y, 0);	
				}
			}
			offset+= tris.Length;
		}
		GL.End ();


		

		mouseStart = new Vector2(0,0);
		mouseEnd = new Vector2(0,0);
		isDrag = false;
	}

	/// <summary>
	/// Draws the current selection on the canvas: a 4 x 4 red square centred on each selected
	/// vertex, a red line for each selected edge, and a half-transparent red fill for each selected
	/// triangle. Edge and triangle keys are read against the whole-mesh triangles array.
	/// </summary>
	void DrawSelection(bool uv2 = false){

		Vector2[] uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		int[] tris = referencedMesh.triangles;

		if(!selectedMat){
			selectedMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat.color = Color.red;
			selectedMat.SetColor("_Color", Color.red);
			selectedMat.SetColor("_Emission", Color.red);
			selectedMat.SetColor("_Ambient", Color.red);
		}

		if(!selectedMat2){
			selectedMat2 = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat2.color = new Color(1,0,0,0.5f);
			selectedMat2.SetColor("_Color", selectedMat2.color);
			selectedMat2.SetColor("_Emission", selectedMat2.color);
			selectedMat2.SetColor("_Ambient", selectedMat2.color);
		}

		if(selectedType == 0){
			selectedMat.SetPass(0);
			foreach(var i in vertices){
				// Subtracting 2 from a square of size 4 centres it on the UV point.
				GUI.DrawTexture(new Rect(uVs[i].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2 - 2,(1-uVs[i].y)*gridCanvas.height/2+gridCanvas.y - 2, 4,4), highlightTex, ScaleMode.StretchToFill, false);
			}
		}else if(selectedType == 1){
			selectedMat.SetPass(0);
			GL.Begin (GL.LINES);
			GL.Color(Color.red);
			foreach(var i in edges){
				float p1x = (uVs[tris[i]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p1y = ((1-uVs[tris[i]].y)*gridCanvas.height/2)+gridCanvas.y;
				float p2x = 0;
				float p2y = 0;
				if(i%3==2){
					p2x = (uVs[tris[i-2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					p2y = ((1-uVs[tris[i-2]].y)*gridCanvas.height/2)+gridCanvas.y;
				}else{
					p2x = (uVs[tris[i+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
					p2y = ((1-uVs[tris[i+1]].y)*gridCanvas.height/2)+gridCanvas.y;
				}
			
				GL.Vertex3(p1x, p1y, 0);
				GL.Vertex3(p2x, p2y, 0);
			}
			GL.End ();
		}else if(selectedType == 2){
			selectedMat2.SetPass(0);
			GL.Begin (GL.TRIANGLES);
			foreach(var i in triangles){
				float p1x = (uVs[tris[i]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p1y = ((1-uVs[tris[i]].y)*gridCanvas.height/2)+gridCanvas.y;
				float p2x = (uVs[tris[i+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p2y = ((1-uVs[tris[i+1]].y)*gridCanvas.height/2)+gridCanvas.y;
				float p3x = (uVs[tris[i+2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p3y = ((1-uVs[tris[i+2]].y)*gridCanvas.height/2)+gridCanvas.y;
				
				GL.Vertex3(p1x, p1y, 0);
				GL.Vertex3(p2x, p2y, 0);	
				GL.Vertex3(p3x, p3y, 0);
			}
			GL.End ();
		}
	}

	/// <summary>
	/// Fills every UV triangle of each submesh with that submesh's debugMaterial in its debugColor,
	/// whether or not showUV is on for that submesh.
	/// </summary>
	void DrawDebug(bool uv2 = false){
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}

		List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
		for(int i = 0; i < referencedMesh.subMeshCount; i++){
			matTris.Add(referencedMesh.GetTriangles(i));
		}

		if(!debugMat){
			debugMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			debugMat.color = new Color(1, 0.627451f, 0.39215687f, 0.3f);
			debugMat.SetColor("_Color", debugMat.color);
			debugMat.SetColor("_Emission", debugMat.color);
			debugMat.SetColor("_Ambient", debugMat.color);
		}
		debugMat.SetPass(0);
		for(int y = 0; y < referencedMesh.subMeshCount; y++){
			var triangles = matTris[y];
			matSettings[y].debugMaterial.SetColor("_Color", matSettings[y].debugColor);
			matSettings[y].debugMaterial.SetColor("_Emission", matSettings[y].debugColor);
			matSettings[y].debugMaterial.SetColor("_Ambient", matSettings[y].debugColor);
			matSettings[y].debugMaterial.SetPass(0);
			GL.Begin (GL.TRIANGLES);
			GL.Color(Color.red);
			for(int i = 0; i < matTris[y].Length; i+=3){
				float p1x = (uVs[triangles[i]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p1y = ((1-uVs[triangles[i]].y)*gridCanvas.height/2)+gridCanvas.y;
				float p2x = (uVs[triangles[i+1]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p2y = ((1-uVs[triangles[i+1]].y)*gridCanvas.height/2)+gridCanvas.y;
				float p3x = (uVs[triangles[i+2]].x*gridCanvas.width/2)+gridCanvas.x + gridCanvas.width/2;
				float p3y = ((1-uVs[triangles[i+2]].y)*gridCanvas.height/2)+gridCanvas.y;
				
				GL.Vertex3(p1x, p1y, 0);
				GL.Vertex3(p2x, p2y, 0);	
				GL.Vertex3(p3x, p3y, 0);
			}
			GL.End ();
		}
	}

	public Vector2 materialsScroll;

	bool holdDown;
	int accordionTab;

	/// <summary>
	/// Lays out the whole window for one event. The canvas part runs inside a scroll view, so mouse
	/// positions there are content pixels. After the view closes come the overlay, toolbars, zoom
	/// bar, side panels, key and pan handling, and the handle-drag logic, all in window pixels. The
	/// order matters: the wireframe and selection are drawn before the overlay covers what lies
	/// outside the viewport, and picking on a press runs before the drag logic records mouseStart.
	/// </summary>
	void DrawGUI(int id = 0){
		Event currentEvent = UnityEngine.Event.current;

		// Rebuilt from centerBounds before anything draws or tests the handle.
		centerRec = new Rect(centerBounds.x + centerBounds.width/2 - 10, centerBounds.y + centerBounds.height/2 - 10, 20, 20);

		bool inHover = false;

		#region ZOOM
		if (currentEvent.type == EventType.ScrollWheel){
			// Each unit of wheel delta changes scale by 0.01; a delta of 3 lowers it from 1.95 to
			// 1.92. No limit is applied here.
			scale -= currentEvent.delta.y * 0.01f;
			RecalculateBounds();
		}
		#endregion

		// The content area is 1040 * scale px square, about 2028 px at scale 1.95, shown through a
		// 520-px viewport.
		GUI.BeginScrollView(new Rect(20,30,520,520),scrollPos, new Rect(0, 0, 520*scale*2, 520*scale*2));

		// Tested after BeginScrollView, so the mouse is in the same content pixels as centerRec.
		inHover = centerRec.Contains(currentEvent.mousePosition);

		// Below scale 1 the background stays at 1040 px.
		if(scale >= 1){
			GUI.DrawTexture(new Rect(0, 0, 520*scale*2, 520*scale*2), bg);
		}else{
			GUI.DrawTexture(new Rect(0, 0, 520*2, 520*2), bg);
		}
		DrawCanvas();
		// The checker and material textures go over the top-right quarter, the same place UV 0..1
		// maps to.
		if(showChecker){
			if(checkerIndex == 0){
				GUI.DrawTexture(new Rect(gridCanvas.x + gridCanvas.width/2, gridCanvas.y, gridCanvas.width/2, gridCanvas.height/2), GUIHelper.uvEditorContent[3].image);
			}else if(checkerIndex == 1){
				GUI.DrawTexture(new Rect(gridCanvas.x + gridCanvas.width/2, gridCanvas.y, gridCanvas.width/2, gridCanvas.height/2), GUIHelper.uvEditorContent[4].image);
			}
		}
		// The settings are rebuilt when the renderer's material count changed (for example after
		// duplicate materials were merged), since they are indexed by material and submesh.
		if(matSettings == null || matSettings.Count != renderer.sharedMaterials.Length){
			matSettings = new List<MaterialSettings>(renderer.sharedMaterials.Length);
			foreach(var mat in renderer.sharedMaterials){
				var newSettings = new MaterialSettings();
				newSettings.material = mat;
				matSettings.Add(newSettings);
			}
		}
		// Every material with Draw Texture on and a main texture is drawn over the UV square in
		// list order, so later entries end up on top.
		foreach(var setting in matSettings){
			if(setting.showTexture && setting.material.mainTexture != null){
				GUI.DrawTexture(new Rect(gridCanvas.x + gridCanvas.width/2, gridCanvas.y, gridCanvas.width/2, gridCanvas.height/2), setting.material.mainTexture);
			}
		}
		// Most events just draw the wireframe. A left-button release after a box drag applies the
		// box selection instead.
		if(currentEvent.type != EventType.MouseUp){
			DrawUV(selectedUv == 0 ? false : true);
		}else{
			if((inHover && currentEvent.type == EventType.MouseDown) || (inHover && currentEvent.type == EventType.MouseDrag)){
				DrawUV(selectedUv == 0 ? false : true);
			}else if (currentEvent.button == 0 && isDrag){
				DrawUVandCheckSelection(selectedUv == 0 ? false : true);
			}else if (currentEvent.button == 0 && currentEvent.type != EventType.MouseUp){
				DrawUVandCheckClick(selectedUv == 0 ? false : true);
			}
		}

		if(isDebug){
			DrawDebug();
		}

		// DrawSelection and DrawDebug are called without an argument here, so they draw from uv.
		DrawSelection();

		// On events other than a press or drag, the hover element is found and marked. On a press
		// away from the handle, the element under the mouse is picked.
		if(currentEvent.type != EventType.MouseDown && currentEvent.type != EventType.MouseDrag){
			if(selectedType == 0){
				HighlightVertex(selectedUv == 0 ? false : true);
			}else if(selectedType == 1){
				HighlightEdge(selectedUv == 0 ? false : true);
			}else if(selectedType == 2){
				HighlightTriangle(selectedUv == 0 ? false : true);
			}
		}
		else if(currentEvent.type == EventType.MouseDown){
			// A press on the handle is left to the drag logic and does not change the selection.
			if(!centerRec.Contains(Event.current.mousePosition)){
				if(selectedType == 0){
					SelectVertex(selectedUv == 0 ? false : true);
				}else if(selectedType == 1){
					SelectEdge(selectedUv == 0 ? false : true);
				}else if(selectedType == 2){
					SelectTriangle(selectedUv == 0 ? false : true);
				}
			}
		}
		
		GUI.EndScrollView();

		DrawOverlay();

		GL.InvalidateState();

		selectedTool = GUI.SelectionGrid(new Rect(20,5,200,20),selectedTool,toolbar, 4);

		selectedType = GUI.SelectionGrid(new Rect(320,5,200,20),selectedType,typeToolbar, 3);

		GUI.Label(new Rect(20,525,40,20), "Zoom");

		// The slider and the number field both edit scale; centerBounds is rebuilt only when the
		// value actually changed.
		var tscale = GUI.HorizontalSlider(new Rect(70,525,270,20),scale,0.9f,20);
		tscale = EditorGUI.FloatField(new Rect(380,525,40,20), tscale);
		if(tscale!=scale){
			scale = tscale;
			RecalculateBounds();
		}

		// Default unwrap of uv, with an undo step saved first.
		if(GUI.Button(new Rect(425,525,90,20), "Unwrap")){
			RegisterUndoUV();
			Unwrap(referencedMesh);
		}

		isDebug = GUI.Toggle(new Rect(540,525,60,20), isDebug, "Debug");

		showChecker = GUI.Toggle(new Rect(600,525,20,20), showChecker, "");

		// A new checker choice sets updateDebugMat, so the scene-view material changes texture on
		// its next draw.
		var tCheckInd = EditorGUI.IntPopup(new Rect(620,525,90,20), checkerIndex, checkerNames, checkerNumbers);

		if(tCheckInd != checkerIndex){
			checkerIndex = tCheckInd;
			updateDebugMat = true;
		}

		drawInScene = GUI.Toggle(new Rect(540,500,100,20), drawInScene, "SceneView");

		debugInScene = GUI.Toggle(new Rect(630,500,100,20), debugInScene, "Use Checker");

		#region UNDO REDO
		GUILayout.BeginArea(new Rect(525,5,position.width-530,25));
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Undo")){
			UndoUV();
		}
		if(GUILayout.Button("Redo")){
			RedoUV();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		#endregion

		#region SideMenu
		// Accordion: the button pressed last picks which panel shows, 0 for materials, 1 for
		// unwrap settings and 3 for save options.
		GUILayout.BeginArea(new Rect(525,50,position.width-530,450));

		if(GUILayout.Button("Materials", GUILayout.Height(15))){
			accordionTab = 0;
		}

		if(accordionTab == 0){
			DrawMaterialSettings();
		}

		if(GUILayout.Button("Unwrap UVs", GUILayout.Height(15))){
			accordionTab = 1;
		}

		if(accordionTab == 1){
			DrawUVUnwrap();
		}


		if(GUILayout.Button("Save Texture", GUILayout.Height(15))){
			accordionTab = 3;
		}
		if(accordionTab == 3){
			DrawSaveList();
		}

		GUILayout.EndArea();
		#endregion

		#region KEYBIND
		// Arrow keys move the view by 2 px; keyCode is tested on whatever event is current.
		if(currentEvent.keyCode == KeyCode.RightArrow){
			scrollPos.x+=2;
		}
		if(currentEvent.keyCode == KeyCode.LeftArrow){
			scrollPos.x-=2;
		}
		if(currentEvent.keyCode == KeyCode.UpArrow){
			scrollPos.y-=2;
		}
		if(currentEvent.keyCode == KeyCode.DownArrow){
			scrollPos.y+=2;
		}
		#endregion

		#region DRAG DROP
		// A press records whether it started inside the viewport. Drags with the pan tool, or with
		// any button other than the left one, then move the view by the mouse delta as long as no
		// modifier is held.
		if(currentEvent.type == EventType.MouseDown){
			if(currentEvent.mousePosition.x > 20 && currentEvent.mousePosition.x < 520 && currentEvent.mousePosition.y > 30 && currentEvent.mousePosition.y < 520){
				clickedInside = true;
			}else{
				clickedInside = false;
			}
		}else if(selectedTool == 0 && currentEvent.type == EventType.MouseDrag || currentEvent.type == EventType.MouseDrag && currentEvent.button != 0){
			if(!currentEvent.shift && !currentEvent.control && clickedInside){
				scrollPos.x+=currentEvent.delta.x;
				scrollPos.y+=currentEvent.delta.y;
			}
		}
		#endregion

		#region MOTION
		// Tools 1 to 3 share this logic. A press on the handle sets holdDown, and while the hold
		// lasts each drag computes offset, angle and the scale factors and calls UpdatePosition. A
		// left press elsewhere in the canvas starts a possible box and saves an undo step, so
		// undoing a later move returns to the state at that press. Drags over 2 px flag a box
		// drag, and a release ends the hold.
		if(selectedTool>0){
			// A move, rotate or scale starts only on a mouse-down inside the handle, with the scale
			// factors back at 1.
			if(inHover && currentEvent.type == EventType.MouseDown || holdDown){
				if(currentEvent.type == EventType.MouseDown || currentEvent.type == EventType.MouseDrag){
					if(!holdDown){
						deltaX = 1;
						deltaY = 1;
					}
					holdDown = true;
					if(currentEvent.type == EventType.MouseDrag){
						// Pixel move since the previous event; lastMousePos is updated below for
						// the next one.
						offset = currentEvent.mousePosition - lastMousePos;
						angle = UnityEngine.Event.current.delta.x + UnityEngine.Event.current.delta.y;
						// Dragging right raises deltaX by 0.001 per pixel (1.001, 1.002, ...). A
						// first move left resets it to 1 and marks the axis negative, giving
						// 0.999. Dragging up raises deltaY because the y delta is negated.
						if(deltaXNegative && UnityEngine.Event.current.delta.x > 0f || !deltaXNegative && UnityEngine.Event.current.delta.x < 0f){
							deltaX = 1;
							deltaXNegative = !deltaXNegative;
						}
						if(deltaYNegative && UnityEngine.Event.current.delta.y > 0f || !deltaYNegative && UnityEngine.Event.current.delta.y < 0f){
							deltaY = 1;
							deltaYNegative = !deltaYNegative;
						}
						deltaX+=UnityEngine.Event.current.delta.x * 0.001f;
						deltaY+=-UnityEngine.Event.current.delta.y * 0.001f;
						UpdatePosition();
					}
					lastMousePos = currentEvent.mousePosition;
					// mouseStart and mouseEnd follow the mouse during a hold, so no box forms
					// while the handle is dragged.
					mouseStart = currentEvent.mousePosition;
					mouseEnd = currentEvent.mousePosition;
				}
			}else if(currentEvent.type == EventType.MouseDown && clickedInside && currentEvent.button == 0){
				mouseStart = currentEvent.mousePosition;
				mouseEnd = currentEvent.mousePosition;
				RegisterUndoUV();
			}

			if(currentEvent.type == EventType.MouseDrag && !holdDown){
				// A drag counts as a box only once a single event moves more than 2 px on either
				// axis.
				if(Mathf.Abs(UnityEngine.Event.current.delta.x) > 2 || Mathf.Abs(UnityEngine.Event.current.delta.y) > 2){
					isDrag = true;
				}
				mouseEnd = currentEvent.mousePosition;
			}
			
			if(currentEvent.type == EventType.MouseUp){
				holdDown = false;
			}
		}
		#endregion

		DrawBasic();

		// GUI.enabled is left on only while GDManager has an active controller that is built and
		// has a mesh.
		if(GDManager.activeController != null){
			if(GDManager.activeController.built && GDManager.activeController.GDMesh != null)
				GUI.enabled = true;
			else
				GUI.enabled = false;
		}else
			GUI.enabled = false;
	}

	/// <summary>
	/// Finds the vertex under the mouse. The mouse is turned into UV units, the first triangle in
	/// each visible submesh that contains it is taken, and its nearest corner becomes activeVertex,
	/// marked with an 8 x 8 yellow square. activeVertex is reset to -1 first, so it stays -1 when
	/// the mouse is over no triangle.
	/// </summary>
	void HighlightVertex(bool uv2 = false){
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		var tris = referencedMesh.triangles;

		// Mouse to UV at scale 1 (canvas 250, 250, 500, 500): a mouse at (625, 375) gives x = (625
		// + 498 - 500) / 250 - 2 = 0.492 and y = 1 - (375 + 249 - 500) / 250 = 0.504. The same
		// conversion appears in every highlight and select method.
		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));

		if(selectedType == 0){
			int hoveredVertex = -1;
			activeVertex = -1;

			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			for(int i = 0; i < referencedMesh.subMeshCount; i++){
				matTris.Add(referencedMesh.GetTriangles(i));
			}

			for(int x = 0; x < matTris.Count; x++){
				if(matSettings[x].showUV){
					tris = matTris[x];
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							int res = NearestPoint(MP, uVs[tris[i]], uVs[tris[i+1]], uVs[tris[i+2]])[0];
							hoveredVertex = tris[i+res];
							activeVertex = hoveredVertex;
							break;
						}
					}
					if(hoveredVertex != -1){
						GUI.DrawTexture(new Rect(uVs[hoveredVertex].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2 - 4,(1-uVs[hoveredVertex].y)*gridCanvas.height/2+gridCanvas.y - 4, 8,8), highlightTex2, ScaleMode.StretchToFill, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Finds the edge under the mouse: inside the first triangle containing the mouse point, it
	/// takes the edge whose midpoint is nearest. The midpoints are passed in the order 0-1, 1-2,
	/// 2-0, so the returned position equals the edge's first corner, and offset + i + position is
	/// its edge key. The edge found is drawn as a line and stored in activeEdge.
	/// </summary>
	void HighlightEdge(bool uv2 = false){
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		int[] tris = referencedMesh.triangles;

		if(!selectedMat){
			selectedMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat.color = Color.red;
			selectedMat.SetColor("_Color", Color.red);
			selectedMat.SetColor("_Emission", Color.red);
			selectedMat.SetColor("_Ambient", Color.red);
		}

		if(!selectedMat2){
			selectedMat2 = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat2.color = new Color(1,0,0,0.5f);
			selectedMat2.SetColor("_Color", selectedMat2.color);
			selectedMat2.SetColor("_Emission", selectedMat2.color);
			selectedMat2.SetColor("_Ambient", selectedMat2.color);
		}

		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));
		float pc1Xnow, pc1Ynow, pc2Xnow, pc2Ynow;

		if(selectedType == 1){
			selectedMat.SetPass(0);
			int[] edge = null;
			int start = -1;
			activeEdge = -1;

			int offset = 0;
			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			for(int i = 0; i < referencedMesh.subMeshCount; i++){
				matTris.Add(referencedMesh.GetTriangles(i));
			}

			for(int x = 0; x < matTris.Count; x++){
				 tris = matTris[x];
				if(matSettings[x].showUV){
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							start = i;
							edge = NearestPoint(MP, (uVs[tris[i]]+uVs[tris[i+1]])/2, (uVs[tris[i+1]]+uVs[tris[i+2]])/2, (uVs[tris[i+2]]+uVs[tris[i]])/2);
							activeEdge = offset + i + edge[0];
							break;
						}
						
					}

					if(edge != null && start != -1){
						GL.Begin (GL.LINES);
						if(edge[0] == 0){
							pc1Xnow = uVs[tris[start]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc1Ynow = (1-uVs[tris[start]].y)*gridCanvas.height/2+gridCanvas.y;
							pc2Xnow = uVs[tris[start+1]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc2Ynow = (1-uVs[tris[start+1]].y)*gridCanvas.height/2+gridCanvas.y;

							GL.Vertex3(pc1Xnow, pc1Ynow, 0);
							GL.Vertex3(pc2Xnow, pc2Ynow, 0);
						}else if(edge[0] == 1){
							pc1Xnow = uVs[tris[start+1]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc1Ynow = (1-uVs[tris[start+1]].y)*gridCanvas.height/2+gridCanvas.y;
							pc2Xnow = uVs[tris[start+2]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc2Ynow = (1-uVs[tris[start+2]].y)*gridCanvas.height/2+gridCanvas.y;
							GL.Vertex3(pc1Xnow, pc1Ynow, 0);
							GL.Vertex3(pc2Xnow, pc2Ynow, 0);
						}else if(edge[0] == 2){
							pc1Xnow = uVs[tris[start+2]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc1Ynow = (1-uVs[tris[start+2]].y)*gridCanvas.height/2+gridCanvas.y;
							pc2Xnow = uVs[tris[start]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
							pc2Ynow = (1-uVs[tris[start]].y)*gridCanvas.height/2+gridCanvas.y;
							GL.Vertex3(pc1Xnow, pc1Ynow, 0);
							GL.Vertex3(pc2Xnow, pc2Ynow, 0);
						}
						GL.End ();
					}
					start = -1;
					
				}
				offset+= tris.Length;
			}
		}
	}

	/// <summary>
	/// Marks the first triangle in each visible submesh that contains the mouse point and stores
	/// its flat key, offset + i, in activeTri.
	/// </summary>
	void HighlightTriangle(bool uv2 = false){
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		int[] tris = referencedMesh.triangles;

		if(!selectedMat){
			selectedMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat.color = Color.red;
			selectedMat.SetColor("_Color", Color.red);
			selectedMat.SetColor("_Emission", Color.red);
			selectedMat.SetColor("_Ambient", Color.red);
		}

		if(!selectedMat2){
			selectedMat2 = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
			selectedMat2.color = new Color(1,0,0,0.5f);
			selectedMat2.SetColor("_Color", selectedMat2.color);
			selectedMat2.SetColor("_Emission", selectedMat2.color);
			selectedMat2.SetColor("_Ambient", selectedMat2.color);
		}

		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));

		float pc1Xnow, pc1Ynow, pc2Xnow, pc2Ynow, pc3Xnow, pc3Ynow;

		if(selectedType == 2){
			selectedMat.SetPass(0);
			int hasTriangle = -1;
			activeTri = -1;

			int offset = 0;
			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			for(int i = 0; i < referencedMesh.subMeshCount; i++){
				matTris.Add(referencedMesh.GetTriangles(i));
			}

			for(int x = 0; x < matTris.Count; x++){
				tris = matTris[x];
				if(matSettings[x].showUV){
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							hasTriangle = i;
							activeTri = offset + i;
							break;
						}
					}

					if(hasTriangle != -1){
						GL.Begin (GL.TRIANGLES);
						pc1Xnow = uVs[tris[hasTriangle]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
						pc1Ynow = (1-uVs[tris[hasTriangle]].y)*gridCanvas.height/2+gridCanvas.y;
						pc2Xnow = uVs[tris[hasTriangle+1]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
						pc2Ynow = (1-uVs[tris[hasTriangle+1]].y)*gridCanvas.height/2+gridCanvas.y;
						pc3Xnow = uVs[tris[hasTriangle+2]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
						pc3Ynow = (1-uVs[tris[hasTriangle+2]].y)*gridCanvas.height/2+gridCanvas.y;

						GL.Vertex3(pc1Xnow, pc1Ynow, 0);
						GL.Vertex3(pc2Xnow, pc2Ynow, 0);
						GL.Vertex3(pc3Xnow, pc3Ynow, 0);

						GL.End ();
					}
					hasTriangle = -1;
				}
				offset+= tris.Length;
			}
		}
	}

	/// <summary>
	/// Rebuilds centerBounds as the pixel box around the live selection, from the chosen UV set.
	/// Callers run it after selection changes, undo and zoom so the handle and pivot follow. It
	/// reads gridCanvas as it stands at the time of the call.
	/// </summary>
	public void RecalculateBounds(bool uv2=false){
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		int[] tris = referencedMesh.triangles;

		bool hasFirst = false;

		if(selectedType == 0){
			float p1x, p1y;
			float minX = 0;
			float maxY = 0;
			float maxX = 0;
			float minY = 0;

			for(int i = 0; i < vertices.Count; i++){
				p1x = uVs[vertices[i]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p1y = (1-uVs[vertices[i]].y)*gridCanvas.height/2+gridCanvas.y;
				if(!hasFirst){
					maxX = p1x;
					minX = p1x;
					minY = p1y;
					maxY = p1y;
					hasFirst = true;
				}
				if(minX > p1x)
					minX = p1x;
				if(maxX < p1x)
					maxX = p1x;
				if(minY > p1y)
					minY = p1y;
				if(maxY < p1y)
					maxY = p1y;
			}
			// Builds the pixel bounding box of the current selection, minY being the top and maxY the
			// bottom. An empty selection gives a zero rect at the origin.
			centerBounds = new Rect(minX,minY,maxX-minX, maxY-minY);
		}else if(selectedType == 1){
			float p1x, p1y, p2x, p2y;
			float minX = 0;
			float maxY = 0;
			float maxX = 0;
			float minY = 0;

			for(int i = 0; i < edges.Count; i++){
				p1x = uVs[tris[edges[i]]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p1y = (1-uVs[tris[edges[i]]].y)*gridCanvas.height/2+gridCanvas.y;
				// The second end wraps as in UpdatePosition: key+1, or key-2 when key%3 == 2.
				int end = edges[i]%3==2 ? edges[i]-2 : edges[i]+1;
				p2x = uVs[tris[end]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p2y = (1-uVs[tris[end]].y)*gridCanvas.height/2+gridCanvas.y;
				if(!hasFirst){
					minX = p1x;
					maxX = p1x;
					minY = p1y;
					maxY = p1y;
					hasFirst = true;
				}
				if(minX > p1x)
					minX = p1x;
				if(maxX < p1x)
					maxX = p1x;
				if(minY > p1y)
					minY = p1y;
				if(maxY < p1y)
					maxY = p1y;
				if(minX > p2x)
					minX = p2x;
				if(maxX < p2x)
					maxX = p2x;
				if(minY > p2y)
					minY = p2y;
				if(maxY < p2y)
					maxY = p2y;
			}
			centerBounds = new Rect(minX,minY,maxX-minX, maxY-minY);
		}else if(selectedType == 2){
			float p1x, p1y, p2x, p2y, p3x, p3y;
			float minX = 0;
			float maxY = 0;
			float maxX = 0;
			float minY = 0;

			// Triangle mode takes in all three corners of each selected triangle.
			for(int i = 0; i < triangles.Count; i++){
				p1x = uVs[tris[triangles[i]]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p1y = (1-uVs[tris[triangles[i]]].y)*gridCanvas.height/2+gridCanvas.y;
				p2x = uVs[tris[triangles[i]+1]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p2y = (1-uVs[tris[triangles[i]+1]].y)*gridCanvas.height/2+gridCanvas.y;
				p3x = uVs[tris[triangles[i]+2]].x*gridCanvas.width/2+gridCanvas.x + gridCanvas.width/2;
				p3y = (1-uVs[tris[triangles[i]+2]].y)*gridCanvas.height/2+gridCanvas.y;
				if(!hasFirst){
					maxX = p1x;
					minX = p1x;
					minY = p1y;
					maxY = p1y;
					hasFirst = true;
				}
				if(minX > p1x)
					minX = p1x;
				if(maxX < p1x)
					maxX = p1x;
				if(minY > p1y)
					minY = p1y;
				if(maxY < p1y)
					maxY = p1y;
				if(minX > p2x)
					minX = p2x;
				if(maxX < p2x)
					maxX = p2x;
				if(minY > p2y)
					minY = p2y;
				if(maxY < p2y)
					maxY = p2y;
				if(minX > p3x)
					minX = p3x;
				if(maxX < p3x)
					maxX = p3x;
				if(minY > p3y)
					minY = p3y;
				if(maxY < p3y)
					maxY = p3y;
			}
			centerBounds = new Rect(minX,minY,maxX-minX, maxY-minY);
		}
	}

	/// <summary>
	/// Picks a vertex on a mouse press: the nearest corner of a triangle under the mouse is added,
	/// toggled or removed by the same modifier rules as the box selection, and centerBounds is
	/// rebuilt. Every visible submesh is searched, so when triangles from several submeshes contain
	/// the point, each hit is applied in submesh order.
	/// </summary>
	void SelectVertex(bool uv2 = false){
		Event currentEvent = UnityEngine.Event.current;
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		var tris = referencedMesh.triangles;
		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));

		if(selectedType == 0){
			int clickedVertex = -1;

			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			for(int i = 0; i < referencedMesh.subMeshCount; i++){
				matTris.Add(referencedMesh.GetTriangles(i));
			}

			for(int x = 0; x < matTris.Count; x++){
				tris = matTris[x];
				if(matSettings[x].showUV){
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							int res = NearestPoint(MP, uVs[tris[i]], uVs[tris[i+1]], uVs[tris[i+2]])[0];
							clickedVertex = tris[i+res];
							
							// Lazy allocation covers the case where the lists were never built by
							// internalInit.
							if(vertices == null)
								vertices = new List<int>(referencedMesh.vertexCount);
							if(vertCheck == null)
								vertCheck = new Dictionary<int, bool>(referencedMesh.vertexCount);

							if(!currentEvent.control && !currentEvent.shift){
								vertices.Clear();
								vertCheck.Clear();
							}

							if(vertCheck == null)
								vertCheck = new Dictionary<int, bool>(referencedMesh.vertexCount);

							if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
								if(!vertCheck.ContainsKey(clickedVertex)){
									vertices.Add(clickedVertex);
									vertCheck.Add(clickedVertex, true);
								}
							}else if(currentEvent.shift){
								if(vertCheck.ContainsKey(clickedVertex)){
									vertices.Remove(clickedVertex);
									vertCheck.Remove(clickedVertex);
								}else{
									vertices.Add(clickedVertex);
									vertCheck.Add(clickedVertex, true);
								}
							}else if(currentEvent.control){
								if(vertCheck.ContainsKey(clickedVertex)){
									vertices.Remove(clickedVertex);
									vertCheck.Remove(clickedVertex);
								}
							}
							RecalculateBounds(uv2);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the edge nearest the mouse inside a triangle under it, as HighlightEdge does. Only the
	/// last submesh with a hit counts, since start and edge are overwritten as the search goes on.
	/// start already includes the offset, so start + edge[0] is the edge key.
	/// </summary>
	void SelectEdge(bool uv2 = false){
		Event currentEvent = UnityEngine.Event.current;
		
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		var tris = referencedMesh.triangles;

		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));

		if(selectedType == 1){
			int[] edge = null;
			int start = -1;

			int offset = 0;
			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			int subMesh;
			for(subMesh = 0; subMesh < referencedMesh.subMeshCount; subMesh++){
				matTris.Add(referencedMesh.GetTriangles(subMesh));
			}

			for(int x = 0; x < matTris.Count; x++){
				tris = matTris[x];
				if(matSettings[x].showUV){
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							start = offset + i;
							edge = NearestPoint(MP, (uVs[tris[i]]+uVs[tris[i+1]])/2, (uVs[tris[i+1]]+uVs[tris[i+2]])/2, (uVs[tris[i+2]]+uVs[tris[i]])/2);
							break;
						}
						
					}
				}
				offset+= tris.Length;
			}

			if(edge != null && start != -1){
				if(edges == null)
					edges = new List<int>(tris.Length);
				if(edgeCheck == null)
					edgeCheck = new Dictionary<int, bool>(tris.Length);
				if(!currentEvent.control && !currentEvent.shift){
					edges.Clear();
					edgeCheck.Clear();
				}
				if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
					if(!edgeCheck.ContainsKey(start + edge[0])){
						edges.Add(start + edge[0]);
						edgeCheck.Add(start + edge[0], true);
					}
				}else if(currentEvent.shift){
					if(edgeCheck.ContainsKey(start + edge[0])){
						edges.Remove(start + edge[0]);
						edgeCheck.Remove(start + edge[0]);
					}else{
						edges.Add(start + edge[0]);
						edgeCheck.Add(start + edge[0], true);
					}
				}else if(currentEvent.control){
					if(edgeCheck.ContainsKey(start + edge[0])){
						edges.Remove(start + edge[0]);
						edgeCheck.Remove(start + edge[0]);
					}
				}

				RecalculateBounds();
			}
		}
	}

	/// <summary>
	/// Same pattern for triangles: the last visible submesh with a triangle containing the point
	/// gives the flat key offset + i, and the modifier rules decide how that key changes the
	/// selection.
	/// </summary>
	void SelectTriangle(bool uv2 = false){
		Event currentEvent = UnityEngine.Event.current;
		var uVs = referencedMesh.uv;
		if(uv2){
			uVs = referencedMesh.uv2;
		}
		var tris = referencedMesh.triangles;
		Vector2 MP = new Vector2(Event.current.mousePosition.x, Event.current.mousePosition.y);
		MP.x = MP.x + 498*scale;
		MP.y = MP.y + 249*scale;

		MP.x = ((MP.x - (gridCanvas.x + gridCanvas.width/2))/(gridCanvas.width/2)) - 2;
		MP.y = 1 - ((MP.y - (gridCanvas.y + gridCanvas.height/2))/(gridCanvas.height/2));

		if(selectedType == 2){
			int hasTriangle = -1;

			List<int[]> matTris = new List<int[]>(referencedMesh.subMeshCount);
			int k;
			for(k = 0; k < referencedMesh.subMeshCount; k++){
				matTris.Add(referencedMesh.GetTriangles(k));
			}

			int offset = 0;
			for(int x = 0; x < matTris.Count; x++){
				tris = matTris[x];
				if(matSettings[x].showUV){
					for(int i = 0; i < tris.Length; i+=3){
						if(IsPointIn(MP, uVs[tris[i]],uVs[tris[i+1]],uVs[tris[i+2]])){
							hasTriangle = offset + i;
							break;
						}
					}
				}

				offset+= tris.Length;
			}

			if(hasTriangle != -1){
				if(triangles == null)
					triangles = new List<int>(tris.Length);
				if(triCheck == null)
					triCheck = new Dictionary<int, bool>(tris.Length);
				if(!currentEvent.control && !currentEvent.shift){
					triangles.Clear();
					triCheck.Clear();
				}
				if(currentEvent.shift && currentEvent.control || !currentEvent.control && !currentEvent.shift){
					if(!triCheck.ContainsKey(hasTriangle)){
						triangles.Add(hasTriangle);
						triCheck.Add(hasTriangle, true);
					}
				}else if(currentEvent.shift){
					if(triCheck.ContainsKey(hasTriangle)){
						triangles.Remove(hasTriangle);
						triCheck.Remove(hasTriangle);
					}else{
						triangles.Add(hasTriangle);
						triCheck.Add(hasTriangle, true);
					}
				}else if(currentEvent.control){
					if(triCheck.ContainsKey(hasTriangle)){
						triangles.Remove(hasTriangle);
						triCheck.Remove(hasTriangle);
					}
				}

				RecalculateBounds();
			}
		}
	}

	UnwrapParam LMparam;
	bool LMParamInit;
	bool useDefault;

	/// <summary>
	/// Unwrap panel. The settings are filled with Unity's defaults once and then edited with
	/// sliders. The Unwrap button saves an undo step and unwraps with these settings, or with the
	/// built-in defaults when Use Default is ticked.
	/// </summary>
	void DrawUVUnwrap(){
		if(!LMParamInit){
			UnwrapParam.SetDefaults(out LMparam);
			LMParamInit = true;
		}
		LMparam.angleError = EditorGUILayout.Slider("Angle Error", LMparam.angleError, 0.01f, 1f);
		LMparam.areaError = EditorGUILayout.Slider("Area Error", LMparam.areaError, 0.01f, 1f);
		LMparam.hardAngle = EditorGUILayout.Slider("Hard Angel", LMparam.hardAngle, 0.01f, 360);
		LMparam.packMargin = EditorGUILayout.Slider("Pack Margin", LMparam.packMargin, 0.01f, 1f);
		EditorGUILayout.HelpBox("Inceasing 'Pack Margin' value higher than 0.1 may lead to Unity's Editor hanging depending on your UV structure, Make sure to always save your work before attempting unwrap.", MessageType.Warning);
		GUILayout.BeginHorizontal();
		useDefault = GUILayout.Toggle(useDefault, "Use Default");
		if(GUILayout.Button("Unwrap")){
			RegisterUndoUV();
			if(!useDefault){
				Unwrap(referencedMesh, LMparam);
			}else{
				Unwrap(referencedMesh);
			}
		}
		GUILayout.EndHorizontal();
	}

	void DrawBasic(){
	}

	void DrawAdvanced(){

	}

	bool isFreeForm;

	/// <summary>
	/// Draws the selection's bounding box with nine 6 x 6 handles at its corners, edge midpoints
	/// and centre. On a press or drag it records the mouse move in FFoffset and, in isFreeForm,
	/// whether a handle is under the mouse; the first handle also adds offset over box size to
	/// FFScale. It changes no UVs itself.
	/// </summary>
	void FreeFormBox(){
		isFreeForm = false;
		// Nothing is drawn while the live selection is empty.
		if(selectedType == 0 && vertices.Count > 0 || selectedType == 1 && edges.Count > 0 || selectedType == 2 && triangles.Count > 0){
			if(!FreeFormMat){
				FreeFormMat = new Material(Shader.Find("GameDraw/HighlightPlusNoCull"));
				FreeFormMat.color = Color.green;
				FreeFormMat.SetColor("_Color", Color.green);
				FreeFormMat.SetColor("_Emission", Color.green);
				FreeFormMat.SetColor("_Ambient", Color.green);
			}

			FreeFormMat.SetPass(0);

			GL.Begin (GL.LINES);
			GL.Color(Color.red);
			DrawBox(centerBounds.x, centerBounds.y, centerBounds.width, centerBounds.height);
			DrawBox(centerBounds.x - 3, centerBounds.y - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width - 3, centerBounds.y - 3, 6, 6);
			DrawBox(centerBounds.x - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
			DrawBox(centerBounds.x - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
			DrawBox(centerBounds.x + centerBounds.width - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
			if(UnityEngine.Event.current.type == EventType.MouseDown || UnityEngine.Event.current.type == EventType.MouseDrag){
				if(UnityEngine.Event.current.type == EventType.MouseDown){
					// A press starts tracking from zero, and each drag measures from the previous
					// event. FFScale goes back to 1 on every event, so it holds only the current
					// event's change.
					FFoffset = Vector2.zero;
					FFlastMousePos = UnityEngine.Event.current.mousePosition;
					FFScale = Vector2.one;
				}else if(UnityEngine.Event.current.type == EventType.MouseDrag){
					FFoffset = UnityEngine.Event.current.mousePosition - FFlastMousePos;
					FFlastMousePos = UnityEngine.Event.current.mousePosition;
					FFScale = Vector2.one;
				}

				ruRec = new Rect(centerBounds.x - 3, centerBounds.y - 3, 6, 6);
				if(ruRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFScale.x+= FFoffset.x/centerBounds.width;
					FFScale.y+= FFoffset.y/centerBounds.height;
					Debug.Log(FFScale);
				}

				muRec = new Rect(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y - 3, 6, 6);
				if(muRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFoffset.x = 0;
				}

				luRec = new Rect(centerBounds.x + centerBounds.width - 3, centerBounds.y - 3, 6, 6);
				if(luRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
				}

				rmRec = new Rect(centerBounds.x - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
				if(rmRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFoffset.y = 0;
				}

				mmRec = new Rect(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
				if(mmRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFScale = Vector2.one;
				}

				lmRec = new Rect(centerBounds.x + centerBounds.width - 3, centerBounds.y + centerBounds.height/2 - 3, 6, 6);
				if(lmRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFoffset.y = 0;
				}

				rbRec = new Rect(centerBounds.x - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
				if(rbRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
				}

				mbRec = new Rect(centerBounds.x + centerBounds.width/2 - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
				if(mbRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
					FFoffset.x = 0;
				}

				lbRec = new Rect(centerBounds.x + centerBounds.width - 3, centerBounds.y + centerBounds.height - 3, 6, 6);
				if(lbRec.Contains(UnityEngine.Event.current.mousePosition)){
					isFreeForm = true;
				}
			}
			GL.End ();

			GL.InvalidateState();
		}
	}

	Vector2 FFlastMousePos;
	Vector2 FFoffset;
	Vector2 FFScale;

	/// <summary>
	/// Outline as four segments (eight points) for GL.LINES; it must run between GL.Begin(GL.LINES)
	/// and GL.End.
	/// </summary>
	void DrawBox(float x, float y, float w, float h){
		GL.Vertex3(x, y, 0);
		GL.Vertex3(x + w, y, 0);

		GL.Vertex3(x + w, y, 0);
		GL.Vertex3(x + w, y + h, 0);
		GL.Vertex3(x + w, y + h, 0);
		GL.Vertex3(x, y + h, 0);

		GL.Vertex3(x, y + h, 0);
		GL.Vertex3(x, y, 0);
	}

	/// <summary>
	/// The nine handle rectangles, rebuilt from centerBounds by FreeFormBox on each press or drag.
	/// </summary>
	Rect ruRec;
	Rect rmRec;
	Rect rbRec;
	Rect muRec;
	Rect mmRec;
	Rect mbRec;
	Rect luRec;
	Rect lmRec;
	Rect lbRec;
	

	/// <summary>
	/// Rotates point about pivot by the quaternion, the same formula UpdatePosition uses inline. z
	/// is dropped by the cast and comes back as 0.
	/// </summary>
	Vector3 RotateVector2(Vector2 pivot, Vector2 point,Quaternion angle) {
		return (Vector2)(angle * (point - pivot)) + pivot;
	}

	/// <summary>
	/// Tells whether p1 and p2 lie on the same side of the line through a and b: the two cross
	/// products point the same way when their dot product is positive. The &gt;= 0 treats a point
	/// on the line as being on the same side, so points on an edge count as inside in IsPointIn.
	/// </summary>
	public bool SameSide(Vector3 p1, Vector3 p2,Vector3 a, Vector3 b){
		Vector3 cp1 = Vector3.Cross((b-a), (p1-a));
		Vector3 cp2 = Vector3.Cross((b-a), (p2-a));

		if (Vector3.Dot(cp1,cp2) >= 0) 
			return true;
		else 
			return false;
	}

	/// <summary>
	/// A point is inside a triangle when it lies on the same side of each edge as the opposite
	/// corner. UVs arrive as Vector2, so z is 0 throughout. For a triangle whose corners are
	/// collinear every cross product is zero, and the test returns true for any point.
	/// </summary>
	public bool IsPointIn(Vector3 point, Vector3 p1,Vector3 p2,Vector3 p3) {
		if (SameSide(point,p1,p2,p3) && SameSide(point,p2,p1,p3) && SameSide(point,p3,p1,p2)) {
			return true;
		} else{
			return false;
		}
	}

	/// <summary>
	/// Returns the corner positions 0, 1 and 2 ordered by distance from p, nearest first; the
	/// callers use only the first entry. With distances 0.3, 0.1 and 0.2 the result is {1, 2, 0}.
	/// Equal distances fall through to the later branches, so a tie between the first two corners
	/// picks 1 or 2 rather than 0.
	/// </summary>
	public int[] NearestPoint(Vector2 p, Vector2 tp1, Vector2 tp2, Vector2 tp3){
		float p1 = Vector2.Distance(p, tp1);
		float p2 = Vector2.Distance(p, tp2);
		float p3 = Vector2.Distance(p, tp3);
		int[] val = new int[3];
		if(p1 < p2){
			if(p1 < p3){
				val[0] = 0;
				if(p2 < p3){
					val[1] = 1;
					val[2] = 2;
				}else{
					val[1] = 2;
					val[2] = 1;
				}
			}else{
				val[0] = 2;
				val[1] = 0;
				val[2] = 1;
			}
		}else if(p2 < p3){
			val[0] = 1;
			if(p1 < p3){
				val[1] = 0;
				val[2] = 2;
			}else{
				val[1] = 2;
				val[2] = 0;
			}
		}else{
			val[0] = 2;
			val[1] = 1;
			val[2] = 0;
		}

		return val;
	}
}
