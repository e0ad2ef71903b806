/*
 * Editor GUI for the character customizer, which shapes a mesh by parts and per-part states.
 * CheckCharacterData must run first: it stores the mesh's vertex array as the base pose in
 * originalVerts and finds or creates the MeshMorph asset. DrawSceneGUI then calls DrawMenus, which
 * draws two scene-view panels. The upper panel holds a randomize button and a tree of parts;
 * clicking a part selects it and its vertices. The lower panel lists that part's states as
 * sliders, and changing one lerps the part's vertices from the base pose toward the state's stored
 * positions.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor
{
	public class CharacterCustomizerEditor
	{
		private static bool showCursor = false;
		private static bool sculpt;

		private static Vector2 scrollPosition1 = Vector2.zero;
		private static Vector2 scrollPosition2 = Vector2.zero;

		public static bool DrawBrushMenu=false;
		/// <summary>
		/// Base-pose positions indexed by mesh vertex index; the sliders, ResetPart and the top
		/// randomize button all read from this array and never write into it.
		/// </summary>
		public static Vector3[]originalVerts;
		/// <summary>
		/// Mesh that originalVerts was taken from, compared in CheckCharacterData so switching
		/// meshes recaptures the base pose.
		/// </summary>
		static Mesh originalMesh;


		public static GUIStyle Text;

		/// <summary>
		/// Builds the Text style on every call, then shows an object field for the MeshMorph
		/// reference; the true argument lets scene objects be assigned as well as assets.
		/// </summary>
		public static void OnInspectorGUI( GameDraw.GDController controller) {
			
			Text = new GUIStyle ();
			Text.normal.textColor = Color.blue;
			Text.fontSize = 14;
			Text.fontStyle = FontStyle.Bold;
			var customizer = controller.characterCustomizer;


			customizer.reference = (MeshMorph)EditorGUILayout.ObjectField(customizer.reference, typeof(MeshMorph), true);

		}


		public static void DrawMenus(GameDraw.GDController controller) {

			var customizer = controller.characterCustomizer;

			string AssetPath = GUIHelper.GetGameDrawPath ();

			var boxTexture = (Texture2D)AssetDatabase.LoadAssetAtPath(AssetPath + "/BrushTextures/Box.png", typeof(Texture2D)) ;
			var randomIcon = (Texture2D)AssetDatabase.LoadAssetAtPath(AssetPath + "/BrushTextures/random-icon.png", typeof(Texture2D)) ;

			// Panel sizes are fractions of the screen, e.g. a 1200-pixel-wide view gives panels at
			// x = 20 and 300 pixels wide.
			int width = Screen.width;
			int height = Screen.height;
			GUIStyle settings1 = new GUIStyle();
			settings1.normal.textColor = Color.black;
			GUIStyle settings4 = new GUIStyle();
			settings4.normal.textColor = Color.black;
			GUIStyle TitlebarStyle1 = new GUIStyle();
			TitlebarStyle1.normal.background = boxTexture;
			TitlebarStyle1.normal.textColor = Color.gray;
			TitlebarStyle1.fontStyle = FontStyle.Bold;
			// Lets GUI calls draw as a 2D overlay in the scene view; it is closed by
			// Handles.EndGUI at the end of the method.
			Handles.BeginGUI();
			//Character Customizer


			GUI.Box (new Rect (width / 60, height / 60, width / 4, height /16*7), "", TitlebarStyle1);
			GUI.Box (new Rect (width / 60, height / 2.13f, width / 4, height /16*7), "", TitlebarStyle1); 

			// Restores the whole mesh to the base pose before randomizing from the root, so
			// earlier state offsets are not stacked under the new result.
			if (GUI.Button (new Rect (width / 60*2, height / 17, 30, 30),randomIcon)) {

				customizer.reference.mesh.vertices = originalVerts;
					Randomize.Generate(customizer.reference.root,controller);
					
				controller.UpdateCollider();
			}



			if (GUI.Button (new Rect (width / 60*5, height / 17, width /6, 30), "+ Add New Part")) {

				SOLRABEXAddNewPart wnd = SOLRABEXAddNewPart.init(controller);
				wnd.Show();
			}

			// The scrolled content area is fixed at 500 by 500 pixels, whatever the size of the
			// part tree.
			scrollPosition1 = GUI.BeginScrollView(new Rect(width/60,height/9, width/4, height/18.4f*6.2f), scrollPosition1, new Rect(0, 0, 500, 500), false, true);
			// Falls back to the root so the state list below always has a part to iterate.
			if(customizer.selected == null)
			{
				customizer.selected = customizer.reference.root;
			}

			if (GUI.Button(new Rect(10,10,90,20), "Root")) {
				
				customizer.selected=customizer.reference.root;

			}
			DrawTree(controller, customizer.reference.root,0,0,0);
			GUI.EndScrollView();
	
			int offset = 0;

			// Resets the selected part and its sub-parts to the base pose on a copy of the
			// vertices, writes that copy back, and only then randomizes the part's state values
			// and regenerates it; the root is refused because the top button covers the whole
			// tree.
			if (GUI.Button (new Rect (width / 60*2, height / 1.96f, 30, 30), randomIcon) ) {


				if(customizer.selected!=customizer.reference.root)
				{
				Vector3[] verts = controller.mesh.vertices;
				ResetPart(customizer.selected, controller, verts);
				controller.mesh.vertices = verts;
				Randomize.RandomizeSinglePartState(customizer.selected,controller);
				Randomize.Generate(customizer.selected,controller);

				controller.UpdateCollider();
				}
				else
				{
					EditorUtility.DisplayDialog("Warnning","You Must Specify none root Part","Ok");
				}
			}

			if (GUI.Button (new Rect (width / 60*5, height / 1.96f, width /6, 30), "+ Add new State")) {

				// A state is built from the current vertex selection, which clicking a part in the
				// tree fills in.
				if( controller.selection.selectedVertices.Count>0)
				{
				SOLRABEXAddNewPartState wnd = SOLRABEXAddNewPartState.init( controller);
				wnd.Show();
				}
				else
				{
					EditorUtility.DisplayDialog("Warning","You should first select a body Part","Ok");
				}
			}

			scrollPosition2 = GUI.BeginScrollView(new Rect(width/60, height/1.766f, width/4, height/18.4f*6.2f), scrollPosition2, new Rect(0, 0, 500, 500), false, true);


			// Each state row holds a label, a 0 to 100 slider and a text field, and the rows are
			// placed 30 pixels apart.
			foreach (State ps in customizer.selected.PART_STATES) {


				float previousValue = ps.PartStateValue;


				GUI.Label (new Rect (10,(15)+offset,60,20),ps.Name,settings4);
				ps.PartStateValue  = GUI.HorizontalSlider (new Rect (70, (15 + offset), 65, 20), ps.PartStateValue, 0.0f, 100.0f);

				string text =GUI.TextField(new Rect(140,(15)+offset,40,20),ps.PartStateValue.ToString());

				offset = (offset + 30);
				float num;
				// The text field's parsed value overrides the slider; text that does not parse
				// sets the value to 0.
				float.TryParse(text,out  num );

				ps.PartStateValue=num;

					// The mesh is rewritten only when this row's value actually changed this
					// frame.
					if(previousValue!=ps.PartStateValue)
					{
					controller.gui.selectionNum=-1;
					Vector3[] verts = controller.mesh.vertices;

					// index walks VERTEX_INDEXES in step with VERTEX_VALUES, so the n-th part
					// vertex takes the n-th stored position; it also advances past out-of-range
					// IDs, which keeps the pairing intact.
					int index=0;

					foreach(int vertexID  in customizer.selected.VERTEX_INDEXES)
					{	
					if(vertexID <controller.GDMesh.vertices.Count)
						{
						GDMesh.Vertex vert = controller.GDMesh.vertices[vertexID];
						foreach(int k in controller.GDMesh.relatedVertices[vert.Traits.hashCode].buffer)
						{
							// A value of 25 moves the vertex a quarter of the way, e.g. base
							// (0,0,0) toward (4,0,0) gives (1,0,0); every mesh index listed in
							// relatedVertices for the vertex gets the same point.
							verts[k] = Vector3.Lerp(originalVerts[k], ps.VERTEX_VALUES[index], ps.PartStateValue/100.0f);
							vert.Traits.position = verts[k];
						}
						}
						index++;
					}
					
					controller.mesh.vertices = verts;
					}

			}

			GUI.EndScrollView();

			Handles.EndGUI();

		}




		/// <summary>
		/// Draws the tree depth-first, indenting 10 pixels per level and placing rows at y = 30 +
		/// 22 × o. It returns the row counter after the last descendant, so siblings continue
		/// below. For children A (holding A1) and B: A takes row 0, A1 row 1, and B row 2.
		/// </summary>
		public static int DrawTree(GDController controller, Part p,float offsetX, float offsetY,int offset=0) {



			var customizer = controller.characterCustomizer;


			int i =0;
			int o = offset;
			if (p.Child.Count > 0) {


				foreach (Part Child in p.Child) {

					if (GUI.Button (new Rect (33+offsetX, (30+22*o) , 120, 20), Child.PartName)) {


						customizer.selected=Child;

						// Selecting a part copies its vertex IDs and rebuilds selectedVertices as
						// hash codes, skipping IDs beyond the current vertex count.
						controller.selection.selectedVerticesIDs=new List<int>(Child.VERTEX_INDEXES);

						controller.selection.selectedVertices.Clear();

						foreach(var v in controller.selection.selectedVerticesIDs)
							{
							if(v<controller.GDMesh.vertices.Count)
								controller.selection.selectedVertices.Add(controller.GDMesh.vertices[v].Traits.hashCode);
							}

						
					}
					
					i++;

				o=	DrawTree (controller,Child, offsetX + 10, offsetY * i + 30.0f,o+1);
				}
			}

			return o;
		}

		/// <summary>
		/// Puts the vertices of a part and of its sub-parts back to the base pose; the other parts keep their shapes.
		/// </summary>
		static void ResetPart(Part p, GDController controller, Vector3[] verts) {
			foreach(int v in p.VERTEX_INDEXES)
			{
				GDMesh.Vertex vert = controller.GDMesh.vertices[v];
				foreach(int k in controller.GDMesh.relatedVertices[vert.Traits.hashCode].buffer)
				{
					// Writes into the caller's array; the mesh itself changes only when the caller
					// assigns the array back, as DrawMenus does.
					verts[k] = originalVerts[k];
					vert.Traits.position = verts[k];
				}
			}
			foreach(Part child in p.Child)
				ResetPart(child, controller, verts);
		}

		/// <summary>
		/// Captures the base pose and makes sure customizer.reference points to a MeshMorph asset,
		/// first loading one saved beside the source asset, otherwise creating it.
		/// </summary>
		public static void CheckCharacterData(GameDraw.GDController controller) {

			var customizer = controller.characterCustomizer;

			// This captures the mesh's vertex array as the base pose, once per mesh (again when its
			// vertex count changes), so vertices moved to make a state do not become the base.
			// Randomize and the state sliders lerp from it, so it must run before DrawMenus is used.
			if (originalVerts == null || originalMesh != controller.mesh || originalVerts.Length != controller.mesh.vertexCount)
			{
				originalVerts = controller.mesh.vertices;
				originalMesh = controller.mesh;
			}
			if (customizer.reference == null)
			{
				MeshFilter mesh_filter = controller.transform.GetComponent<MeshFilter>(); 
				// Empty when controller.original is not a saved asset, which leads to the
				// Assets-root branch below.
				string path = AssetDatabase.GetAssetPath (controller.original);
				Debug.Log(path);
				if(path!="")
				{

					// For a path like "Assets/Body.fbx" this gives "Assets/Body.asset", beside the
					// model. A mesh that is itself "Assets/Body.asset" gets "Assets/Body Morph.asset",
					// so the mesh asset is not replaced.
					string file_name = path.Remove(path.LastIndexOf("."))+".asset";
					if(file_name==path)
						file_name = path.Remove(path.LastIndexOf("."))+" Morph.asset";
					//check if exist

					var assetMeshMorf=(MeshMorph)AssetDatabase.LoadAssetAtPath(file_name,typeof(MeshMorph));

					var bExist = false;
					if(assetMeshMorf!=null)
					{
						bExist=true;
					}

					if(bExist)
					{
						customizer.reference=assetMeshMorf;
						return;
					}

					MeshMorph meshMorfAsset = ScriptableObject.CreateInstance<MeshMorph>();
					AssetDatabase.CreateAsset(meshMorfAsset, file_name);
					meshMorfAsset.mesh=mesh_filter.sharedMesh;
					customizer.reference=meshMorfAsset;
				}
				else
				{
					// With no source path, the asset goes in the Assets root, named after the
					// shared mesh.
					MeshMorph meshMorfAsset = ScriptableObject.CreateInstance<MeshMorph>();
					AssetDatabase.CreateAsset(meshMorfAsset, "Assets/" + mesh_filter.sharedMesh.name + ".asset");
					
					customizer.reference=meshMorfAsset;
					
					meshMorfAsset.mesh= mesh_filter.sharedMesh;
				}
			}

		}



		/// <summary>
		/// Scene-view entry point; all drawing happens in DrawMenus.
		/// </summary>
		public static void DrawSceneGUI( GameDraw.GDController controller) {

			var customizer = controller.characterCustomizer;

			DrawMenus (controller);

		}
	}
}
