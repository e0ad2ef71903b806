/*
 * Draws the mesh editor's overlay in the scene view and acts on its buttons. When the overlay is
 * disabled, it draws only a single button that turns it back on. Otherwise it draws a row of mesh
 * buttons, a space popup, a scrolling mesh selector and a nine-button tab grid, then one draggable
 * window for the chosen tab. Selections and window rectangles live in static fields (`gui`,
 * `Controller`, the per-tab rects), so they carry over between calls. `DrawGeneralWindow` is the
 * window callback for the General tab.
 */
using UnityEngine;
using UnityEditor;
using GameDraw;
using System.Linq;
using System;
using Poly2Tri;

namespace GameDrawEditor{
	public partial class GDEditor{
		
		public static void DrawSceneGUI(){
			GUIHelper.LoadForEditor();
			
			// Both paths through this block return, so after the re-enable click the full overlay
			// first appears on the next call.
			if(Controller.disabled){
				if(GUI.Button(new Rect(5,5,40,40), GUIHelper.mainContent[8])){
					Controller.disabled = false;
					return;
				}
				return;
			}
			
			// Without `gui` no tab selection can be read, so nothing else is drawn.
			if(gui==null) return;
			
			// `built` is cleared before `CheckAndBuild`, so the check sees the controller as
			// unbuilt whether or not a manager was found.
			if(GUI.Button(new Rect(10,Screen.height-150,25,25), rebuildContent)){
				if(GDManager.manager!=null){ // Manager is available
					GDManager.manager.getController(Controller.referencedGO, true);
				} // Else is considered as a single mesh expecting a single controller
				Controller.built = false;
				Controller.CheckAndBuild(false);
			}
			
			Controller.space = (Space)EditorGUI.EnumPopup(new Rect(5, Screen.height-60, 60, 25), Controller.space);
			
			// Appends an instantiated copy of the current mesh to `meshes` and gives it the source
			// name in place of the clone name Unity assigns. The selection is not changed, so the
			// copy is only listed at the end.
			if(GUI.Button(new Rect(40,Screen.height-150,25,25), GUIHelper.saveContent[2])){
				temp = (Mesh)MonoBehaviour.Instantiate(Controller.mesh); 
				temp.name = Controller.mesh.name;
				Controller.meshes.Add(temp);
			}
			
			// Slot 0 holds the original and cannot be removed. Otherwise the selection drops by
			// one and the old slot is removed. For example, with slot 3 selected, the selection
			// becomes 2 and entry 3 is removed.
			if(GUI.Button(new Rect(70,Screen.height-150,25,25), GUIHelper.saveContent[3])){
				if(Controller.selectedMesh!=0){
					if(EditorUtility.DisplayDialog("Confirm Deletion", "Are you sure you want to delete the mesh from the list?", "Yes","No")){
						
						Controller.selectedMesh--;
						Controller.meshes.RemoveAt(Controller.selectedMesh + 1);
						// The object then shows the slot now selected instead of the removed mesh.
						ShowSelectedVariant();
					}
				}else{
					EditorUtility.DisplayDialog("Error Deletion", "It is not allowed to delete the Original Mesh.", "Ok");
				}
			}				
			
			// The selector strip starts 110 px above the bottom of the view and is 70 px high.
			GUILayout.BeginArea(new Rect(5, Screen.height - 110, Screen.width + 10, 70));
				meshSelectorScroll = GUILayout.BeginScrollView(meshSelectorScroll, false, false);
				
					DrawMeshSelector();
				
				GUILayout.EndScrollView();
			GUILayout.EndArea();
			
			// Kept so that the Warehouse tab, which only opens another window, can restore the tab
			// that was showing.
			int lastMainSelection = gui.mainSelectionNum;
			
			// Ctrl+1 through Ctrl+9 pick tabs 0 through 8 before the grid is drawn, so the grid
			// shows the new tab in the same pass. Other keys leave the selection unchanged.
			if(Event.current.control){
				switch(Event.current.keyCode){
					case KeyCode.Alpha1: gui.mainSelectionNum = 0; break;
					case KeyCode.Alpha2: gui.mainSelectionNum = 1; break;
					case KeyCode.Alpha3: gui.mainSelectionNum = 2; break;
					case KeyCode.Alpha4: gui.mainSelectionNum = 3; break;
					case KeyCode.Alpha5: gui.mainSelectionNum = 4; break;
					case KeyCode.Alpha6: gui.mainSelectionNum = 5; break;
					case KeyCode.Alpha7: gui.mainSelectionNum = 6; break;
					case KeyCode.Alpha8: gui.mainSelectionNum = 7; break;
					case KeyCode.Alpha9: gui.mainSelectionNum = 8; break;
				}
			}		
			
			gui.mainSelectionNum = GUI.SelectionGrid(new Rect(5,5,380,30), gui.mainSelectionNum, GUIHelper.mainContent, 9); // 9 buttons
			
			// General Tab
			if(gui.mainSelectionNum==0){
				// The window is reset when its corner is off screen: right of or below the view,
				// or more than 30 px past the left or top edge. For example, x = -31 resets the
				// window to (20,100).
				if(	generalRect.x>Screen.width || generalRect.y>Screen.height || generalRect.x+30<0 || generalRect.y+30 < 0){
					generalRect = new Rect(20,100,150,200);
				}
				
				// Every tab uses window id 0, which is possible because only one tab window is
				// drawn per call. A title box sits 40 px above the window, centred on it.
				generalRect = GUILayout.Window(0, generalRect, DrawGeneralWindow, GUIHelper.mainContent[0]);
					GUI.Box(new Rect(generalRect.x+generalRect.width/2-50, generalRect.y - 40,100,20), "General", GUIHelper.titleStyle);
			}
			// Edit Tab
			else if(gui.mainSelectionNum==1){

				// Editing and sculpting work on a copy, never on index 0: the selection moves to 1,
				// and CheckAndBuild supplies that entry when only the original exists.
				if(Controller.selectedMesh == 0) Controller.selectedMesh = 1;
				Controller.CheckAndBuild(false);
				
				if(Controller.built){
					// The edit sub-mode is set back to 0 on every pass while the controller is
					// built.
					gui.editSelectionNum = 0;
				
					// The mode grid is centred at `Screen.width/2-100` but never placed left of x
					// = 400, which keeps it clear of the 380 px wide tab grid. A new mode is
					// applied only when the choice changes.
					int newSelectionNum = GUI.SelectionGrid(Screen.width/2-100 > 400 ? new Rect(Screen.width/2-100,5,190,30) : new Rect(400,5,190,30), gui.selectionNum, GUIHelper.selectionContent, 4);
					if(newSelectionNum!=gui.selectionNum){
						gui.selectionNum = newSelectionNum;
						switch(gui.selectionNum){
							case 0:
						
								// Each case sets both draw flags, so at most one of
								// `drawTriangles` and `drawElements` is on.
								Controller.selection.selectionType = MeshSelection.SelectionType.vertices;
								Manager.drawTriangles = false;
								Manager.drawElements = false;
							
							break;
						
							case 1:
						
								Controller.selection.selectionType = MeshSelection.SelectionType.edges;
								Manager.drawTriangles = false;
								Manager.drawElements = false;
							
							break;
						
							case 2:
						
								Controller.selection.selectionType = MeshSelection.SelectionType.triangles;
								Manager.drawTriangles = true;
								Manager.drawElements = false;
							
							break;
						
							case 3:

								Controller.selection.selectionType = MeshSelection.SelectionType.elements;
								Manager.drawTriangles = false;
								Manager.drawElements = true;
							
							break;
						
							default:break;
						}						
					}
					// The quads toggle is shown only in triangle mode. `Quadrangulate` runs only
					// when the toggle is switched on; switching it off clears the flag and leaves
					// the mesh as it is.
					if(gui.selectionNum == 2){
						bool useQuads = GUI.Toggle(Screen.width/2-100 > 400 ?  new Rect(Screen.width/2+100,10,200,20) : new Rect(600,10,200,20), Controller.useQuads, "Quads (Alpha)");
						if(useQuads!=Controller.useQuads){							
							Controller.useQuads = useQuads;
							if(useQuads) MeshBuildUtil.Quadrangulate(Controller.GDMesh, 60, 10, 10, true, false);
						}
					}
				}
				
				if(	editRect.x>Screen.width || editRect.y>Screen.height || editRect.x+30<0 || editRect.y+30 < 0){
					editRect = new Rect(20,100,250,200);
				}
				editRect = GUILayout.Window(0, editRect, DrawEditGUIWindow, GUIHelper.selectionContent[gui.selectionNum]);
					GUI.Box(new Rect(editRect.x+editRect.width/2-50, editRect.y - 40,100,20), "Edit " + GUIHelper.selectionContent[gui.selectionNum].tooltip, GUIHelper.titleStyle);
			}
			// Optimize Tab
			else if(gui.mainSelectionNum==2){
				if(	optimizeRect.x>Screen.width || optimizeRect.y>Screen.height || optimizeRect.x+30<0 || optimizeRect.y+30 < 0){
					optimizeRect = new Rect(20,100,250,200);
				}
				optimizeRect = GUILayout.Window(0, optimizeRect, DrawOptimizeGUIWindow, GUIHelper.mainContent[2]);
					GUI.Box(new Rect(optimizeRect.x+optimizeRect.width/2-50, optimizeRect.y - 40,100,20), "Optimize", GUIHelper.titleStyle);
			}
			// UVs Tab
			else if(gui.mainSelectionNum==3){
				if(	uvRect.x>Screen.width || uvRect.y>Screen.height || uvRect.x+30<0 || uvRect.y+30 < 0){
					uvRect = new Rect(20, 100, 300, 300);
				}
				uvRect = GUILayout.Window(0, uvRect, DrawUVGUIWindow, GUIHelper.mainContent[3]);
					GUI.Box(new Rect(uvRect.x+uvRect.width/2-50, uvRect.y - 40,100,20), "Edit UVs", GUIHelper.titleStyle);

			}
			// Create Tab
			else if(gui.mainSelectionNum==4){
				if(	createRect.x>Screen.width || createRect.y>Screen.height || createRect.x+30<0 || createRect.y+30 < 0){
					createRect = new Rect(20, 100, 300, 300);
				}
				createRect = GUILayout.Window(0, createRect, DrawCreateGUIWindow, GUIHelper.mainContent[4]);
					GUI.Box(new Rect(createRect.x+createRect.width/2-50, createRect.y - 40,100,20), "Create", GUIHelper.titleStyle);
			}
			// Sculpt Tab
			else if(gui.mainSelectionNum==5){
				// Like the Edit tab, sculpting moves the selection off the original before
				// checking the build.
				if(Controller.selectedMesh == 0) Controller.selectedMesh = 1;
				Controller.CheckAndBuild(false);
					
				if(	sculptRect.x>Screen.width || sculptRect.y>Screen.height || sculptRect.x+30<0 || sculptRect.y+30 < 0){
					sculptRect = new Rect(20, 100, 250, 300);
				}
				sculptRect = GUILayout.Window(0, sculptRect, DrawSculptGUIWindow, GUIHelper.mainContent[5]);
					GUI.Box(new Rect(sculptRect.x+sculptRect.width/2-50, sculptRect.y - 40,100,20), "Sculpt", GUIHelper.titleStyle);
			}
			// Warehouse Tab
			else if(gui.mainSelectionNum==6){
				// This tab opens a separate window and puts the previous tab back, so it never
				// stays selected.
				WarehouseWindow.Init();
				gui.mainSelectionNum = lastMainSelection;
			}
			// CSG Tab
			else if(gui.mainSelectionNum==7){
				if(	booleanRect.x>Screen.width || booleanRect.y>Screen.height || booleanRect.x+30<0 || booleanRect.y+30 < 0){
					booleanRect = new Rect(20, 100, 300, 300);
				}
				booleanRect = GUILayout.Window(0, booleanRect, DrawBooleanGUIWindow, GUIHelper.mainContent[7]);
					GUI.Box(new Rect(booleanRect.x+booleanRect.width/2-50, booleanRect.y - 40,100,20), "Boolean (CSG)", GUIHelper.titleStyle);
			}
			else if(gui.mainSelectionNum==8){
				// Choosing the last tab disables the overlay and resets the tab to General, so
				// re-enabling shows the General window.
				Controller.disabled = true;
				gui.mainSelectionNum = 0;
			}
			
			// The tooltip label follows the mouse at an offset of (10,20). It is drawn after the
			// tab window so it appears on top of it.
			GUI.Label(new Rect(Event.current.mousePosition.x + 10,Event.current.mousePosition.y + 20, 150, 20), GUI.tooltip);
			normalsPanel();
		}
		
