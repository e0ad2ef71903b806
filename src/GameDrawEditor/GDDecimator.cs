/*
 * Editor tool that cuts a mesh's vertex count through a DecimateEditor and previews the result on
 * the target's MeshFilter. DrawGUI drives the flow. Until the buffer reports a calculation, its
 * Initialize button pre-computes collapse costs on the source mesh and shows a 50% preview. After
 * that, a percentage slider recomputes the reduced mesh. Every method shares the
 * DecimatedMeshBuffer, which holds the source mesh (sMesh), the reduced mesh (tmpMesh), the ratio
 * and the selected positions. OnSceneGUI overlays before/after statistics, End restores the source
 * and destroys temporary meshes by name, and Initialize, End, DrawGUI and OnSceneGUI do nothing in
 * or entering play mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor
{
	public class GDDecimator
    {
		/// <summary>
		/// Working buffer taken from the active controller: sMesh is the source mesh, tmpMesh the
		/// reduced preview, plus ratio, selected positions and the isCalculated/isPreview flags.
		/// </summary>
		private DecimatedMeshBuffer script;
		private DecimateEditor lodSystem;
		private MeshFilter msf;
		private MeshCollider col;

		private Vector3 targetPoint=Vector3.zero;
		private bool isStart;
		private float dotCapSize=0.02f;
		private Color dotCapColorNormal=new Color(0.5f, 0.5f, 0.5f, 0.5f);
		private Color dotCapColorHover=new Color(1.0f, 1.0f, 1.0f, 0.5f); 
		private Color dotCapColorActive=new Color(1.0f, 0.0f, 0.0f);
		private Color dotCapColorMultipleSlection=new Color(0.0f, 1.0f, 1.0f);

		private Color selectionRectBGColor=new Color(1.0f, 1.0f, 1.0f);
		private Rect selectionRect=new Rect();

		private GameObject goCurTarget;
		/// <summary>
		/// Set by Preview; End uses these to put the source mesh back when no buffer is left,
		/// matching the filter's mesh by the preview name.
		/// </summary>
		private Mesh originalMesh;
		private string previewMeshName;

		private Vector3[] verts;
		private List<Vector3>[] checkVNList;

		private GUIStyle cssButton;
		private byte toolMode;
		private bool showDetails;
		private GUIStyle cssSelectionBox;
		private GUIStyle cssInfoBox;
		private Camera cam;
		private Vector2 mouseDownPos;
		private bool stillDown;
		private string infoStr;
		private int lastDistance;
		/// <summary>
		/// Ratio the info text was last built for; only the preview path of OnSceneGUI updates it.
		/// </summary>
		private float lastRatio;
		private bool initialized;
		private Thread[] threads;
		private EditorWindow curMouseOverWindow;
		private Vector3[] normals;
		private Vector3[] newVerts;

		public void Initialize()
		{
			if (EditorApplication.isPlaying || EditorApplication.isPlayingOrWillChangePlaymode) return;

			// Rebound to the controller's buffer on every call, even once initialized.
			script=GDManager.activeController.decimatedMesh;

			// our initialization function called by our tool script
			if(initialized==false)
			{
				cam=Camera.current;
				
				goCurTarget=GDManager.activeController.referencedGO;
				
				checkSharedMeshIsSet();
				
				// A new DecimateEditor holds no pre-calculated data, so the buffer is marked
				// uncalculated and any preview mesh is torn down to match.
				if(lodSystem==null)
				{
					
					// create the decimator
					lodSystem=new DecimateEditor();
					
					// clear the mesh
					script.isCalculated=false;
					PreviewEnd();
				}
			

				verts=script.sMesh.vertices;
				normals=script.sMesh.normals;
				// Independent copy of the vertex array, so writes to newVerts leave verts
				// untouched.
				newVerts=new List<Vector3>(verts).ToArray();
		
				RectOffset auto=new RectOffset();
			
				// set some GUI stuff
				cssButton=new GUIStyle();
				cssButton.border.left=cssButton.border.right=cssButton.border.top=cssButton.border.bottom=3;
				cssButton.alignment=TextAnchor.MiddleCenter;
				cssButton.fixedHeight=24;
			
				cssSelectionBox=new GUIStyle();
				cssSelectionBox.margin=cssSelectionBox.padding=auto;
				cssSelectionBox.border.left=cssSelectionBox.border.right=cssSelectionBox.border.top=cssSelectionBox.border.bottom=3;
			
				cssInfoBox=new GUIStyle();
				cssInfoBox.normal.textColor=new Color(1,1,1);
				cssInfoBox.margin=cssInfoBox.border=auto;
				cssInfoBox.padding.left=cssInfoBox.padding.right=cssInfoBox.padding.top=cssInfoBox.padding.bottom=10;
				cssInfoBox.alignment=TextAnchor.UpperLeft;
				
				initialized=true;
			}
		}
		
		public void End()
		{
			if (EditorApplication.isPlaying || EditorApplication.isPlayingOrWillChangePlaymode) return;

			EditorUtility.ClearProgressBar ();
			var mesh_filter=goCurTarget.GetComponent<MeshFilter>();

			// With no buffer, the preview mesh is swapped back for the stored original by name;
			// otherwise the buffer's source mesh is restored.
			if(script==null)
			{
				// Swap only if the filter still shows the preview, so a mesh assigned meanwhile is
				// kept.
				if (mesh_filter.sharedMesh.name == previewMeshName) {
					mesh_filter.sharedMesh=originalMesh;
				}

				ClearMeshes ();
			}
			else
			{
				script.isPreview=false;
				mesh_filter.sharedMesh=script.sMesh;

				// Deletes by name: every loaded Mesh whose name equals tmpMeshName is destroyed,
				// not only script.tmpMesh.
				UnityEngine.Object[] allMeshes = GameObject.FindObjectsOfType(typeof(Mesh));
				foreach (UnityEngine.Object m in allMeshes) {
					Mesh aMesh=(Mesh)m;
					if(aMesh.name==script.tmpMeshName)
					{
						MonoBehaviour.DestroyImmediate(aMesh);
					}
				}
			}
			// Drops all references; the next DrawGUI then starts from a fresh, uncalculated
			// buffer.
			previewMeshName=null;
			originalMesh=null;
			goCurTarget=null;
			lodSystem=null;
			this.script=null;
		}

		public void DrawGUI()
		{
			if (EditorApplication.isPlaying || EditorApplication.isPlayingOrWillChangePlaymode) return;

			Event eventInfo=Event.current;
			EventType eventType=eventInfo.type;

			// Lazily creates an empty buffer after End, which shows the uncalculated state and its
			// Initialize button.
			if(this.script==null) this.script=new DecimatedMeshBuffer();

			GUILayout.Label("Decimate Mesh (Reduces Poly Count)");

			if(!script.isCalculated)
			{
				EditorGUILayout.HelpBox("Click on 'Initialize' button to pre-calculate the edge collapse cost",MessageType.Info);

				GUILayout.Space(10);

				if (GUILayout.Button("Initialize"))
				{
					// Loops so that after the user merges materials the submesh count is checked
					// again; No, Cancel, or a successful run leaves the loop.
					while (true)
					{
						if (GDManager.activeController.referencedMesh.subMeshCount <= 1)
						{
							Initialize();
							checkSharedMeshIsSet();

							var start_time = Time.realtimeSinceStartup;

							// Copied into a new list so later changes to the buffer's selectedPos
							// do not reach the decimator.
							lodSystem.selectedVertices=new List<Vector3>();
							foreach(Vector3 v in script.selectedPos)
							{
								lodSystem.selectedVertices.Add(v);
							}

							lodSystem.ratio = script.ratio;
							lodSystem.smoothAngle = script.smoothAngle;

							// Collapse costs are computed once per DecimateEditor; a repeated
							// click reuses them.
							if (!lodSystem.preCalculateDone)
							{
								lodSystem.PreCalculate(script.sMesh);
							}
							EditorUtility.ClearProgressBar();
							ClearMeshes();

							// The first result is always built at 50%, overriding the ratio copied
							// above, and the buffer is set to match so the slider starts there.
							lodSystem.ratio = 0.5f;
							script.ratio = 0.5f;
							lodSystem.Calculate(script.sMesh);
							script.isCalculated = true;

							// PreviewEnd destroys the stale tmpMesh, so Unity's null check in
							// Preview sees null and builds a new mesh.
							if (script.isPreview)
							{

								PreviewEnd();
								Preview();
							}

							Preview();

							string result;
							result = "Process Time";
							result = result + " : " + (Time.realtimeSinceStartup - start_time).ToString("f2") + " sec.";
							return;
						}
						else
						{
							var result = EditorUtility.DisplayDialogComplex("Multiple Materials",
							                                                "This mesh contains multiple materials and currently the decimater only works with one do you like to merge them.",
							                                                "Yes", "No",
							                                                "Cancel");

							// Result 0 is Yes, 1 is No, 2 is Cancel. Both Yes and No register an
							// undo and refresh the buffer; only Yes merges materials, and No leaves
							// the loop as Cancel does (the mesh keeps its submeshes).
							if (result == 0 || result == 1)
							{
								Undo.RegisterSceneUndo("Optimize with combine");
								GDManager.activeController.UpdateBuffer();

								if (result == 0)
								{
									MaterialOptimizer.OptimizeMaterials(GDManager.activeController.referencedGO, null, false);
								}
								else
									break;
							}
							else
								break;
						}
					}
				}
			} else
			{
				EditorGUIUtility.LookLikeControls();
				
				EditorGUILayout.Separator();
				
				EditorGUILayout.BeginHorizontal();
				
				// Ratio snapped to whole percent, e.g. 0.4567 → Mathf.Round(45.67)=46 → 0.46; used
				// as the slider's start value and for the change test below.
				float roundedRatio=Mathf.Round(script.ratio*100)*0.01f;
				
				GUI.enabled = script.isCalculated;
				
				GUILayout.BeginHorizontal();
				GUILayout.Label("Vertex %");
				script.ratio=GUILayout.HorizontalSlider(roundedRatio, 0, 1.0f);
				GUILayout.Label(Mathf.RoundToInt((script.ratio*100)).ToString());
				GUILayout.EndHorizontal();
				
				// Recompute only when the slider lands on another whole percent. For example, 0.46
				// dragged to 0.463 rounds back to 0.46 and is skipped, while 0.47 triggers
				// Calculate. The pre-calculation must be done.
				if(!Mathf.Approximately(roundedRatio, Mathf.Round(script.ratio*100)*0.01f) && lodSystem.preCalculateDone)
				{
					lodSystem.ratio=script.ratio;
					lodSystem.Calculate(script.tmpMesh);

					if (script.isPreview) this.UpdateMesh();

					// A built GDMesh and the manager's aMesh describe the previous geometry, so
					// they are discarded.
					if (GDManager.activeController.GDMesh != null) 
					{
						if(GDManager.activeController.GDMesh.isBuilt)
						{
							GDManager.activeController.GDMesh.isBuilt=false;
							GDManager.activeController._gdmesh=null;

							if(GDManager.manager!=null && GDManager.manager.aMesh!=null)
							{
								GDManager.manager.aMesh.Clear();
							}
						}
					}
				}
				
				EditorGUILayout.EndHorizontal();
			}
		}
		
		public void OnSceneGUI()
		{
			if (EditorApplication.isPlaying || EditorApplication.isPlayingOrWillChangePlaymode) return;
			if(!goCurTarget.active) return;

			Event eventInfo=Event.current;
			EventType eventType=eventInfo.type;

			if(!cam) cam=Camera.current;
			Vector3 camp=cam.transform.position;
			Vector3 camd=cam.transform.forward;
			
			// cause a TakeControl()
			HandleUtility.AddDefaultControl(0);
			
			// Camera size truncated to whole pixels.
			float sw=(int)cam.pixelWidth;
			float sh=(int)cam.pixelHeight;
			// Y is reversed and there is a gap (19) at the top of the SceneView
			float yOffset=19;
			
			int hotControl = GUIUtility.hotControl;
			
			// this is the mouse position in the SceneView
			float x=eventInfo.mousePosition.x;
			float y=eventInfo.mousePosition.y;
			// Flips y into bottom-up pixels after removing the 19-pixel gap: with sh=500, y=119
			// gives 500-(119-19)=400.
			Vector2 mousePosition = new Vector2(x, sh-(y-yOffset));
			
			
			Vector3 curPos=goCurTarget.transform.position;
			float dist=(curPos-camp).magnitude;
			
			Mesh currentMesh=script.tmpMesh;
			MeshFilter mainMeshFilter;

			mainMeshFilter = goCurTarget.GetComponent<MeshFilter>();
			bool isMouseDown=(eventType==EventType.mouseDown);
			bool isMouseUp=(eventType==EventType.mouseUp);
			bool isMouseHover=(eventType==EventType.Ignore);
			bool isShiftKeyDown=eventInfo.shift;
			bool isAltKeyDown=eventInfo.alt;
			
			// Info text is rebuilt only when the ratio differs from lastRatio; outside preview
			// lastRatio is not updated, so the text is rebuilt on each call.
			if(lastRatio!=script.ratio)
			{
				this.infoStr="Reduced : "+(script.ratio*100.0f).ToString("f1")+"%\n";
				this.infoStr+="Before : "+script.sMesh.triangles.Length/3+" tris ";
				this.infoStr+=script.sMesh.vertices.Length+" verts ";
				// Rough byte count: 12 per position and per normal, 8 per UV, 4 per triangle
				// index. For example, 100 verts with normals and UVs plus 300 indices give
				// 1200+1200+800+1200=4400 bytes.
				this.infoStr+=EditorUtility.FormatBytes(
					script.sMesh.vertices.Length*4*3+
					script.sMesh.normals.Length*4*3+
					script.sMesh.uv.Length*4*2+
					script.sMesh.triangles.Length*4
					)+"\n";
				if(currentMesh)
				{
					this.infoStr+="After : "+currentMesh.triangles.Length/3+" tris ";
					this.infoStr+=currentMesh.vertices.Length+" verts ";
					this.infoStr+=EditorUtility.FormatBytes(
						currentMesh.vertices.Length*4*3+
						currentMesh.normals.Length*4*3+
						currentMesh.uv.Length*4*2+
						currentMesh.triangles.Length*4
						)+"\n";
				}
				this.infoStr+="Distance : "+dist.ToString("f2")+"\n";
				this.infoStr+="Selected vertices : "+script.selectedPos.Count+" verts \n";
				this.infoStr+="LOD data size : "+EditorUtility.FormatBytes((int)lodSystem.lodDataSize);
			}
			
			Handles.BeginGUI ();
			GUILayout.Box(this.infoStr, cssInfoBox);
			
			if (!script.isPreview)
			{
				EditorGUILayout.Separator();
				if(GUILayout.Button("Reset", GUILayout.Height(24.0f), GUILayout.Width(100.0f)))
				{
					// Clears the positions that the Initialize button copies into the decimator;
					// Use() keeps the click from reaching the scene.
					script.selectedPos.Clear();
					eventInfo.Use();
				}
			}

			Handles.EndGUI ();

			// While previewing, only the stats are refreshed and mouse handling below is skipped.
			if (script.isPreview) {
				lastDistance=(int)dist;
				lastRatio = script.ratio;
				return;
				}
			
			// With Alt held the event is left unused so the Scene view's own navigation receives
			// it.
			if(isAltKeyDown) return;

			if(isMouseDown)
			{
				// Starts a 1x1 selection rectangle at the press point; stillDown marks the drag as
				// active until release or hover.
				selectionRect=new Rect(x, y, 1.0f, 1.0f);// rectangular selection box
				mouseDownPos=new Vector2(x, y);
				stillDown=true;
				
				eventInfo.Use();
				
			} else if(isMouseUp)
			{
				stillDown=false;
				
				eventInfo.Use();
			}
			else if(isMouseHover)
			{
				stillDown=false;
				
				eventInfo.Use();
			}
		}

		private void Preview()
		{
			MeshFilter mainMeshFilter = goCurTarget.GetComponent<MeshFilter>();
			
			// The new mesh is named from the source name, an underscore and the ratio; End and
			// ClearMeshes later find it by this name.
			if (script.tmpMesh == null)
			{
				script.tmpMesh = new Mesh();
				if (script.sMesh != null)
				{
					script.tmpMesh.name = script.sMesh.name + "_" + script.ratio.ToString(); 
				}
			}
			
			//preview
			this.lodSystem.Calculate(script.tmpMesh);
			UpdateMesh();
			// The preview goes onto the filter and controller; originalMesh and the names are
			// stored so End can undo this.
			mainMeshFilter.sharedMesh = script.tmpMesh;
			GDManager.activeController.mesh=script.tmpMesh;
			originalMesh = script.sMesh;
			script.tmpMeshName = script.tmpMesh.name;
			previewMeshName=script.tmpMesh.name;
			
			
			SceneView.RepaintAll();

			script.isPreview=true;
		}

		private void PreviewEnd()
		{
			// Does nothing for an inactive target, leaving tmpMesh in place.
			if(!goCurTarget.active) return;

			MeshFilter mainMeshFilter=goCurTarget.GetComponent<MeshFilter>();
			mainMeshFilter.sharedMesh = script.sMesh;
			MonoBehaviour.DestroyImmediate(script.tmpMesh);
		}

		/// <summary>
		/// Fills gaps in the buffer from the target's current shared mesh. sMesh is only taken when
		/// unset, so the first mesh seen stays the source. In preview mode the filter holds the
		/// preview, which is adopted as tmpMesh if that reference was lost.
		/// </summary>
		private void checkSharedMeshIsSet()
		{
			MeshFilter mainMeshFilter=goCurTarget.GetComponent<MeshFilter>();

			if(script==null)
			{
				script=new DecimatedMeshBuffer();
			}

			if(script.isPreview)
			{
				if(script.tmpMesh==null)
				{
					script.tmpMesh=mainMeshFilter.sharedMesh;
				}
				script.tmpMeshName=mainMeshFilter.sharedMesh.name;
			}

			if(script.sMesh==null)
			{
				script.sMesh=mainMeshFilter.sharedMesh;
			}
		}

		public void UpdateMesh()
		{
			Mesh mesh = script.tmpMesh;

			// Assignment order depends on whether the triangle list grows. Growing sets the new
			// vertices before the triangles that may index them. Shrinking sets the smaller
			// triangle list before the vertex array can shrink beneath the old indices.
			if (lodSystem.finalTriangles.Length > mesh.triangles.Length)
			{
				mesh.vertices = lodSystem.finalVertices;
				mesh.normals = lodSystem.finalNormals;
				mesh.uv = lodSystem.finalUVs;
				mesh.triangles = lodSystem.finalTriangles;
			}
			else
			{
				mesh.triangles = lodSystem.finalTriangles;
				mesh.vertices = lodSystem.finalVertices;
				mesh.normals = lodSystem.finalNormals;
				mesh.uv = lodSystem.finalUVs;
			}

			if (GDManager.activeController != null)
			{
				// The controller's mesh is replaced only if it already holds one.
				if (GDManager.activeController.mesh != null)
				{
					GDManager.activeController.mesh = mesh; 
				}
			}
		}

		public void UpdateReferencedMesh()
		{
			var mf=goCurTarget.GetComponent<MeshFilter>();

			// Gives the filter an independent copy of the preview; Unity appends "(Clone)" to the
			// copy's name, so the name-based cleanup in End and ClearMeshes does not destroy it.
			mf.sharedMesh=UnityEngine.Object.Instantiate(script.tmpMesh) as Mesh;
			GDManager.activeController.mesh=mf.sharedMesh;
		}

		private void ClearMeshes(){
			// Destroys every loaded Mesh whose name equals previewMeshName, not only the buffer's
			// own reference.
			UnityEngine.Object[] allMeshes = GameObject.FindObjectsOfType(typeof(Mesh));
			foreach (UnityEngine.Object m in allMeshes) {
				Mesh aMesh=(Mesh)m;

				if(aMesh.name==previewMeshName)
				{
					MonoBehaviour.DestroyImmediate(aMesh);
				}
			} 
		}
    }
}
