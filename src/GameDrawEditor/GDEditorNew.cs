/*
 * Draws the scene-view GUI windows of the GameDraw mesh editor as part of the partial GDEditor
 * class. The edit window reads the selection type from gui.selectionNum and shows buttons that
 * call the selection operations defined elsewhere in the class, such as delete, extrude, weld,
 * subdivide, mirror, slice, cap and smooth. The smaller window functions hand off to the other
 * panel draw methods and then call GUI.DragWindow so the window can be dragged. normalsPanel draws
 * a strip at the right edge of the scene view that widens while the mouse hovers over it. Static
 * fields keep tool state (slice, pivot, mirror direction) and window rectangles between repaints.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using GameDraw;
using static GameDraw.GDMesh;
using ClipperLib;
using Poly2Tri;

namespace GameDrawEditor {
	/**
	 * Main Editor for GameDraw.  This code is responsible for maintaining the Scene View/GUI windows and Inspector window.
	 **/
	public partial class GDEditor {

		#region Properties

		static public bool locked = false;
		static object mutexForList = new object();

		static GUIContent rebuildContent = new GUIContent("B", "Rebuild mesh structure");

		public static bool forceRepaint = false;
		
		static int i = 0;

		static public bool useOldGUI = false;
		#endregion
		
		#region GUI WINDOWS

		/// <summary>
		/// Recomputed on every normalsPanel call, either as a 150-pixel-wide panel or as a 12-pixel
		/// collapsed strip, always 300 tall at y 200.
		/// </summary>
		static Rect floatingPanel = new Rect();
		
		/// <summary>
		/// While true, normalsPanel recalculates the mesh normals on every call; turning on
		/// smoothing angles forces it back to false.
		/// </summary>
		static bool autoRecalcNormals = true;
		static bool autoGenerateTriStrips = true;

		static bool useSmoothingAngles = false;
		/// <summary>
		/// Angle threshold in degrees handed to SmoothNormalsByAngle; the slider keeps it between 0
		/// and 180.
		/// </summary>
		static int smoothingAngles = 90;
		
		static Matrix4x4 handlesMatrix = Matrix4x4.zero;
		
		static Mesh previewMesh = new Mesh();
		static Mesh selectedTriMesh = new Mesh();
		
		#region Mutexes
		
		static object trianglesLocker = new object();
		static object vertexLocker = new object();
		static object vertexIDLocker = new object();
		static object edgeLocker = new object();
		static object elementLocker = new object();
		
		static object highlightLocker = new object();
		static object visitedLocker = new object();

		#endregion

		/// <summary>
		/// Carries a start and end index plus an arbitrary payload; the constructor sets only the
		/// indices, so custom stays null until assigned.
		/// </summary>
		public class ThreadData {
			public int start;
			public int end;
			public object custom;

			public ThreadData (int s, int e) {
				start = s;
				end = e;
			}
		}

		public static Vector3 scaleOffset = Vector3.one;

		public static bool transformed = false;
		
		public static Ray[] rays = new Ray[4];
		public static Vector3[] frustum = new Vector3[4];

		public static bool isDragSelection = false;
		
		static List<Vector3> cutPositions = new List<Vector3>();
		static List<Vector3> highlightPos = new List<Vector3>();
		static List<Vector3> highlightPosLocal = new List<Vector3>();
		static List<Edge> cutEdges = new List<Edge>();
		static List<int> triIDs = new List<int>();
		
		public static bool isCut = false;
		public static bool isDragCut = false;

		public static bool isSlice = false;

		public static List<Edge> sliceEdges = new List<Edge>();
		public static List<Vector3> slicePoints = new List<Vector3>();
		public static bool isSlicing = false;

		public static List<Vector3> spoints = new List<Vector3>();

		public static List<Vector3> highlightPoints = new List<Vector3>();

		public static bool movePivot = false;
		public static bool updatePivot = false;

		public static Quaternion rotation = Quaternion.identity;
		/// <summary>
		/// Per-axis sign where -1 marks an axis to mirror; the default mirrors only Z. The edit
		/// window turns each component into a toggle and writes it back.
		/// </summary>
		static Vector3 mirrorDirection = new Vector3(1f, 1f, -1f);


		/// <summary>
		/// Draws nothing but the drag area when there is no selection. The selection type is
		/// overwritten from gui.selectionNum on every draw, so the enum always follows the toolbar
		/// index, and each section below checks that type to decide which controls to show.
		/// </summary>
		public static void DrawEditGUIWindow (int id) {	//Unity draw function (New system, no more OnSceneGUI(), all GUI should be drawn by this)
			if(Controller.selection != null){
				Controller.selection.selectionType = (MeshSelection.SelectionType)gui.selectionNum;
				GUILayout.Space(10);
				
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Triangles) {
					bool useQuads = GUILayout.Toggle(Controller.useQuads, "Detect Quads (Alpha)");
					// Only a change of the toggle acts: switching it on quadrangulates the mesh
					// once, switching it off only clears the flag.
					if(useQuads != Controller.useQuads) {
						Controller.useQuads = useQuads;
						if(useQuads) {
							MeshBuildUtil.Quadrangulate(Controller.GDMesh, 60, 10, 10, true, false);
						}
					}
				}
				
				GUILayout.BeginHorizontal();
				//Delete Button.
				if(GUILayout.Button(GUIHelper.editContent[5])) {
					DeleteSelection();
				}
				
				//Extrude button.
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Triangles) {
					if(GUILayout.Button(GUIHelper.editContent[2])) {
						ExtrudeSelection();
					}
				} else if(Controller.selection.selectionType == MeshSelection.SelectionType.Vertices) {
					if(GUILayout.Button(GUIHelper.editContent[4])) {
						WeldSelection();
					}
				}
				
				if(GUILayout.Button(GUIHelper.editContent[6])) {
					GrowSelection();
				}
				
				if(GUILayout.Button(GUIHelper.editContent[7])) {
					ShrinkSelection();
				}

				//Assign material button.
				GUILayout.EndHorizontal();
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Triangles) {
					GUILayout.Label("Assign New Material");
					GUILayout.BeginHorizontal();
					GUILayout.BeginVertical();
					gui.useMaterialID = GUILayout.Toggle(gui.useMaterialID, "Use Material ID");
					if(!gui.useMaterialID) {
						// Any exception from the object field is caught and ignored, so
						// assignedMaterial keeps its previous value and the rest of the window
						// still draws.
						try {
							assignedMaterial = (Material)EditorGUILayout.ObjectField(assignedMaterial, typeof(Material));
						} catch(Exception e) { }
					} else {
						GUILayout.BeginHorizontal();
						GUILayout.Label("Material ID");
						// The slider runs from 0 to the last material index and the cast
						// truncates, so a value of 1.7 selects material 1.
						gui.materialID = (int)GUILayout.HorizontalSlider(gui.materialID, 0, Controller.renderer.sharedMaterials.Length - 1);
						GUILayout.EndHorizontal();
					}
					GUILayout.EndVertical();
					if(gui.useMaterialID) {
						// The index is range-checked before the lookup because the slider range
						// follows the current material count.
						if(gui.materialID >= 0 && gui.materialID < Controller.renderer.sharedMaterials.Length) {
							assignedMaterial = Controller.renderer.sharedMaterials[gui.materialID];
						}
					}
					if(assignedMaterial != null) {
						if(GUILayout.Button(GUIHelper.editContent[3])) {
							// The controller stays locked while the undo step is registered, the
							// buffer is updated and the material is assigned, so the change can be
							// undone as one step.
							Controller.locked = true;
							Undo.RegisterSceneUndo("Assign Material");
							Controller.UpdateBuffer();
							EditorUtility.SetDirty(Manager);
							
							GDMeshUtils.AssignMaterial(Controller, Controller.selection.selectedTriangles, assignedMaterial);
							Controller.locked = false;
						}
					}
					GUILayout.EndHorizontal();
				} else if(Controller.selection.selectionType == MeshSelection.SelectionType.Vertices) {
					EditorGUIUtility.LookLikeControls();
					gui.weldThreshold = EditorGUILayout.FloatField("Weld Threshold", gui.weldThreshold);
				}
				
				// "Selection Only" is offered only in triangle mode, so the flag is cleared in
				// every other mode.
				if(Controller.selection.selectionType != MeshSelection.SelectionType.Triangles)
					gui.subdivideSelection = false;
				
				//Subdivisions.
				GUILayout.Space(10);
				GUILayout.Label("Subdivision");
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("By Center")) {
					SubdivideByCenter();
				}
				if(GUILayout.Button("By Edge")) {
					SubdivideByEdge();
				}
				GUILayout.EndHorizontal();
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Triangles)
					gui.subdivideSelection = GUILayout.Toggle(gui.subdivideSelection, "Selection Only");
				
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Triangles || Controller.selection.selectionType == MeshSelection.SelectionType.Surface) {
					GUILayout.Space(10);
					
					// The toggle value is written back on every draw, and the mesh collider is
					// pointed at the flipped mesh or at the controller mesh to match it.
					bool drawFlipped = GUILayout.Toggle(Manager.drawFlipped, "Work on Flipped faces");
					Manager.drawFlipped = drawFlipped;
					
					MeshCollider thisCollider = Manager.GetComponent<Collider>() as MeshCollider;
					if(thisCollider) {
						if(drawFlipped) {
							Manager.buildFlippedMesh(Controller.mesh);
							thisCollider.sharedMesh = Manager.flippedMesh;
						} else {
							thisCollider.sharedMesh = Controller.mesh;
						}
					}
					
					Controller.referencedCollider = Manager.GetComponent<Collider>() as MeshCollider;
					
					if(GUILayout.Button("Flip Faces 'CW/CCW'")) {
						FlipFaceOrientation();
					}
					GUILayout.BeginHorizontal();
					if(GUILayout.Button("Clone")) {
						Clone();
					}
					
					if(GUILayout.Button("Detach")) {
						Detach();
					}
					
					if(GUILayout.Button("Mirror")) {
						Mirror();
					}
					GUILayout.EndHorizontal();
					
					GUILayout.Label("Mirror Direction");
					// Each toggle starts from the sign of its axis, so the default (1, 1, -1)
					// shows only Z checked.
					bool X = false;
					if(mirrorDirection.x == -1)
						X = true;
					bool Y = false;
					if(mirrorDirection.y == -1)
						Y = true;
					bool Z = false;
					if(mirrorDirection.z == -1)
						Z = true;
					
					GUILayout.BeginHorizontal();
					X = GUILayout.Toggle(X, "X");
					if(!X)
						mirrorDirection.x = 1f;
					else
						mirrorDirection.x = -1f;
					
					Y = GUILayout.Toggle(Y, "Y");
					if(!Y)
						mirrorDirection.y = 1f;
					else
						mirrorDirection.y = -1f;
					
					Z = GUILayout.Toggle(Z, "Z");
					if(!Z)
						mirrorDirection.z = 1f;
					else
						mirrorDirection.z = -1f;
					GUILayout.EndHorizontal();
				}
				
				GUILayout.Space(5);
				bool newMovePivot = GUILayout.Toggle(movePivot, "Move pivot");
				// Changing the pivot toggle in either direction resets pivotPosition to the
				// origin.
				if(movePivot != newMovePivot) {
					movePivot = newMovePivot;
					pivotPosition = Vector3.zero;
				}
				
				GUILayout.Space(10);
				//Transform GUI.
				DrawTransformGUI();
				GUILayout.Space(10);
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Edges) {
					// Splitting is offered only when exactly one edge is selected.
					if(Controller.selection.selectedEdges.Count == 1) {
						if(GUILayout.Button("Split Edge")) {
							SplitEdge();
						}
					}
				}
				GUILayout.BeginHorizontal();
				bool isSliceNow = GUILayout.Toggle(isSlice, "Slice");
				// Toggling slicing on or off creates a fresh slicer at the origin with identity
				// rotation and switches the tool to Move.
				if(isSliceNow != isSlice) {
					slicer = new PointIn3D();
					slicer.position = Vector3.zero;
					slicer.rotation = Quaternion.identity;
					isSlice = isSliceNow;
					tool = Tool.Move;
				}
				if(isSlice) {
					if(GUILayout.Button("Slice"))
					{
						Slice();
					}
				}
				GUILayout.EndHorizontal();
				gui.useSoftSelection = GUILayout.Toggle(gui.useSoftSelection, "Use Soft Selection");
				if(gui.useSoftSelection) {
					GUILayout.BeginHorizontal();
					GUILayout.Label("Soft Selection Weight");
					// The weight slider ranges from -1 to 1.
					gui.softSelectionAmount = GUILayout.HorizontalSlider(gui.softSelectionAmount, -1f, 1f);
					GUILayout.EndHorizontal();
					gui.softSelectionOnChange = GUILayout.Toggle(gui.softSelectionOnChange, "Change weight ");
				}
			
				gui.useFreeform = GUILayout.Toggle(gui.useFreeform, "Use Freeform handle");
				
				//Vertex projections.
				if(Controller.selection.selectionType == MeshSelection.SelectionType.Vertices) {
					VertexProjection.drawVertexProjectionGUI(Controller);
					// Capping needs exactly three selected vertices; pressing C while this window
					// handles the event also caps.
					if(Controller.selection.selectedVertices.Count == 3) {
						GUILayout.BeginHorizontal();
						GUILayout.BeginVertical();
						GUILayout.Label("Cap Material");
						gui.materialID = (int)GUILayout.HorizontalSlider(gui.materialID, 0, Controller.renderer.sharedMaterials.Length - 1);
						if(GUILayout.Button("Cap") || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.C)) {
							Cap(gui.materialID);
						}
						GUILayout.EndVertical();
						// Clamps the material ID to the last index. With no materials it becomes
						// -1, and the preview below is skipped.
						if(gui.materialID >= Controller.renderer.sharedMaterials.Length)
							gui.materialID = Controller.renderer.sharedMaterials.Length - 1;
						if(gui.materialID >= 0) {
							Texture tempTexture = Controller.renderer.sharedMaterials[gui.materialID].mainTexture;
							// A material without a main texture is previewed through a reused 1x1
							// texture filled with the material colour, created on first need.
							if(tempTexture == null) {
								if(tempCapColor == null) {
									tempCapColor = new Texture2D(1, 1);
								}
								tempCapColor.SetPixel(0, 0, Controller.renderer.sharedMaterials[gui.materialID].color);
								tempCapColor.Apply();
								tempTexture = tempCapColor;
							}
							
							if(capStyle == null) {
								capStyle = new GUIStyle();
							}
							// A Texture2D is shown as the background of a plain style; any other
							// texture type is passed to Box directly.
							if(tempTexture is Texture2D) {
								capStyle.normal.background = tempTexture as Texture2D;
								GUILayout.Box("", capStyle, GUILayout.Width(50), GUILayout.Height(50));
							} else
								GUILayout.Box(tempTexture, GUILayout.Width(50), GUILayout.Height(50));
						}
						GUILayout.EndHorizontal();
					}
				}
			
				if(GUILayout.Button("Smooth")) {
					Smooth();
				}
			}
			
			
			// Called after all controls so they receive their events first and the rest of the
			// window acts as the drag handle.
			GUI.DragWindow();
		}
		
		public static void DrawOptimizeGUIWindow (int id) {
			DrawOptimizeGUI();
			GUI.DragWindow();
		}

		public static void DrawUVGUIWindow (int id) {
			DrawUVGUI();
			GUI.DragWindow();
		}
		
		public static void DrawCreateGUIWindow (int id) {
			DrawCreateGUI(300);
			GUI.DragWindow();
		}

		public static void DrawSculptGUIWindow (int id) {
			DrawSculptGUI();
			GUI.DragWindow();
		}
		static BooleanEditor boolean = new BooleanEditor();
		public static void DrawBooleanGUIWindow (int id) {
			// Recreated here if the static instance has been lost, so the boolean window always
			// has an editor to draw.
			if(boolean == null) {
				boolean = new BooleanEditor();
			}
			boolean.drawBooleanOperations();
			GUI.DragWindow();
		}
		
		#endregion
		
		#region Normals Panel

		public static void normalsPanel () {
			bool drag = false;
			// Hovering within 150 pixels of the right edge with y between 200 and 500 expands the
			// panel. For example, in a 1000-wide view the zone starts at x 850.
			if(Event.current.mousePosition.x > SceneView.currentDrawingSceneView.position.width - 150 && Event.current.mousePosition.y > 200 && Event.current.mousePosition.y < 500) {
				floatingPanel.x = SceneView.currentDrawingSceneView.position.width - 150;
				floatingPanel.y = 200;
				floatingPanel.width = 150;
				floatingPanel.height = 300;
				drag = true;
			} else {
				floatingPanel.x = SceneView.currentDrawingSceneView.position.width - 12;
				floatingPanel.y = 200;
				floatingPanel.width = 12;
				floatingPanel.height = 300;
			}
			
			GUILayout.BeginArea(floatingPanel);
			// The auto-recalculate toggle is greyed out while smoothing angles are in use, and
			// GUI.enabled is restored right after it so later controls stay active.
			if(useSmoothingAngles)
				GUI.enabled = false;
			autoRecalcNormals = GUILayout.Toggle(autoRecalcNormals, "Auto Recal. normals");
			GUI.enabled = true;
			useSmoothingAngles = GUILayout.Toggle(useSmoothingAngles, "Use Smoothing Angles");
			if(useSmoothingAngles) {
				autoRecalcNormals = false;
				// The angle slider only appears while the panel is expanded.
				if(drag) {
					GUILayout.BeginHorizontal();
					smoothingAngles = (int)GUILayout.HorizontalSlider(smoothingAngles, 0, 180);
					GUILayout.Label(smoothingAngles.ToString(), GUILayout.Width(30));
					GUILayout.EndHorizontal();
				}
			}
			if(GUILayout.Button("Recalculate Normals")) {
				// Without smoothing angles Unity's RecalculateNormals is used. Otherwise the
				// normals are smoothed by angle, the controller's structure is marked unbuilt and
				// rebuilt, and the selection is cleared.
				if(!useSmoothingAngles)
					Controller.mesh.RecalculateNormals();
				else {
					MeshUtil.SmoothNormalsByAngle(Controller.mesh, smoothingAngles);
					Controller.built = false;
					Controller.CheckAndBuild(false);
					Controller.selection.Clear();
				}
			}
			
			if(GUILayout.Button("Recalculate Bounds")) {
				Controller.mesh.RecalculateBounds();
			}
			
			if(GUILayout.Button("Recalculate Tangents")) {
				MeshUtil.UpdateMeshTangents(Controller.mesh);
			}
			GUILayout.EndArea();
			
			// Runs on every call, whether or not the panel is expanded, as long as a mesh exists.
			if(autoRecalcNormals) {
				if(Controller.mesh != null) {
					Controller.mesh.RecalculateNormals();
				}
			}
		}

		#endregion

		#region Layout

		//GUI windows.
		static Rect generalRect = new Rect(20, 100, 150, 200);
		/// <summary>
		/// Starting rectangles (x, y, width, height) for each floating window.
		/// </summary>
		static Rect editRect = new Rect(20, 100, 250, 350);
		static Rect optimizeRect = new Rect(20, 100, 200, 300);
		static Rect uvRect = new Rect(20, 100, 300, 300);
		static Rect createRect = new Rect(20, 100, 120, 500);
		static Rect sculptRect = new Rect(20, 100, 250, 300);
		static Rect booleanRect = new Rect(20, 100, 250, 300);
		static Rect uvEditorRect = new Rect(20, 100, 200, 300);
		static Rect warehouseRect = new Rect(10, 60, 180, 350);
		
		#endregion
		
		static bool LMParamInit = false;

		static bool useDefault = false;
		
		/// <summary>
		/// One decimator instance is shared across draws.
		/// </summary>
		static GDDecimator decimator = new GDDecimator();

		static Vector2 meshSelectorScroll = Vector2.zero;

		/// <summary>
		/// Screen.width is read once, when the class is initialised, so the starting x does not
		/// follow later changes in window width.
		/// </summary>
		public static Rect hierarchyWindowRect = new Rect(Screen.width - 200, 50, 200, 400);
	}
}