		/// <summary>
		/// The window contents draw the current `Controller.mesh` and act on it directly.
		/// </summary>
		public static void DrawGeneralWindow(int id){
			GUILayout.Space(20);
			GUILayout.BeginHorizontal();
			GUILayout.Label("Name : ");
			Controller.mesh.name = GUILayout.TextField(Controller.mesh.name);
			GUILayout.EndHorizontal();
			GUILayout.Label("Vertex Count : " + Controller.mesh.vertexCount);
			// The face count is the number of triangle indices divided by three; for example, 36
			// indices give 12 faces.
			GUILayout.Label("Face Count : " + (Controller.mesh.triangles.Length/3));
			// The edge count is shown only when the GD mesh exists and has edges.
			if(Controller.GDMesh != null && Controller.GDMesh.edges != null && Controller.GDMesh.edges.Count > 0){
				GUILayout.Label("Edge Count : " + Controller.GDMesh.edges.Count);
			}
			GUILayout.Label("Material Count : " + Controller.mesh.subMeshCount);
			GUILayout.Space(10);
			
			EditorGUIUtility.LookLikeControls();
			bool showManager = EditorGUILayout.Toggle("Show Manager", GDManager.showGDManager);
			// This runs only when the toggle changes. Both branches change `hideFlags` between
			// deactivating and reactivating the object, so it ends up active, and then ping it in
			// the editor.
			if(showManager != GDManager.showGDManager){
				// The manager in the scene, made anew when there is none.
				GameObject manager = GDManager.forceGetManager().gameObject;
				GDManager.showGDManager = showManager;
				if(GDManager.showGDManager){
		            manager.active = false;
					manager.hideFlags = 0;
		            manager.active = true;
					EditorGUIUtility.PingObject(manager);
				}else{
		            manager.active = false;
					manager.hideFlags = HideFlags.HideInHierarchy;
		            manager.active = true;					
					EditorGUIUtility.PingObject(manager);
				}
			}

			GUILayout.Space(10);
			GUILayout.BeginHorizontal();
			// An empty path means the dialog was cancelled, and nothing is saved without a
			// referenced filter. A mesh that is already an asset is saved as an instantiated copy;
			// otherwise the mesh itself becomes the new asset.
			if(GUILayout.Button(GUIHelper.saveContent[0])){
				path = EditorUtility.SaveFilePanelInProject("Save Model as an asset", Controller.mesh.name +".asset", "asset", "Please enter a file name to save the model as an asset to");
				if(path.Length != 0){
					filter = Controller.referencedFilter;
					if(filter!=null){
						if(AssetDatabase.Contains(Controller.mesh)){
							AssetDatabase.CreateAsset( MonoBehaviour.Instantiate(Controller.mesh), path);
						}else{
							AssetDatabase.CreateAsset( Controller.mesh, path);
						}
					}
				}
			}
			// Exports with the renderer's shared materials, then refreshes the asset database so
			// the new file appears in the project.
			if(GUILayout.Button(GUIHelper.saveContent[1])){
				path = EditorUtility.SaveFilePanelInProject("Save Model as OBJ", Controller.mesh.name +".obj", "obj", "Please enter a file name to save the model to");
				if(path.Length != 0){
					filter = Controller.referencedFilter;
					if(filter!=null){
						ObjExporter.MeshToFile(Controller.mesh, Controller.objectRenderer.sharedMaterials, path, true);
						AssetDatabase.Refresh();
					}
				}
			}
			if(GUILayout.Button(GUIHelper.saveContent[7])){
				// `SaveFilePanel` returns a full file path rather than a project-relative one, and
				// the dialog opens in the Assets folder.
				path = EditorUtility.SaveFilePanel("Save Model as .ctm (OpenCTM)", Application.dataPath,Controller.mesh.name+".ctm", "ctm");
				if(path.Length != 0){
					filter = Controller.referencedFilter;
					if(filter!=null){
						RenleDex.CompressionManager.SaveMesh(path, filter);
						AssetDatabase.Refresh();
					}
				}
			}
			if(GUILayout.Button(GUIHelper.saveContent[8])){
				path = EditorUtility.OpenFilePanel("Import Model from .ctm (OpenCTM)", Application.dataPath,"ctm");
				if(path.Length != 0){
					filter = Controller.referencedFilter;
					if(filter!=null){
						// The mesh is loaded into the referenced filter.
						RenleDex.CompressionManager.LoadMesh(path, filter);
						// Clearing the cached GD mesh and built flags forces a rebuild: the check
						// takes the freshly loaded mesh as a new variant and builds it.
						Controller._gdmesh = null;
						Controller.GDMesh.isBuilt = false;
						Controller.built = false;
						Controller.CheckAndBuild(false);
						AssetDatabase.Refresh();
					}
				}
			}			
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			// These three buttons act on `Controller.mesh` as it is now, not on a saved copy.
			if(GUILayout.Button("Recalculate Bounds")){
				Controller.mesh.RecalculateBounds();
			}
			if(GUILayout.Button("Recalculate Normals")){
				Controller.mesh.RecalculateNormals();
			}
			if(GUILayout.Button("Recalculate Tangents")){
				MeshUtil.UpdateMeshTangents(Controller.mesh);
			}
			
			// Calling `DragWindow` with no rectangle makes the whole window draggable. Because it
			// comes last, the controls above it take clicks first.
			GUI.DragWindow();
		}
		
	}
}
