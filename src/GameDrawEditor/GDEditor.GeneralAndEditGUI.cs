/*
 * Draws the IMGUI panels of the mesh editor: the main page toolbar, the row of mesh variant slots,
 * the General page and the Edit page, plus a menu command that adds lightmap UVs. The panels share
 * static state: the Controller's variant list (meshes), the selected slot (selectedMesh), the
 * working mesh, the current selection and highlightTris, and the gui settings object. Slot 0
 * always stands for the original mesh, and the other slots hold editable copies. A change of slot
 * clears the selection and then calls Controller.CheckAndBuild(false) to rebuild the object. Each
 * Draw method is meant to run once per GUI pass. Most of them read Controller.mesh without a null
 * check.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using static GameDraw.GDMesh;
using UnityEngine;

namespace GameDrawEditor
{
	public partial class GDEditor
	{
		/// <summary>
		/// Shows the page choice as two 9-column grids, icons first and text second, and compares
		/// the result against gui.mainSelectionNum so that an analytics page event is logged only
		/// when the page actually changes. Index 0 is General and 1 is Edit; only indices 0 to 5
		/// are logged.
		/// </summary>
		public static void DrawMainToolbar()
		{
			int mainSelection = UnityEngine.GUILayout.SelectionGrid(
				gui.mainSelectionNum,
				GUIHelper.mainContent,
				9,
				GUILayout.MinWidth(250)
				);
			
			// The second grid takes the first grid's result as its starting value, so a click in
			// either grid is kept, with the text grid drawn last.
			mainSelection = UnityEngine.GUILayout.SelectionGrid(
				mainSelection,
				GUIHelper.toolbarText,
				9,
				GUILayout.MinWidth(250)
				);
			
			if (mainSelection != gui.mainSelectionNum)
			{
				gui.mainSelectionNum = mainSelection;
				if (mainSelection == 0)
				{
					GameDrawAnalytics.LogPage("General");
				} else if (mainSelection == 1)
				{
					GameDrawAnalytics.LogPage("Edit");
				} else if (mainSelection == 2)
				{
					GameDrawAnalytics.LogPage("Optimize");
				} else if (mainSelection == 3)
				{
					GameDrawAnalytics.LogPage("UV");
				} else if (mainSelection == 4)
				{
					GameDrawAnalytics.LogPage("Create");
				} else if (mainSelection == 5)
				{
					GameDrawAnalytics.LogPage("Sculpt");
				}
			}
			
			// Only edit mode if you are in `Edit` or `Sculpt` mode
			if (gui.mainSelectionNum == 1 || gui.mainSelectionNum == 5)
			{
				// Editing never works on the `Original` mesh
				if (Controller.selectedMesh == 0) {
					// Moves the editor to variant slot 1. Entering Edit or Sculpt while the
					// Original slot is shown therefore always switches to the first copy.
					Controller.selectedMesh = 1;
					Controller.CheckAndBuild(false);
				}
			}
		}
		
		/// <summary>
		/// Draws one 60x45 button per slot in Controller.meshes. Slot 0 shows the original content
		/// icon; the other slots show the mesh name and their index. The button for the selected
		/// slot is drawn with the green highlight style. A click clears the selection and
		/// highlights, points GDManager.manager.aMesh at Controller.mesh, clears Controller.built
		/// and rebuilds.
		/// </summary>
		public static void DrawMeshSelector()
		{
			// Builds the highlight style once and keeps it in a static field: a 1x1 texture filled
			// with green at 25% alpha, used as the background.
			if (selectedBG == null)
			{
				selectedBG = new UnityEngine.GUIStyle();
				var texture = new UnityEngine.Texture2D(1, 1);
				texture.SetPixel(0, 0, new UnityEngine.Color(0, 1, 0, 0.25F));
				texture.Apply();
				selectedBG.normal.background = texture;
				selectedBG.alignment = UnityEngine.TextAnchor.MiddleCenter;
				
			}
			
			btnText = "";
			UnityEngine.GUILayout.BeginHorizontal();
			if (Controller.meshes == null)
			{
				// A null list becomes empty, so the loop draws no slots.
				Controller.meshes = new List<UnityEngine.Mesh>();
			}
			for (int i = 0; i < Controller.meshes.Count; i++)
			{
				if (i != 0)
				{
					if (Controller.meshes[i] != null)
					{
						btnText = Controller.meshes[i].name;
					} else {
						// A slot whose mesh has been destroyed is removed from the list during the
						// loop, and the selection falls back to the Original slot.
						Controller.meshes.RemoveAt(i);
						Controller.selectedMesh = 0;
					}
				}
				UnityEngine.GUIStyle styleName = i == Controller.selectedMesh ? selectedBG : UnityEditor.EditorStyles.miniButtonMid;
				if (i == 0)
				{
					if (
						UnityEngine.GUILayout.Button(
							GUIHelper.originalContent,
							styleName,
							GUILayout.Height(45), GUILayout.Width(60)
							))
					{
						// Going back to the original also sets gui.mainSelectionNum to 0
						// (General). Otherwise DrawMainToolbar would move an Edit or Sculpt page
						// straight back to slot 1.
						Controller.selection.Clear();
						Controller.selectedMesh = 0;
						Controller.mesh = Controller.original;
						gui.mainSelectionNum = 0;
						highlightTris.Clear();
						
						GameDraw.GDManager.manager.aMesh = Controller.mesh;
						Controller.built = false;
						Controller.CheckAndBuild(false);
					}
				} else {
					if (
						UnityEngine.GUILayout.Button(
							btnText,
							styleName,
							GUILayout.Height(45), GUILayout.Width(60)
							))
					{
						Controller.selection.Clear();
						// Only the slot index changes here; the selected mesh is put on the object
						// by CheckAndBuild below, as ShowSelectedVariant describes.
						Controller.selectedMesh = i;
						highlightTris.Clear();
						Controller.selection.Clear();
						GameDraw.GDManager.manager.aMesh = Controller.mesh;
						Controller.built = false;
						Controller.CheckAndBuild(false);
					}
				}
				
				if (i != 0)
				{
					UnityEngine.GUILayout.Label(i.ToString(), GUIHelper.numberStyle, GUILayout.Width(15));
				}
				UnityEngine.GUILayout.Space(5);
			}
			UnityEngine.GUILayout.EndHorizontal();
		}
		
		/// <summary>
		/// Clears the selection; CheckAndBuild then puts meshes[selectedMesh] on the object and
		/// rebuilds its topology.
		/// </summary>
		static void ShowSelectedVariant()
		{
			// Clearing the selection and highlightTris before the rebuild keeps indices from the
			// old mesh from being applied to the new one.
			Controller.selection.Clear();
			highlightTris.Clear();
			Controller.CheckAndBuild(false);
		}

		/// <summary>
		/// The General page edits the working mesh's name and reference and shows its counts. It
		/// also has the manager visibility toggle, adding the object to the Primitives tab, save
		/// and export (asset, OBJ, CTM), CTM import, duplicating and deleting variants, and
		/// recalculating bounds, normals and tangents.
		/// </summary>
		public static void DrawGeneral()
		{
			Controller.mesh.name = UnityEditor.EditorGUILayout.TextField("Name", Controller.mesh.name);
			
			temp = UnityEditor.EditorGUILayout.ObjectField(
				"Mesh",
				Controller.mesh,
				typeof(UnityEngine.Mesh)
			) as UnityEngine.Mesh;
					
			if (temp != Controller.mesh)
			{
				// Picking a different mesh in the field replaces Controller.mesh directly; no
				// rebuild is started.
				Controller.mesh = temp;
			}
			
			UnityEditor.EditorGUILayout.LabelField("Vertices", Controller.mesh.vertexCount.ToString());
			// The triangle count is the index count divided by three. For example, 36 indices give
			// 12 triangles.
			UnityEditor.EditorGUILayout.LabelField("Triangles", (Controller.mesh.triangles.Length / 3).ToString());
			if (Controller.GDMesh != null) {
				if (Controller.GDMesh.edges != null) {
					// The Edges row appears only after the edit mesh has built a non-empty edge
					// list.
					if (Controller.GDMesh.edges.Count > 0)
					{
						UnityEditor.EditorGUILayout.LabelField("Edges", Controller.GDMesh.edges.Count.ToString());
					}
				}
			}
			UnityEditor.EditorGUILayout.LabelField("Materials", Controller.mesh.subMeshCount.ToString());
			
			UnityEngine.GUILayout.Space(10);
			
			var showManager = UnityEditor.EditorGUILayout.Toggle("Show Manager", GameDraw.GDManager.showGDManager);
			if (showManager != GameDraw.GDManager.showGDManager)
			{
				// The manager in the scene, made anew when there is none.
				var m = GameDraw.GDManager.forceGetManager().gameObject;

				// Changing the toggle sets the manager object's hideFlags. The object is
				// deactivated while the flags change and activated again afterwards, and then
				// pinged in the hierarchy.
				GameDraw.GDManager.showGDManager = showManager;
				if (GameDraw.GDManager.showGDManager)
				{
					m.active = false;
					m.hideFlags = HideFlags.None;
					m.active = true;
					
					UnityEditor.EditorGUIUtility.PingObject(m);
				}
				else
				{
					m.active = false;
					m.hideFlags = HideFlags.HideInHierarchy;
					m.active = true;
					
					UnityEditor.EditorGUIUtility.PingObject(m);
				}
			}
			
			UnityEngine.GUILayout.Space(10);
			
			UnityEngine.GUILayout.Label("Add to Primitives Tab");
			// An empty or null primitive name falls back to the mesh name on every pass, so the
			// field can't be left blank.
			if (gui.primitiveName == "" || gui.primitiveName == null)
			{
				gui.primitiveName = Controller.mesh.name;
			}
			gui.primitiveName = UnityEditor.EditorGUILayout.TextField("Primitive Name", gui.primitiveName);
			
			UnityEngine.GUILayout.BeginHorizontal();
			
			gui.primitiveIcon = UnityEditor.EditorGUILayout.ObjectField(
				"Primitive Icon", gui.primitiveIcon, typeof(UnityEngine.Texture2D)
			) as UnityEngine.Texture2D;
			
			if (gui.primitiveIcon != null)
			{
				// The add button appears only once an icon is set. It merges the meshes under the
				// referenced filter's transform into one mesh with its material array and passes
				// both to Primitives.
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[6]))
				{
					filter = Controller.referencedFilter;
					if (filter != null)
					{
						temp = GameDraw.MeshUtil.Merge(filter.transform, out matsArr);
						Primitives.AddToPrimitives(temp, matsArr, gui.primitiveIcon, gui.primitiveName);
					}
				}
			}
			
			UnityEngine.GUILayout.EndHorizontal();
			
			UnityEngine.GUILayout.BeginHorizontal();
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[0]))
				{
					path = UnityEditor.EditorUtility.SaveFilePanelInProject(
							"Save Model as an asset",
							Controller.mesh.name + ".asset",
							"asset",
							"Please enter a file name to save the model as an asset to");
					// An empty path means the save dialog was cancelled. Each file action below
					// also does nothing when there is no referenced filter.
					if (path.Length != 0) {
						filter = Controller.referencedFilter;
						if (filter != null)
						{
							if (UnityEditor.AssetDatabase.Contains(Controller.mesh))
							{
								// A mesh already stored in the AssetDatabase can't become a second
								// asset, so a copy is saved instead. A mesh that isn't stored yet
								// is saved as itself.
								UnityEditor.AssetDatabase.CreateAsset(UnityEngine.Object.Instantiate(Controller.mesh), path);
							} else {
								UnityEditor.AssetDatabase.CreateAsset(Controller.mesh, path);
							}
						}
					}
				}
				
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[1]))
				{
					path = UnityEditor.EditorUtility.SaveFilePanelInProject(
							"Save Model as OBJ",
							Controller.mesh.name + ".obj",
							"obj",
							"Please enter a file name to save the model to");
					if (path.Length != 0) {
						filter = Controller.referencedFilter;
						if (filter != null)
						{
							// The OBJ is written with the renderer's shared materials. The refresh
							// makes a file written inside the project appear in the editor.
							ObjExporter.MeshToFile(Controller.mesh, Controller.objectRenderer.sharedMaterials, path, true);
							UnityEditor.AssetDatabase.Refresh();
						}
					}
				}
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[7]))
				{
					// Unlike the other dialogs, this one returns an absolute path that starts in
					// the Assets folder.
					path = UnityEditor.EditorUtility.SaveFilePanel(
							"Save Model as .ctm (OpenCTM)",
							UnityEngine.Application.dataPath,
							Controller.mesh.name + ".ctm",
							"ctm");
					if (path.Length != 0) {
						filter = Controller.referencedFilter;
						if (filter != null)
						{
							RenleDex.CompressionManager.SaveMesh(path, filter);
							UnityEditor.AssetDatabase.Refresh();
						}
					}
				}
				
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[8]))
				{
					path = UnityEditor.EditorUtility.OpenFilePanel("Import Model from .ctm (OpenCTM)", UnityEngine.Application.dataPath, "ctm");
					if (path.Length != 0) {
						filter = Controller.referencedFilter;
						if (filter != null)
						{
							RenleDex.CompressionManager.LoadMesh(path, filter);
							// The cached editing mesh is dropped and marked unbuilt, and the rebuild
							// takes the imported mesh as a new variant.
							Controller._gdmesh = null;

							// The order matters: _gdmesh is cleared before the flags are reset and
							// CheckAndBuild runs.
							Controller.GDMesh.isBuilt = false;
							Controller.built = false;
							Controller.CheckAndBuild(false);

							UnityEditor.AssetDatabase.Refresh();

						}
					}
				}
				
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[2]))
				{
					// Duplicating adds a copy to the end of the variant list without selecting it.
					// The name is copied back because Instantiate adds a "(Clone)" suffix.
					temp = UnityEngine.Object.Instantiate(Controller.mesh) as UnityEngine.Mesh;
					temp.name = Controller.mesh.name;
					Controller.meshes.Add(temp);
				}
				
				if (UnityEngine.GUILayout.Button(GUIHelper.saveContent[3]))
				{
					if (Controller.selectedMesh!= 0)
					{
						if (UnityEditor.EditorUtility.DisplayDialog(
							"Confirm Deletion",
							"Are you sure you want to delete the mesh from the list?",
							"Yes", "No"))
						{
							// Slot 0 is never deleted. The slot number is lowered first, so the
							// removed index is the old slot. For example, with slot 2 selected,
							// selectedMesh becomes 1 and index 2 is removed.
							Controller.selectedMesh-=1;
							Controller.meshes.RemoveAt(Controller.selectedMesh + 1);
							// The object then shows the slot now selected instead of the removed mesh.
							ShowSelectedVariant();
						}
						
					} else {
						UnityEditor.EditorUtility.DisplayDialog(
							"Error Deletion",
							"It is not allowed to delete the Original Mesh.",
							"Ok");
					}
				}
			UnityEngine.GUILayout.EndHorizontal();
			
			UnityEngine.GUILayout.BeginHorizontal();
				if (UnityEngine.GUILayout.Button("Recalculate Bounds"))
				{
					Controller.mesh.RecalculateBounds();
				}
				
				if (UnityEngine.GUILayout.Button("Recalculate Normals"))
				{
					Controller.mesh.RecalculateNormals();
				}
				
				if (UnityEngine.GUILayout.Button("Recalculate Tangents"))
				{
					GameDraw.MeshUtil.UpdateMeshTangents(Controller.mesh);
				}
			UnityEngine.GUILayout.EndHorizontal();
		}
		
		/// <summary>
		/// The Edit page has two sub-pages, Mesh Editing (0) and Customizer (1), chosen by two
		/// stacked 2-column grids. An analytics event is logged only when the sub-page changes.
		/// </summary>
		public static void DrawEditGUI()
		{
			int _editSubSelectNum = UnityEngine.GUILayout.SelectionGrid(
				gui.editSelectionNum,
				GUIHelper.editSubContent,
				2,
				GUILayout.MinWidth(250)
				);
			_editSubSelectNum = UnityEngine.GUILayout.SelectionGrid(
				_editSubSelectNum,
				gui.editSelection,
				2,
				GUILayout.MinWidth(250)
				);
			
			if (_editSubSelectNum != gui.editSelectionNum)
			{
				gui.editSelectionNum = _editSubSelectNum;
				if (_editSubSelectNum == 0)
				{
					GameDrawAnalytics.LogPage("Mesh Editing");
				} else if (_editSubSelectNum == 1)
				{
					GameDrawAnalytics.LogPage("Customizer");
				}
			}
			
			if (gui.editSelectionNum == 0)
			{
				UnityEngine.GUILayout.Space(10);
				gui.selectionNum = UnityEngine.GUILayout.SelectionGrid(
					gui.selectionNum,
					GUIHelper.selectionContent,
					4,
					GUILayout.MinWidth(250)
					);
				gui.selectionNum = UnityEngine.GUILayout.SelectionGrid(
					gui.selectionNum,
					GUIHelper.selectionText,
					4,
					GUILayout.MinWidth(250)
					);
				if (Controller.selection != null)
				{
					// The 4-column grid index is cast straight to MeshSelection.SelectionType, so
					// the grid's entries must stay in the enum's order.
					Controller.selection.selectionType = (GameDraw.MeshSelection.SelectionType)gui.selectionNum;
					
					UnityEngine.GUILayout.Space(10);
					UnityEngine.GUILayout.BeginHorizontal();
						if (UnityEngine.GUILayout.Button(GUIHelper.editContent[5]))
						{
							DeleteSelection();
						}
						// Extrude is offered only in Face mode and Weld only in Vertex mode.
						// Delete, Grow and Shrink are shown in every mode.
						if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Face)
						{
							if (UnityEngine.GUILayout.Button(GUIHelper.editContent[2]))
							{
								ExtrudeSelection();
							}
						} else {
							if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Vertex)
							{
								if (UnityEngine.GUILayout.Button(GUIHelper.editContent[4]))
								{
									WeldSelection();
								}
							}
						}
						
						if (UnityEngine.GUILayout.Button(GUIHelper.editContent[6]))
						{
							GrowSelection();
						}
						
						if (UnityEngine.GUILayout.Button(GUIHelper.editContent[7]))
						{
							ShrinkSelection();
						}
					UnityEngine.GUILayout.EndHorizontal();
					
					if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Face)
					{
						
						UnityEngine.GUILayout.Label("Assign New Material");
						
						UnityEngine.GUILayout.BeginHorizontal();
						
						UnityEngine.GUILayout.BeginVertical();
						gui.useMaterialID = UnityEditor.EditorGUILayout.Toggle("Use Material ID", gui.useMaterialID);
						if (!gui.useMaterialID) {
							assignedMaterial = UnityEditor.EditorGUILayout.ObjectField(assignedMaterial, typeof(UnityEngine.Material)) as UnityEngine.Material;
						} else {
							// The slider range ends at the renderer's last material index. With
							// three shared materials, for example, IDs run from 0 to 2.
							gui.materialID = UnityEditor.EditorGUILayout.IntSlider("Material ID", gui.materialID, 0, Controller.renderer.sharedMaterials.Length - 1);
						}

						UnityEngine.GUILayout.EndVertical();
						// In ID mode the chosen renderer material replaces assignedMaterial on
						// every pass. Out-of-range IDs leave it unchanged.
						if (gui.useMaterialID && gui.materialID >= 0 && gui.materialID < Controller.renderer.sharedMaterials.Length) {
							assignedMaterial = Controller.renderer.sharedMaterials[gui.materialID];
						}
						if (assignedMaterial != null) {
							if (UnityEngine.GUILayout.Button(GUIHelper.editContent[3]))
							{
								// Controller.locked stays true during the whole assignment. The
								// scene undo is registered, the buffer updated and the Manager
								// marked dirty before the selected triangles are reassigned.
								Controller.locked = true;
								UnityEditor.Undo.RegisterSceneUndo("Assign Material");
								Controller.UpdateBuffer();
								UnityEditor.EditorUtility.SetDirty(Manager);

								GameDraw.GDMesh.GDMeshUtils.AssignMaterial(Controller, Controller.selection.selectedTriangles, assignedMaterial);
								
								Controller.locked = false;
							}
						}
						
						UnityEngine.GUILayout.EndHorizontal();
						
					} else if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Vertex){
						gui.weldThreshold = UnityEditor.EditorGUILayout.FloatField("Weld Threshold", gui.weldThreshold);
					}
					
					if (Controller.selection.selectionType != GameDraw.MeshSelection.SelectionType.Face)
					{
						// The Selection Only flag is cleared whenever the mode isn't Face. Its
						// toggle is shown only in Face mode, so a value set there doesn't carry
						// over into other modes.
						gui.subdivideSelection = false;
					}
					
					UnityEngine.GUILayout.Space(10);

					// subdivision
					UnityEngine.GUILayout.Label("Subdivision");
					
					UnityEngine.GUILayout.BeginHorizontal();
						if (UnityEngine.GUILayout.Button("By Center"))
						{
							SubdivideByCenter();
						}
						
						if (UnityEngine.GUILayout.Button("By Edge"))
						{
							SubdivideByEdge();
						}
					UnityEngine.GUILayout.EndHorizontal();

					if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Face)
					{
						gui.subdivideSelection = UnityEditor.EditorGUILayout.Toggle("Selection Only", gui.subdivideSelection);
					}
					
					if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Face ||
					    Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Object)
					{
						UnityEngine.GUILayout.Space(10);
						if (UnityEngine.GUILayout.Button("Flip Faces 'CW/CCW'"))
						{
							FlipFaceOrientation();
						}
						
						UnityEngine.GUILayout.BeginHorizontal();
								if (UnityEngine.GUILayout.Button("Clone"))
								{
									Clone();
								}
								
								if (UnityEngine.GUILayout.Button("Detach"))
								{
									Detach();
								}
								
								if (UnityEngine.GUILayout.Button("Mirror"))
								{
									Mirror();
								}
						UnityEngine.GUILayout.EndHorizontal();
						
						UnityEngine.GUILayout.Label("Mirror Direction");
						
						bool x = false;
						// Each mirror axis is stored as 1 or -1, and a ticked toggle means -1.
						// Ticking X only gives (-1, 1, 1).
						if (mirrorDirection.x == -1)
						{
							x = true;
						}
						
						bool y = false;
						if (mirrorDirection.y == -1)
						{
							y = true;
						}
						
						bool z = false;
						if (mirrorDirection.z == -1)
						{
							z = true;
						}
						
						x = UnityEditor.EditorGUILayout.Toggle("X", x);
						if (!x)
						{
							mirrorDirection.x = 1;
						} else {
							mirrorDirection.x = -1;
						}
						
						y = UnityEditor.EditorGUILayout.Toggle("Y", y);
						if (!y)
						{
							mirrorDirection.y = 1;
						} else {
							mirrorDirection.y = -1;
						}
						
						z = UnityEditor.EditorGUILayout.Toggle("Z", z);
						if (!z)
						{
							mirrorDirection.z = 1;
						} else {
							mirrorDirection.z = -1;
						}
					}
					
					var newMovePivot = UnityEditor.EditorGUILayout.Toggle("Move pivot", movePivot);
					if (movePivot != newMovePivot)
					{
						// Turning Move pivot on or off resets pivotPosition to the origin.
						movePivot = newMovePivot;
						pivotPosition = UnityEngine.Vector3.zero;
					}
					
					UnityEngine.GUILayout.Space(10);
					
					DrawTransformGUI();
					
					UnityEngine.GUILayout.Space(10);
					
					if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Edge)
					{
						// Split Edge is offered only when exactly one edge is selected.
						if (Controller.selection.selectedEdges.Count == 1)
						{
							if (UnityEngine.GUILayout.Button("Split Edge"))
							{
								SplitEdge();
							}
						}
						UnityEngine.GUILayout.BeginHorizontal();
						
						UnityEngine.GUILayout.EndHorizontal();
					}
					
					// Soft selection detection
					gui.useSoftSelection = UnityEditor.EditorGUILayout.Toggle("Use Soft Selection", gui.useSoftSelection);
					if (gui.useSoftSelection)
					{
						// The soft selection weight is limited to the range -1 to 1 by the slider.
						gui.softSelectionAmount = UnityEditor.EditorGUILayout.Slider("Soft Selection Weight", gui.softSelectionAmount, -1, 1);
						gui.softSelectionOnChange = UnityEditor.EditorGUILayout.Toggle("Change weight ", gui.softSelectionOnChange);
					}
					
					gui.useFreeform = UnityEditor.EditorGUILayout.Toggle("Use Freeform handle", gui.useFreeform);
					
					if (Controller.selection.selectionType == GameDraw.MeshSelection.SelectionType.Vertex)
					{
						VertexProjection.drawVertexProjectionGUI(Controller);
					}
					
					if (UnityEngine.GUILayout.Button("Smooth"))
					{
						Smooth();
					}
					
				}
			} else if (gui.editSelectionNum == 1)
			{
				// The character data is checked before the customizer inspector is drawn.
				CharacterCustomizerEditor.CheckCharacterData(Controller);
				CharacterCustomizerEditor.OnInspectorGUI(Controller);
				UnityEditor.EditorGUILayout.LabelField("Import Mesh");
				UnityEditor.EditorGUILayout.BeginHorizontal();
				gui.ImportedMesh = (UnityEngine.Mesh)UnityEditor.EditorGUILayout.ObjectField(gui.ImportedMesh, typeof(UnityEngine.Mesh), GUILayout.Height(20), GUILayout.Width(120));
				UnityEditor.EditorGUILayout.BeginVertical();
				if (UnityEngine.GUILayout.Button("Import")) {
					// The Import button only sets gui.CreateStatesFromMesh; nothing is built
					// during this pass.
					gui.CreateStatesFromMesh = true;
				}
				UnityEditor.EditorGUILayout.EndVertical();
				UnityEditor.EditorGUILayout.EndHorizontal();
			}
		}

		[UnityEditor.MenuItem("GameDraw/Lightmap/Generate Lightmap UVs", priority=41)]
		public static void GenerateLightmapUVs()
		{
			// Objects without a MeshFilter or mesh are skipped. The UV set is written into the
			// shared mesh, so every object that uses that mesh gets the change.
			foreach(var g in UnityEditor.Selection.gameObjects)
			{
				var mf = g.GetComponent<UnityEngine.MeshFilter>();
				if (mf != null && mf.sharedMesh != null)
				{
					UnityEditor.Unwrapping.GenerateSecondaryUVSet(mf.sharedMesh);
				}
			}
		}
	}
}
