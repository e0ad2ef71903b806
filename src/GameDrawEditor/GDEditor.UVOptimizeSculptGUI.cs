/*
 * Draws the editor panels for UV editing, optimization, object creation and sculpting, and handles
 * sculpt input in the scene view; each of them works on the shared static Controller and its
 * current mesh. Most edits take one path: register a scene undo, call Controller.UpdateBuffer,
 * change the mesh, then mark Manager dirty or repaint, either inline or through the paired
 * BeginUndo and EndUndo helpers. HandleSculpt raycasts the mouse into the referenced collider,
 * deforms the mesh around the hit point and refreshes the collider when a stroke ends.
 * SelectionByBrush gives vertices weights from a brush texture sampled in screen space, and Clear
 * resets the shared static scratch fields that the editor's methods use.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using GameDraw;
namespace GameDrawEditor
{
	public partial class GDEditor
	{

		public static void DrawUVGUI()
		{
			// Stores the time of this draw in the shared now field before the UV values are
			// initialized from the controller.
			now = System.DateTime.Now;
			UV.InitValues(Controller);

			// No control is being dragged, so the next drag starts a new undo step. In instant
			// mode the fields also reset to identity and the current UVs are kept as the baseline,
			// so each drag applies its values from a fresh zero. Out of instant mode there is no
			// baseline, so Apply and the buttons act on the current UVs.
			if(GUIUtility.hotControl==0)
			{
				// Zero means no drag is active, so the next instant change registers a new undo
				// step.
				lastHandleID=0;

				if(UV.instantChange)
				{
					UV.angles=Vector3.zero;
					UV.position=Vector3.zero;
					UV.scale=Vector2.one;

					UV.UVUntransformed=Controller.mesh.uv;
				}
				else
				{
					UV.UVUntransformed=null;
				}
			}

			EditorGUIUtility.LookLikeControls();

			GUILayout.Space(20);


			UV.instantChange=EditorGUILayout.Toggle("Instant Update",UV.instantChange);
			UV.sensitivity=EditorGUILayout.Slider("Translate Sensitivity",UV.sensitivity,0,1);

			if(UV.instantChange)
			{
				EditorGUILayout.HelpBox("Scroll values with the mouse click to see realtime results.",MessageType.Info);
			}
			else
			{
				EditorGUILayout.HelpBox("Input values then click on the button to see results.",MessageType.Info);
			}

			EditorGUILayout.BeginHorizontal();

				// The Vector3Field result goes into a temporary first, so a change is detected by
				// comparing it with the stored angles before they are overwritten.
				tempAngles=EditorGUILayout.Vector3Field("Rotate UV",UV.angles,GUILayout.MinWidth(250));
				if(tempAngles!=UV.angles)
				{
					UV.angles=tempAngles;

					if(UV.instantChange && GUIUtility.hotControl!=0)
					{
						// An undo step is registered only on the first change of a drag, when
						// hotControl differs from the last recorded handle, so a whole drag undoes
						// as one step.
						if(lastHandleID!=GUIUtility.hotControl)
                        	Undo.RegisterSceneUndo("Rotate UV");

						Controller.UpdateBuffer();
                        
                        lastHandleID=GUIUtility.hotControl;

                        EditorUtility.SetDirty(Manager);

                        UV.RotateUV(Controller.mesh,UV.angles.x,UV.angles.y,UV.angles.z);
                	}
				}

				// Out of instant mode the field only stores values, and the mesh changes only when
				// the button is pressed.
				if(!UV.instantChange)
				{
					if(GUILayout.Button(GUIHelper.uvContent[0],GUILayout.Height(30),GUILayout.Width(100)))
					{
						BeginUndo("Rotate UV");

						UV.RotateUV(Controller.mesh,UV.angles.x,UV.angles.y,UV.angles.z);
		                // Resets the field after applying it, so a second press does not rotate by
		                // the same angles again.
		                UV.angles=new Vector3(0,0,0);

		                EndUndo();
					}
	            }

            EditorGUILayout.EndHorizontal();
            EditorGUILayout.Space();
            EditorGUILayout.BeginHorizontal();

	                tempPosition=EditorGUILayout.Vector2Field("Translate UV",UV.position,GUILayout.MinWidth(250));
	                // Only x and y are compared because the field edits a Vector2.
	                if(tempPosition.x!=UV.position.x || tempPosition.y!=UV.position.y)
	                {
						UV.position=tempPosition;

						if(UV.instantChange  && GUIUtility.hotControl!=0)
						{
							if(lastHandleID!=GUIUtility.hotControl)
                        		Undo.RegisterSceneUndo("Translate UV");

							Controller.UpdateBuffer();

							lastHandleID=GUIUtility.hotControl;

                        	EditorUtility.SetDirty(Manager);

                        	UV.TranslateUV(Controller.mesh,UV.position.x,UV.position.y);
        				}
	                }

	                if(!UV.instantChange)
	                {
	               		if(GUILayout.Button(GUIHelper.uvContent[1],GUILayout.Height(30),GUILayout.Width(100)))
		               	{
		               		BeginUndo("Translate UV");

							UV.TranslateUV(Controller.mesh,UV.position.x,UV.position.y);
		               		// Resets the offset to zero after applying it, so the next press
		               		// starts from no translation.
		               		UV.position=new Vector2(0,0);

		               		EndUndo();
		               	}
	                }	

            EditorGUILayout.EndHorizontal();
			EditorGUILayout.Space();
            EditorGUILayout.BeginHorizontal();

	                tempScale=EditorGUILayout.Vector2Field("Scale UV",UV.scale,GUILayout.MinWidth(250));
	                if(tempScale.x!=UV.scale.x || tempScale.y!=UV.scale.y)
	                {
						UV.scale=tempScale;

						if(UV.instantChange  && GUIUtility.hotControl!=0)
						{
							if(lastHandleID!=GUIUtility.hotControl)
                        		Undo.RegisterSceneUndo("Scale UV");

							Controller.UpdateBuffer();

							lastHandleID=GUIUtility.hotControl;

                        	EditorUtility.SetDirty(Manager);

                        	UV.ScaleUV(Controller.mesh,UV.scale.x,UV.scale.y);
        				}
	                }

	                if(!UV.instantChange)
	                {
	               		if(GUILayout.Button(GUIHelper.uvContent[2],GUILayout.Height(30),GUILayout.Width(100)))
		               	{	
		               		BeginUndo("Scale UV");

							UV.ScaleUV(Controller.mesh,UV.scale.x,UV.scale.y);
		               		// Scale resets to (1,1), which is the identity for scaling, while
		               		// rotate and translate reset to zero.
		               		UV.scale=new Vector2(1,1);

		               		EndUndo();
		               	}	
	                }	

            EditorGUILayout.EndHorizontal();

			EditorGUILayout.Space();
            GUILayout.BeginHorizontal();

	                if(GUILayout.Button(GUIHelper.uvContent[3]))
	                {
						BeginUndo("Rotate 90");

						// The rotation itself is a fixed 90 degrees around z, but multi is still
						// flipped, which changes the sign used by the next flip button.
						UV.multi*=-1;
	                	UV.RotateUV(Controller.mesh,0,0,90);

	                	EndUndo();
	                }	

	                if(GUILayout.Button(GUIHelper.uvContent[4]))
	                {
	               		BeginUndo("Flip UV X");

	               		UV.multi*=-1;
	               		// multi flips sign before each press, so successive presses alternate the
	               		// angle. For example, if multi is 1, the first press rotates by -180
	               		// around x and the next by +180.
	               		UV.RotateUV(Controller.mesh,180*UV.multi,0,0);

	               		EndUndo();
	                }	


	                if(GUILayout.Button(GUIHelper.uvContent[5]))
	                {
	               		BeginUndo("Flip UV Y");

	               		UV.multi*=-1;

	               		// Same alternation as Flip X, applied to the y angle.
	               		UV.RotateUV(Controller.mesh,0,180*UV.multi,0);
	               		EndUndo();
	                }	

	                if(GUILayout.Button(GUIHelper.uvContent[6]))
	                {
	               		GDUVEditor.Init();
	                }	
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // Mathf.Abs turns a negative entry into a positive radius. For example, typing -2
            // stores 2.
            UV.radius=Mathf.Abs(EditorGUILayout.FloatField("Sperical Map (Radius)",UV.radius));
            UV.box=EditorGUILayout.Vector3Field("Cubic Map (Size)",UV.box);

            GUILayout.Space(10);

            GUILayout.BeginHorizontal();
            	if(GUILayout.Button("Make Planar"))
	            {
	            	BeginUndo("Make Planar");
	            	
	            	UV.MakePlanar(Controller.mesh);

	            	EndUndo();
	            }

	            if(GUILayout.Button("Make Cubic"))
	            {
	            	BeginUndo("Make Cubic");

	            	UV.MakeCubic(Controller.mesh,UV.box);

	            	EndUndo();
	            }	

	            if(GUILayout.Button("Make Spherical"))
	            {
	            	BeginUndo("Make Spherical");

	            	UV.MakeSpherical(Controller.mesh,UV.radius);

	            	EndUndo();
	            }

            GUILayout.EndHorizontal(); 


            GUILayout.Space(10);

            // The unwrap parameters are filled with defaults only once, then kept in LMparam
            // across redraws.
            if(!LMParamInit)
            {
            	UnwrapParam.SetDefaults(out LMparam);

            	LMParamInit=true;
            }

            if(GUILayout.Button("Generate Lightmap UVs"))
            {
            	// With useDefault set, the unwrap runs without LMparam and the method returns
            	// right after the rebuild.
            	if(useDefault)
            	{
	            	Unwrapping.GenerateSecondaryUVSet(Controller.mesh);
	            	RebuildAfterUnwrap();
	            	return;
	            }

            	Unwrapping.GenerateSecondaryUVSet(Controller.mesh,LMparam);
            	RebuildAfterUnwrap();
            }
		}

		/// <summary>
		/// The lightmap unwrap splits vertices along its seams, so the topology built for the old
		/// vertices no longer fits: it is rebuilt and the sub-selection, which held old indices,
		/// is cleared.
		/// </summary>
		static void RebuildAfterUnwrap()
		{
			Controller._gdmesh = Controller.Build(Controller.isSkinned, Controller.mesh, null);
			Controller.selection.Clear();
			Controller.UpdateCollider();
		}

		/// <summary>
		/// AssetDatabase.GetAssetPath gives an empty string for a mesh that is not an asset, so
		/// only meshes stored under a path containing ".asset" count as editable.
		/// </summary>
		public static bool IsMeshEditable(Mesh m)
		{
			string meshPath = AssetDatabase.GetAssetPath (m); 
			
			if(meshPath.Contains(".asset"))
			{
				return true;
			}

			return false;
		}

		public static void DrawOptimizeGUI()
		{
			GUILayout.Space(10);

			GUILayout.Label("Optimize Drawcall Count (Reduce material count)");
			MaterialOptimizer.size=EditorGUILayout.Vector2Field("Size",MaterialOptimizer.size);
            EditorGUIUtility.LookLikeControls();

            MaterialOptimizer.optimizeLeafs=EditorGUILayout.Toggle("Deep",MaterialOptimizer.optimizeLeafs);

			if(GUILayout.Button("Optimize Drawcalls (Combine Materials)"))
			{
				// The undo is registered before UpdateBuffer and the combine, so it records the
				// scene as it was before the change. Clearing built afterwards marks the
				// controller's data as out of date.
				Undo.RegisterSceneUndo("Combine materials");

				Controller.UpdateBuffer();
				MaterialOptimizer.OptimizeMaterials(Controller.referencedGO ,null,MaterialOptimizer.optimizeLeafs);
				Controller.built=false;
			}

			if(GUILayout.Button("Remove duplicate materials"))
			{
				// When selectedMesh is 0 it is set to the mesh count before the duplicate removal
				// runs.
				if(Controller.selectedMesh==0)
				{
					Controller.selectedMesh=Controller.meshes.Count;
				}
			
			    Undo.RegisterSceneUndo("Remove duplicates");

				Controller.UpdateBuffer();

				MaterialOptimizer.RemoveDuplicates(Controller.referencedGO);
				Controller.built=false;
				// CheckAndBuild runs right after built is cleared, so the controller's mesh
				// reflects the removal before its persistence is checked.
				Controller.CheckAndBuild();

		        // The save prompt appears when the mesh is not stored on disk, or when it is
		        // stored but not in a .asset file.
		        if(!EditorUtility.IsPersistent(Controller.mesh) || !IsMeshEditable(Controller.mesh))
		        {
			        if (EditorUtility.DisplayDialog("Saving Mesh",
				        "Your mesh is not persistent which means that it is either mapped to an imported assets that when you close Unity/open scene will revert to its original structure or it is living in memory, in both cases you need to save your mesh to preserve changes.",
				        "Save", "Don't Save"))
			        {
				        path = EditorUtility.SaveFilePanelInProject("Save Mesh as an asset", Controller.mesh.name + ".asset", "asset", "Please enter a file name to save the model as an asset to");
				        // An empty path means the save panel was cancelled, so nothing is written.
				        if (path.Length != 0)
				        {
					        filter = Controller.referencedFilter;

					        if (filter != null)
					        {
						        // A mesh that already belongs to an asset is saved as an
						        // instantiated copy, which the object then shows and edits. An
						        // object can belong to only one asset file.
						        if (AssetDatabase.Contains (Controller.mesh))
						        {
							        // The copy replaces the mesh in both the controller and its
							        // meshes list at selectedMesh, and it becomes the filter's
							        // shared mesh before it is saved.
							        Controller.mesh = Controller.meshes[Controller.selectedMesh] = (Mesh)Object.Instantiate (Controller.mesh);
							        filter.sharedMesh = Controller.mesh;
							        AssetDatabase.CreateAsset (Controller.mesh, path);
						        } else
						        {
							        AssetDatabase.CreateAsset (Controller.mesh, path);
						        }
						        AssetDatabase.Refresh ();
					        }
				        }
			        }
		        }
			}

			if(GUILayout.Button("Generate triangle strips"))
			{
				var mesh=Controller.mesh;
			}

			if(GUILayout.Button("Combine Children"))
			{
				Undo.RegisterSceneUndo("Combine Children");

				Controller.UpdateBuffer();
				OptimizeUtil.CombineChildObjects(Controller.referencedGO);
				Controller.built=false;
			}


			if(GUILayout.Button("Center Pivot"))
			{
				Undo.RegisterSceneUndo("Center Pivot");

				Controller.UpdateBuffer();
				PivotManager.CenterPivot();
				Controller.built=false;
			}


			GUILayout.Space(20);

			decimator.DrawGUI();


			if (GUILayout.Button("New Session"))
			{
				// Restores the referenced mesh and replaces the decimation buffer and decimator,
				// so later decimation starts from the unmodified mesh.
				Controller.mesh=Controller.referencedMesh;
				Controller.decimatedMesh=new DecimatedMeshBuffer();
				decimator=new GDDecimator();
			}
		}

		public static void DrawCreateGUI(int width=0)
		{
			GUILayout.Space(10);

			// Both grids read and write createSelectionNum, so picking in either one selects the
			// same index.
			gui.createSelectionNum=GUILayout.SelectionGrid(gui.createSelectionNum,GUIHelper.createContent, 3, GUILayout.MinWidth(250));
			gui.createSelectionNum=GUILayout.SelectionGrid(gui.createSelectionNum,gui.createSelection, 3, GUILayout.MinWidth(250));


			if(gui.createSelectionNum==0)
			{
				float objectSizeInput=EditorGUILayout.FloatField("Object Scale",Primitives.scale);
				
				// Only a positive scale is accepted. Zero or a negative entry leaves
				// Primitives.scale unchanged.
				if(objectSizeInput>0)
					Primitives.scale=objectSizeInput;
					
					Primitives.withParent=EditorGUILayout.Toggle("Include Parent",Primitives.withParent);
					Primitives.drawInspector(width);

			}else if(gui.createSelectionNum==2)
			{
				// The utility list is fetched once and then reused on every redraw.
				if (utils == null)
					utils = GameDrawUtilityDrawer.GetUtilities();

				foreach(var util in utils)
				{
					util.DrawUtility();
				}
			}else
			{
				// Indices other than 0 and 2 have no panel yet.
				GUILayout.Label("Coming Soon");
			}
		}

		public static void DrawSculptGUI()
		{
			var bounds=Controller.mesh.bounds;
			
			GUILayout.Space(10);
			
			// A new sculpter is sized from the mesh's bounding diagonal. For example, a diagonal
			// of 10 gives a radius of 1 and a pull of 2.
			if(sculpter==null)
			{
				sculpter=new Sculpt();
				sculpter.radius=Vector3.Distance(bounds.min,bounds.max)/10;
				sculpter.pull=Vector3.Distance(bounds.min,bounds.max)/5;
			}
			
			EditorGUIUtility.LookLikeControls();

			sculpter.brush=SOLRABEXBrush.DrawBrushsMenu(sculpter);

			sculpter.fallOff=((Sculpt.FallOff)EditorGUILayout.EnumPopup(" Type",sculpter.fallOff));

			float size=Vector3.Distance(bounds.min,bounds.max);
			
			GUILayout.BeginHorizontal();
				GUILayout.Label("Strength");

				// Negates the strength, so the same magnitude pushes instead of pulls or the
				// reverse.
				if(GUILayout.Button("-/+",GUILayout.Width(35)))
				{
					sculpter.pull*=-1;

				}
				// Strength is limited to plus or minus three times the bounding diagonal, and the
				// size to between zero and one diagonal.
				sculpter.pull=EditorGUILayout.Slider("",sculpter.pull,-3*size,3*size);
			GUILayout.EndHorizontal();	

			GUILayout.BeginHorizontal();
				GUILayout.Label("Size");
				sculpter.radius=EditorGUILayout.Slider("",sculpter.radius,0,size);
			GUILayout.EndHorizontal();	


			sculpter.autoSubdivide=EditorGUILayout.Toggle("Auto Subdivide",sculpter.autoSubdivide);
			sculpter.subdividePeriod=EditorGUILayout.Slider("Subdivide Every (Seconds)",sculpter.subdividePeriod,0,5);
			sculpter.centricSubdivision=EditorGUILayout.Toggle("Center Subdivision",sculpter.centricSubdivision);
			// The largest allowed triangle size is capped at a third of the bounding diagonal.
			sculpter.maxTriangleSize=EditorGUILayout.Slider("Max Triangle Size",sculpter.maxTriangleSize,0,size/3);

			
			GUILayout.BeginHorizontal();

				if(GUILayout.Button("Subdivide by size"))
				{
					Controller.mesh.RecalculateBounds();
				}

			GUILayout.EndHorizontal();

		}

		public static void HandleSculpt()
		{


			// Registering a passive default control keeps scene view clicks with this handler
			// instead of letting them select other objects.
			var cid= GUIUtility.GetControlID (FocusType.Passive);
			HandleUtility.AddDefaultControl (cid);

			if(Event.current.keyCode==KeyCode.I)
			{
				sculpter.radius+=0.01f;
			}else if(Event.current.keyCode==KeyCode.K)
			{
				sculpter.radius-=0.01f;
			}

			if(Event.current.keyCode==KeyCode.J)
			{
				sculpter.pull-=0.01f;
			}else if(Event.current.keyCode==KeyCode.L)
			{
				sculpter.pull+=0.01f;
			}


			if(Event.current.keyCode==KeyCode.Z)
			{
				// Z deforms with a zero position, zero pull and radius 1, using the current
				// transform and no brush.
				Controller.mesh=sculpter.DeformMesh(Controller,Vector3.zero,0,1,Event.current.mousePosition,Controller.transform,null);
				SceneView.RepaintAll();
			}
			
			// Sculpting runs only while no other control owns the mouse.
			if(GUIUtility.hotControl==0)
			{	
				RaycastHit hit;
				if(Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition),out hit,Mathf.Infinity))
				{
					// Draws a translucent red disc of the brush radius on the surface under the
					// cursor, as a preview of the area that will be affected.
					Handles.color = new Color(1, 0, 0, 0.3f);
				    Handles.DrawSolidDisc(hit.point, hit.normal, sculpter.radius);
					SceneView.RepaintAll();
				}
				
				if(Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition),out hit,Mathf.Infinity))
				{
					if(Event.current.button==0 && Event.current.isMouse && Event.current.rawType==EventType.MouseDown)
					{
						// The undo is registered and the buffer updated before the deformation, so
						// undoing restores the mesh from before the stroke.
						Controller.workingMesh=Controller.mesh;

						Undo.RegisterSceneUndo("Sculpting "+Controller.workingMesh.name);

						Controller.UpdateBuffer();

						Controller.workingMesh.name=Controller.mesh.name;

						Controller.UpdateCollider();
						
						if(Controller.workingMesh!=sculpter.unappliedMesh)
						{
							sculpter.unappliedMesh=Controller.workingMesh;
							
							var sinceSave=System.DateTime.Now-sculpter.lastSave;
							
							if(sinceSave.Seconds>sculpter.savePeriod)
							{
								sculpter.lastSave=System.DateTime.Now;
							}
						}

						// The hit point is converted to the object's local space because the mesh
						// vertices are stored in local coordinates.
						var localPos=Controller.transform.InverseTransformPoint(hit.point);

						sculpter.startPos=localPos;
						sculpter.endPos=localPos;

						// The stored pull is scaled down by 0.01 per event. For example, a pull of
						// 2 moves vertices by a factor of 0.02.
						Controller.mesh=sculpter.DeformMesh(Controller,localPos,sculpter.pull*0.01f,sculpter.radius,Event.current.mousePosition, Controller.referencedGO.transform, sculpter.brush);

						// Subdivision runs only when the deformation marked triangles for it.
						if(sculpter.markSubdivision!=null )
						{
							if(sculpter.markSubdivision.Count>0)
							{
								SubdivideMesh(sculpter.centricSubdivision);
							}	
						}

					
						// Bounds are recalculated after each deformation so that later
						// bounds-based sizing matches the new shape.
						if(Controller.mesh!=null)
						{
							Controller.mesh.RecalculateBounds();
						}
						
						SceneView.RepaintAll();
					}else if(Event.current.rawType==EventType.MouseDrag)
					{
						if(Controller.workingMesh!=sculpter.unappliedMesh)
						{
							sculpter.unappliedMesh=Controller.workingMesh;
							
							
							var sinceSave=System.DateTime.Now-sculpter.lastSave;
							
							if(sinceSave.Seconds>sculpter.savePeriod)
							{
								sculpter.lastSave=System.DateTime.Now;
							}
						}

						var localPos=Controller.transform.InverseTransformPoint(hit.point);

						// endPos is set before the deformation and startPos after it, so during
						// the next drag event startPos holds the previous drag point.
						sculpter.endPos=localPos;

						Controller.mesh=sculpter.DeformMesh(Controller,localPos,sculpter.pull*0.01f,sculpter.radius,Event.current.mousePosition,Controller.referencedGO.transform,sculpter.brush);

						sculpter.startPos=localPos;

						if(sculpter.markSubdivision!=null )
						{
							if(sculpter.markSubdivision.Count>0)
							{
								SubdivideMesh(sculpter.centricSubdivision);
							}	
						}
						
						if(Controller.mesh!=null)
						{
							Controller.mesh.RecalculateBounds();
						}
						
						SceneView.RepaintAll();

					}else if((Event.current.button==0 && Event.current.isMouse && Event.current.type==EventType.MouseUp) || (lastHandleID!=0 && GUIUtility.hotControl==0))
					{
						// The collider is refreshed only when the stroke ends, so raycasts hit the
						// new shape from then on.
						Controller.UpdateCollider();

						sculpter.unappliedMesh=Controller.workingMesh;
					}
					

				}

				// Recording hotControl lets the next event tell whether a control was released,
				// one of the conditions that ends a stroke.
				lastHandleID=GUIUtility.hotControl;

				if(UnityEngine.GUI.changed)
				{
					EditorUtility.SetDirty(Manager);
				}
			}

		}

		public static void Clear()
		{
			// Resets every shared scratch field to zero, null or identity. nearest and vertex go
			// to -1, which serves as "no vertex".
			selectionPos=Vector3.zero;
			BiggestY=0;
			BiggestX=0;
			currentControl=0;
			v1=null;
			v=null;
			nearest=-1;
			vertex=-1;
			index=0;
			pos=Vector3.zero;
			face=null;
			f=null;
			vec1=Vector3.zero;
			vec2=Vector3.zero;
			vec3=Vector3.zero;
			distance3=distance2=distance1=0;
			verts=null;
			points=null;
			vertices=null;
			i=0;
			e=null;
			edge=null;
			element=null;
			point=Vector3.zero;
			el=null;
			mats=null;
			newSelection=null;
			vert=null;
			tobeRemoved=null;
			temp=null;
			filter=null;
			matsArr=null;
			tempAngles=Vector3.zero;
			tempPosition=tempScale=Vector2.zero;
			max=0;
		}

		public static void UpdateHighlight()
		{
			if(highlightTris==null)
				highlightTris=new List<int>(Controller.GDMesh.faces.Count);

			// The list is reused between calls and only cleared, so it is not reallocated each
			// time.
			highlightTris.Clear();
			
			if(Controller!=null && Controller.selection!=null)
			{
				if(Controller.selection.selectionType==MeshSelection.SelectionType.Face)
				{
					// Each selected triangle i owns the three vertex indices stored at i*3, i*3+1
					// and i*3+2. For example, triangle 2 reads entries 6, 7 and 8.
					foreach(int i in Controller.selection.selectedTriangles)	
					{

						highlightTris.Add(Controller.mesh.triangles[i*3]);
						highlightTris.Add(Controller.mesh.triangles[i*3+1]);
						highlightTris.Add(Controller.mesh.triangles[i*3+2]);
					}
				}

				if(previewMesh==null)
				{
					previewMesh=new Mesh();
				}

				if(Controller!=null && Controller.mesh!=null)
				{
					// The preview mesh takes the controller's vertices and only the selected
					// triangles. For selection types other than Face, the triangle list stays
					// empty.
					previewMesh.Clear();
					previewMesh.vertices=Controller.mesh.vertices;
					previewMesh.triangles=highlightTris.ToArray();
				}
			}
		}

		public static void DrawHierarchyWindow(int id)
		{
			// The window rectangle is copied to GDHierarchyWindow before drawing, so the hierarchy
			// lays out against the current rectangle.
			GDHierarchyWindow.hierarchyWindowRect = hierarchyWindowRect;
			GDHierarchyWindow.DrawHierarchy();
			// DragWindow is called after the contents, so the hierarchy's own controls get their
			// input first.
			GUI.DragWindow();
		}


		public static void RefreshUV()
		{	
			// Reads the UV array, leaves each value as it is, and assigns the array back to the
			// mesh after asking for a repaint.
			var uvs=Controller.mesh.uv;

			for(int i=0;i<uvs.Length;i++)
			{
				
				uvs[i]+=Vector2.zero;
			}
			
			SceneView.RepaintAll();
			Controller.mesh.uv=uvs;	

		}

		static void BeginUndo(string name)
		{
			// Locks the controller until EndUndo. Every BeginUndo call in this file is paired with
			// an EndUndo after its edit.
			Controller.locked=true;

			// The scene undo is registered before UpdateBuffer and the edit, so it records the
			// state as it was before the change.
			Undo.RegisterSceneUndo(name);

			Controller.UpdateBuffer();

			EditorUtility.SetDirty(Manager);
		}

		static void EndUndo()
		{
			Controller.locked=false;

			SceneView.RepaintAll();
		}


		public static float[] SelectionByBrush(Texture2D brush,Vector3 cp,int[] vertexes,float inRadius,Transform tr)
		{
			// With a null brush, every weight stays zero and the vertices' selection weights are
			// left unchanged.
			float[] weights=new float[vertexes.Length];

			if(brush!=null)
			{
				for(int i=0;i<vertexes.Length;i++)
				{
					var vert=SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(tr.TransformPoint(Controller.GDMesh.vertices[vertexes[i]].Traits.position));

					// The brush rectangle is centered on cp and its size is the texture size times
					// inRadius. For example, with cp at (100,100), a 64x64 brush and inRadius 2,
					// it spans x and y from 36 to 164.
					var rect=new Rect(cp.x-(brush.width/2)*inRadius,cp.y-(brush.height/2)*inRadius,brush.width*inRadius,brush.height*inRadius);
					
					Vector3 brushPixel=Vector3.zero;
					
					if(rect.Contains(vert))
					{
						// Maps a screen position back to texture pixels. In the example above, a
						// vertex at (100,100) lands on pixel (32,32).
						brushPixel=new Vector3((vert.x-rect.x)/inRadius,(vert.y-rect.y)/inRadius,0);
					}

					// Dark brush pixels give weights near 1 and white ones near 0. A vertex
					// outside the rectangle samples pixel (0,0).
					weights[i]=1-brush.GetPixel((int)brushPixel.x,(int)brushPixel.y).grayscale;

					// Each weight is also written to the vertex's selectionWeight, so it persists
					// on the mesh data beyond the returned array.
					Controller.GDMesh.vertices[vertexes[i]].Traits.selectionWeight=weights[i];

				}
			}

			return weights;
			
		}
	}
}
