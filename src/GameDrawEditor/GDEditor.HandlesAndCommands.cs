/*
 * Draws the scene-view move, scale and rotate gizmos for the current mesh sub-selection, computes
 * that selection's center, and exposes menu commands that edit the mesh or its selection. The
 * partial class shares static state across these methods: center, positionOffset, scaleOffset and
 * rotationOffset with their TEMP copies, lastHandleID, transformed and newSelection. UpdateCenter
 * must set center before drawTransformHandles runs, because every handle is placed at that point.
 * A mesh command such as Cap locks Controller, registers a scene undo, calls UpdateBuffer and
 * marks Manager dirty before it changes the mesh, then sets built to false, calls CheckAndBuild
 * and unlocks.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using static GameDraw.GDMesh;
using GameDraw;

namespace GameDrawEditor
{
	public partial class GDEditor
	{
        /// <summary>
        /// Returns false at once when the active selection mode has nothing selected. Otherwise it
        /// returns the static transformed flag, which any handle change sets to true and which this
        /// method never resets, so it stays true until something else clears it.
        /// </summary>
        public static bool drawTransformHandles()
        {
            if ((Controller.selection.selectionType == MeshSelection.SelectionType.triangle && Controller.selection.selectedTriangles.Count == 0)
                || (Controller.selection.selectionType == MeshSelection.SelectionType.vertex && Controller.selection.selectedVertices.Count == 0)
                || (Controller.selection.selectionType == MeshSelection.SelectionType.edge && Controller.selection.selectedEdges.Count == 0)
                || (Controller.selection.selectionType == MeshSelection.SelectionType.element && Controller.selection.selectedElements.Count == 0))
            {
                return false;
            }
            // A zero matrix means no matrix has been captured yet. The scene's original handle
            // matrix is stored once so World space can restore it after the Rotate branch has
            // replaced Handles.matrix with the object's localToWorldMatrix.
            if (handlesMatrix == Matrix4x4.zero)
            {
                handlesMatrix = Handles.matrix;
            }
            // Orientation is recomputed only while no control is hot, that is, while nothing is
            // being dragged. This keeps the gizmo from turning under the cursor mid-drag.
            if (GUIUtility.hotControl == 0)
            {
                if (Controller.space == Space.World)
                {
                    Handles.matrix = handlesMatrix;
                }
                else
                {
                    // In local space the gizmo faces the normal of a plane through three samples
                    // of the selection: the first, middle and last entries. With five vertices
                    // selected, that is indices 0, 2 and 4. If the samples coincide or lie on a
                    // line, Plane gives a zero normal and the previous rotation is kept. One
                    // selected vertex gives three identical points, so the rotation stays
                    // unchanged.
                    try
                    {
                        Plane plane = new Plane();
                        if (Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
                        {
                            plane = new Plane(Controller.GDMesh.relatedVertices[Controller.selection.selectedVertices[0]].vert.Traits.pos,
                                              Controller.GDMesh.relatedVertices[Controller.selection.selectedVertices[Controller.selection.selectedVertices.Count / 2]].vert.Traits.pos,
                                              Controller.GDMesh.relatedVertices[Controller.selection.selectedVertices[Controller.selection.selectedVertices.Count - 1]].vert.Traits.pos);

                            if (plane.normal != Vector3.zero)
                            {
                                rotation = Quaternion.LookRotation(plane.normal);
                            }
                        }
                        else if (Controller.selection.selectionType == MeshSelection.SelectionType.edge)
                        {
                            plane = new Plane(Controller.GDMesh.edges[Controller.selection.selectedEdges[0]].Center,
                                              Controller.GDMesh.edges[Controller.selection.selectedEdges[Controller.selection.selectedEdges.Count / 2]].Center,
                                              Controller.GDMesh.edges[Controller.selection.selectedEdges[Controller.selection.selectedEdges.Count - 1]].Center);
                            if (plane.normal != Vector3.zero)
                            {
                                rotation = Quaternion.LookRotation(plane.normal);
                            }
                        }
                        else if (Controller.selection.selectionType == MeshSelection.SelectionType.triangle)
                        {
                            // The three points are corner 0 of the first face, corner 1 of the
                            // middle face and corner 2 of the last face. With a single selected
                            // triangle these are its own three corners, so the gizmo faces that
                            // triangle's normal.
                            plane = new Plane(Controller.GDMesh.faces[Controller.selection.selectedTriangles[0]].vertices[0].Traits.pos,
                                              Controller.GDMesh.faces[Controller.selection.selectedTriangles[Controller.selection.selectedTriangles.Count / 2]].vertices[1].Traits.pos,
                                              Controller.GDMesh.faces[Controller.selection.selectedTriangles[Controller.selection.selectedTriangles.Count - 1]].vertices[2].Traits.pos);
                            if (plane.normal != Vector3.zero)
                            {
                                rotation = Quaternion.LookRotation(plane.normal);
                            }
                        }
                        else if (Controller.selection.selectionType == MeshSelection.SelectionType.element)
                        {
                            // One plane per element is built from the centers of its first, middle
                            // and last faces, and the normals are summed. Dividing by the count
                            // keeps the direction. Two elements facing exactly opposite ways sum
                            // to zero, which leaves the rotation unchanged.
                            Vector3 normal = Vector3.zero;
                            foreach (int selectedElementID in Controller.selection.selectedElements)
                            {
                                plane = new Plane(Controller.GDMesh.elements[selectedElementID].faces[0].Center,
                                                  Controller.GDMesh.elements[selectedElementID].faces[Controller.GDMesh.elements[selectedElementID].faces.Count / 2].Center,
                                                  Controller.GDMesh.elements[selectedElementID].faces[Controller.GDMesh.elements[selectedElementID].faces.Count - 1].Center);
                                normal += plane.normal;
                            }
                            normal /= Controller.selection.selectedElements.Count;
                            if (normal != Vector3.zero)
                            {
                                rotation = Quaternion.LookRotation(normal);
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any exception in the orientation code clears the whole selection rather
                        // than propagating. A selected index that no longer exists in the mesh is
                        // one such case.
                        Controller.selection.Clear();
                    }
                }
            }
            if (tool == Tool.Move)
            {
                if (GUIUtility.hotControl == 0)
                {
                    // Resetting while idle makes the next drag count as new, so it records its own
                    // undo step.
                    lastHandleID = 0;
                }
                if (!gui.useFreeform)
                {
                    // center is in the object's local space. It goes to world space for the
                    // handle, and the handle result comes back to local space. positionOffsetTEMP
                    // is therefore the handle's new local position, not a delta.
                    positionOffsetTEMP = Controller.transform.InverseTransformPoint(Handles.PositionHandle(Controller.transform.TransformPoint(center), rotation));
                }
                else
                {
                    // The free-move variant uses a circle cap sized from the object's position and
                    // passes a zero snap vector.
                    positionOffsetTEMP = Controller.transform.InverseTransformPoint(Handles.FreeMoveHandle(Controller.transform.TransformPoint(center), rotation, HandleUtility.GetHandleSize(Controller.transform.position), Vector3.zero, Handles.CircleCap));
                }
                if (positionOffset != positionOffsetTEMP)
                {
                    if (GUIUtility.hotControl != 0)
                    {
                        // The first frame of a drag on a given control records one undo and
                        // refreshes the buffer. Later frames of the same drag only mark Manager
                        // dirty, so a whole drag becomes a single undo step.
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            // Negating the z scale turns the camera-local matrix into a view where
                            // points in front of the camera get negative z. Combined with
                            // localToWorldMatrix, GLDrawUtility.matrix then maps mesh-local points
                            // straight into that view.
                            Matrix4x4 t = Matrix4x4.identity;
                            t[2, 2] = -1;
                            GLDrawUtility.matrix = t * (Camera.current.transform.worldToLocalMatrix * Controller.transform.localToWorldMatrix);
                            Undo.RegisterSceneUndo("Selection Moved");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;
                        EditorUtility.SetDirty(Manager);
                    }
                    // This runs even when no control is hot, so a change in positionOffsetTEMP
                    // outside a drag also sets transformed, but records no undo.
                    positionOffset = positionOffsetTEMP;
                    transformed = true;
                }
            }
            else if (tool == Tool.Scale)
            {
                // While idle, the vertices are snapshotted and the factor is reset to one. The
                // factor read during a drag is then relative to the mesh as it was when the drag
                // began. For example, a handle value of (2,1,1) means double along x from
                // verticesUntransformed.
                if (GUIUtility.hotControl == 0)
                {
                    verticesUntransformed = Controller.mesh.vertices;
                    scaleOffset = Vector3.one;
                    lastHandleID = 0;
                }
                // The scale handle always uses the object's rotation, whatever Controller.space
                // is, and sits at the world-space center.
                scaleOffsetTEMP = Handles.ScaleHandle(scaleOffset, Controller.transform.TransformPoint(center), Controller.transform.rotation, HandleUtility.GetHandleSize(Controller.transform.position));
                if (scaleOffset.x != scaleOffsetTEMP.x || scaleOffset.y != scaleOffsetTEMP.y || scaleOffset.z != scaleOffsetTEMP.z)
                {
                    if (GUIUtility.hotControl != 0)
                    {
                        if (lastHandleID != GUIUtility.hotControl)
                        {
                            Undo.RegisterSceneUndo("Selection Scaled");
                            Controller.UpdateBuffer();
                        }
                        lastHandleID = GUIUtility.hotControl;
                        EditorUtility.SetDirty(Manager);
                    }
                    scaleOffset = scaleOffsetTEMP;
                    transformed = true;
                }
            }
                  else if (tool == Tool.Rotate)
                  {
                      // Same idle reset as Scale: a fresh vertex snapshot and an identity offset,
                      // so the rotation read during a drag is relative to the drag's start.
                      if (GUIUtility.hotControl == 0)
                      {
                          verticesUntransformed = Controller.mesh.vertices;
                          rotationOffset = Quaternion.identity;
                          lastHandleID = 0;
                      }
                      // With the object's matrix on Handles, the handle takes center in local
                      // coordinates directly. In local space this matrix stays in place for later
                      // frames, because only the World branch restores handlesMatrix.
                      Handles.matrix = Controller.transform.localToWorldMatrix;
                      rotationOffsetTEMP = Handles.RotationHandle(rotationOffset, center);
                      // Unity's Quaternion inequality compares by dot product with a small
                      // tolerance, so a nearly identical rotation does not count as a change.
                      if (rotationOffset != rotationOffsetTEMP)
                      {
                          if (GUIUtility.hotControl != 0)
                          {
                              if (lastHandleID != GUIUtility.hotControl)
                              {
                                  Undo.RegisterSceneUndo("Selection Rotated");
                                  Controller.UpdateBuffer();
                              }
                              lastHandleID = GUIUtility.hotControl;
                              EditorUtility.SetDirty(Manager);
                          }
                          rotationOffset = rotationOffsetTEMP;
                          transformed = true;
                      }
                  }
            return transformed;
        }
		/// <summary>
		/// Reading this property has side effects. It overwrites the static center and i, removes
		/// stale selected indices, and zeroes positionOffset. It returns the average of the
		/// selected positions, or zero if Controller, its GDMesh or its selection is null. Lists
		/// are walked backwards so RemoveAt(j) cannot shift entries that have not been visited yet.
		/// </summary>
		public static Vector3 SelectionCenterPoint
		{
			get{
				if(Controller != null && Controller.GDMesh != null  && Controller.selection != null)
				{
					i = 0;
					center = Vector3.zero;
					
					// Verts
					if(Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
					{
						for(int j=Controller.selection.selectedVertices.Count-1; j>=0; j--)
						{
							int selectedVerticesID = Controller.selection.selectedVertices[j];
							// Vertex selections are keys into relatedVertices. A missing key drops
							// entry j from both parallel lists. The ID list is trimmed only when
							// it is long enough to have an entry j.
							if(Controller.GDMesh.relatedVertices.ContainsKey(selectedVerticesID))
							{
								center += Controller.GDMesh.relatedVertices[selectedVerticesID].vert.Traits.pos;
								i++;
							}
							else
							{
								if(Controller.selection.selectedVerticesIDs.Count > j)
									Controller.selection.selectedVerticesIDs.RemoveAt(j);
								Controller.selection.selectedVertices.RemoveAt(j);
							}
						}
					}
					else if(Controller.selection.selectionType == MeshSelection.SelectionType.triangle)
					{
						for(int j=Controller.selection.selectedTriangles.Count-1; j>=0; j--)
						{
							int faceID = Controller.selection.selectedTriangles[j];
							
							// Only the upper bound is checked. Each face contributes every corner,
							// so a vertex shared by two selected faces is counted twice in the
							// average.
							if(Controller.GDMesh.faces.Count > faceID)
							{
								f = Controller.GDMesh.Faces[faceID];
								
								for(int k = f.vertices.Count-1; k>=0; k--){
									center += f.vertices[k].Traits.pos;
									i++;
								}
							}else
							{
								Controller.selection.selectedTriangles.RemoveAt(j);
							}
						}
				}
				else if(Controller.selection.selectionType == MeshSelection.SelectionType.element)
				{
					// Element mode weights every corner of every face in the element. A vertex
					// shared by several of its faces pulls the center toward itself accordingly.
					for(int j=Controller.selection.selectedElements.Count-1; j>=0; j--)
					{
						int elementID = Controller.selection.selectedElements[j];
						if(Controller.GDMesh.elements.Count > elementID)
						{
							el = Controller.GDMesh.elements[elementID];

							for(int k=el.faces.Count-1; k>=0; k--)
							{
								for(int l = el.Faces[k].vertices.Count-1; l>=0; l--)
								{
											center += el.Faces[k].vertices[l].Traits.pos;
											i++;
								}
							}
						}else{
							Controller.selection.selectedElements.RemoveAt(j);
						}
					}
				}
				else if(Controller.selection.selectionType == MeshSelection.SelectionType.edge)
				{
					for(int j=Controller.selection.selectedEdges.Count-1; j>=0; j--)
					{
						int edgeID = Controller.selection.selectedEdges[j];
						if(Controller.GDMesh.edges.Count > edgeID)
						{
							edge = Controller.GDMesh.Edges[edgeID];
							// Both endpoints are added. For edges A-B and B-C the result is (A +
							// 2B + C) / 4, because the shared vertex B is counted twice.
							center += edge.Vertex0.Traits.pos+edge.Vertex1.Traits.pos;
							i += 2;
						} else {
							Controller.selection.selectedEdges.RemoveAt(j);
						}
					}
				}
				// positionOffset is zeroed here. UpdateCenter sets it again right after reading
				// this property.
				positionOffset = Vector3.zero;
					return center/i;
				}
				return Vector3.zero;
			}
		}
		/// <summary>
		/// Sets center, tempCenter and positionOffset to the same point. The Move handle then
		/// starts with positionOffset equal to its own output and reports no change until the user
		/// drags it.
		/// </summary>
		public static void UpdateCenter()
		{
			center = SelectionCenterPoint;
			tempCenter = center;
			positionOffset = center;
		}
		/// <summary>
		/// Pads the renderer's material array by repeating the first material until there is at
		/// least one material per element. One material and three elements gives [m0, m0, m0]. The
		/// padded array is assigned back through sharedMaterials so the renderer receives it.
		/// </summary>
		public static void EnsureMaterialsLength()
		{
            if (Controller != null && Controller.renderer != null && Controller.GDMesh != null && Controller.renderer.sharedMaterials.Length<Controller.GDMesh.elements.Count)
			{
                mats = new List<Material>(Controller.renderer.sharedMaterials);
                while (mats.Count < Controller.GDMesh.elements.Count)
				{
					mats.Add(mats[0]);
				}
				Controller.renderer.sharedMaterials = mats.ToArray();
			}
		}
		
		/// <summary>
		/// In Unity menu syntax, %#1 is Ctrl/Cmd+Shift+1. Switching mode first clears that mode's
		/// list, and gui.selectionNum runs 0 to 3 for vertex, edge, triangle and element.
		/// </summary>
		[MenuItem("GameDraw/Modelling/Selection/Vertex %#1", false, 1)]
		private static void setVerticesSelection()
		{
			gui.selectionNum = 0;
			// Vertex mode keeps two parallel lists, hash keys and trait IDs, so both are cleared
			// together.
			Controller.selection.selectedVertices.Clear();
			Controller.selection.selectedVerticesIDs.Clear();
            Controller.selection.selectionType = MeshSelection.SelectionType.vertex;
			forceRepaint = true;
		}
		[MenuItem("GameDraw/Modelling/Selection/Edge %#2", false, 2)]
		private static void setEdgeSelection()
		{
			gui.selectionNum = 1;
			Controller.selection.selectedEdges.Clear();
			Controller.selection.selectionType = MeshSelection.SelectionType.edge;
			forceRepaint = true;
		}
		[MenuItem("GameDraw/Modelling/Selection/Triangle %#3", false, 3)]
		private static void setTriangeSelection()
		{
			gui.selectionNum = 2;
			Controller.selection.selectedTriangles.Clear();
			Controller.selection.selectionType = MeshSelection.SelectionType.triangle;
			forceRepaint = true;
		}
		[MenuItem("GameDraw/Modelling/Selection/Element %#4", false, 4)]
		private static void setElementSelection()
		{
			gui.selectionNum = 3;
			Controller.selection.selectedElements.Clear();
			Controller.selection.selectionType = MeshSelection.SelectionType.element;
			forceRepaint = true;
		}
        /// <summary>
        /// Acts only when a material is chosen. It always passes selectedTriangles, whatever the
        /// current selection mode is. The undo and buffer refresh happen before the change so the
        /// undo step holds the earlier state.
        /// </summary>
        [MenuItem("GameDraw/Modelling/Material/Assign %#a", false, 8)]
        static void AssignMaterial()
        {
            if (assignedMaterial != null)
            {
                Controller.locked = true;
                Undo.RegisterSceneUndo("Assign Material");
                Controller.UpdateBuffer();
                EditorUtility.SetDirty(Manager);
                GDMeshUtils.AssignMaterial(Controller, Controller.selection.selectedTriangles, assignedMaterial);
                Controller.locked = false;
            }
        }
		static void FocusSelection()
		{
			// Reading SelectionCenterPoint here also removes stale indices, overwrites center and
			// zeroes positionOffset.
			if(Camera.current != null)
			{
				// LookAt takes a world position, so the local center is taken into world space.
				Camera.current.transform.LookAt(Controller.transform.TransformPoint(SelectionCenterPoint));
			}
		}
		
		/// <summary>
		/// Each branch copies the selected indices into newSelection before clearing the live list,
		/// and registers the undo before the mesh is replaced. Edge mode deletes every face
		/// touching a selected edge. An interior edge shared by two triangles therefore removes
		/// both. Face IDs are deduplicated so no face is passed twice.
		/// </summary>
		[MenuItem("GameDraw/Modelling/Delete Selection %#d", false, 9)]
		public static void DeleteSelection()
		{
			EditorUtility.SetDirty(Manager);
			if(Controller.selection.selectionType == MeshSelection.SelectionType.triangle)
			{
				newSelection = new List<int>(Controller.selection.selectedTriangles);
				Controller.selection.selectedTriangles.Clear();
				Undo.RegisterSceneUndo("Delete selection");
				Controller.UpdateBuffer();
				// DeleteFaces returns the new mesh, which replaces _gdmesh. Clearing built forces
				// CheckAndBuild to rebuild from it.
				Controller._gdmesh = GDMeshUtils.DeleteFaces(Controller, newSelection);
                Controller.built = false;
                Controller.CheckAndBuild(false);
                highlightTris.Clear();
			}
			else if(Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
			{
				newSelection = new List<int>(Controller.selection.selectedVertices);
				Controller.selection.selectedVertices.Clear();
                Controller.selection.selectedVerticesIDs.Clear();
				Undo.RegisterSceneUndo("Delete selection");
				Controller.UpdateBuffer();
				Controller._gdmesh = GDMeshUtils.DeleteVertices(Controller, newSelection);
                Controller.built = false;
                Controller.CheckAndBuild(false);
                highlightTris.Clear();
			}
			else if(Controller.selection.selectionType == MeshSelection.SelectionType.edge)
			{
				newSelection = new List<int>();
				
				foreach(int edgeID in Controller.selection.selectedEdges)
				{
					edge = Controller.GDMesh.Edges[edgeID];
					foreach(Face f in edge.Faces)
					{
						if(!newSelection.Contains(f.Traits.ID))
						{
							newSelection.Add(f.Traits.ID);
						}
					}
				}
				
				Controller.selection.selectedEdges.Clear();
				Undo.RegisterSceneUndo("Delete selection");
				Controller.UpdateBuffer();
				Controller._gdmesh = GDMeshUtils.DeleteFaces(Controller, newSelection);
                Controller.built = false;
                Controller.CheckAndBuild(false);
                highlightTris.Clear();
			}
			else if(Controller.selection.selectionType == MeshSelection.SelectionType.element)
			{
				// The element branch reuses the existing newSelection list when there is one
				// instead of allocating a new list.
				if(newSelection == null)
				{
					newSelection = new List<int>();
				}else
				{
					newSelection.Clear();
				}
				foreach(int elementID in Controller.selection.selectedElements)
				{
					element = Controller.GDMesh.Elements[elementID];
					foreach(Face f in element.Faces)
					{
						if(!newSelection.Contains(f.Traits.ID))
						{
							newSelection.Add(f.Traits.ID);
						}
					}
				}
				Controller.selection.selectedElements.Clear();
				Undo.RegisterSceneUndo("Delete selection");
				
				Controller.UpdateBuffer();
				Controller._gdmesh = GDMeshUtils.DeleteFaces(Controller, newSelection);
			}
			UpdateHighlight();
		}
		/// <summary>
		/// Runs only in triangle mode. The extruded mesh replaces _gdmesh and is rebuilt, then
		/// Quadrangulate runs on the result. The notification appears only when a scene view is
		/// currently drawing.
		/// </summary>
		[MenuItem("GameDraw/Modelling/Extrude Selection %#e", false, 10)]
		static void ExtrudeSelection()
		{
			if(Controller.selection.selectionType == MeshSelection.SelectionType.triangle)
			{
				Controller.locked = true;
				Undo.RegisterSceneUndo("Extrude selection");
                Controller.UpdateBuffer();
				EditorUtility.SetDirty(Manager);
				Controller._gdmesh = GDMeshUtils.extrude(Controller, Controller.selection.selectedTriangles);
                Controller.locked = false;
				UpdateHighlight();
				Controller.built = false;
                Controller.CheckAndBuild(false);
				GameDraw.MeshBuildUtil.Quadrangulate(Controller.GDMesh, 90, 60, 60, false, false);
				if(SceneView.currentDrawingSceneView != null)
				{
					SceneView.currentDrawingSceneView.ShowNotification(new GUIContent("Extruded"));
				}
			}
		}
		[MenuItem("GameDraw/Modelling/Subdivide/Center", false, 11)]
		static void SubdivideByCenter()
		{
			SubdivideMesh(true);
		}
		[MenuItem("GameDraw/Modelling/Subdivide/Edge", false, 12)]
		static void SubdivideByEdge()
		{
			SubdivideMesh(false);
		}
		/// <summary>
		/// center is passed through to Subdivide. gui.subdivideSelection chooses between
		/// subdividing only the selection and subdividing the whole mesh. The selection is cleared
		/// before the rebuild, so no index recorded before the subdivision survives it. The
		/// collider is refreshed afterward.
		/// </summary>
		static void SubdivideMesh(bool center)
		{
			Controller.locked = true;
			Undo.RegisterSceneUndo("Subdivide Mesh");
            Controller.UpdateBuffer();
			EditorUtility.SetDirty(Manager);
			if(gui.subdivideSelection)
			{
				GameDraw.Subdivide.subdivideSelection(Controller, center);
			}else
			{
					GameDraw.Subdivide.subdivide(Controller, center, false, false);
			}
			Controller.selection.Clear();
			Controller.built = false;
			Controller.CheckAndBuild(false);
			Controller.UpdateCollider();
			Controller.locked = false;
		}
		/// <summary>
		/// Runs only in edge mode. The selected edges are copied before the list is cleared, and
		/// the copy is handed to SplitEdge.
		/// </summary>
		static void SplitEdge()
		{
			if(Controller.selection.selectionType == MeshSelection.SelectionType.edge)
			{
				Controller.locked = true;
				List<int> edges = new List<int>(Controller.selection.selectedEdges);
				Controller.selection.selectedEdges.Clear();
				Undo.RegisterSceneUndo("Split edge");
				Controller.UpdateBuffer();
				EditorUtility.SetDirty(Manager);
				Controller.GDMesh.SplitEdge(edges, Controller);
                Controller.locked = false;
			}
		}
		/// <summary>
		/// CheckContactEdges runs first. sliceEdges and slicePoints go by ref, so Slice can replace
		/// them. isSlicing is true only while the operation runs.
		/// </summary>
		static void Slice()
		{
			CheckContactEdges();
			isSlicing = true;
			Controller.locked = true;
			Undo.RegisterSceneUndo("Slice");
            Controller.UpdateBuffer();
			EditorUtility.SetDirty(Manager);
			Controller.GDMesh.Slice(ref sliceEdges, ref slicePoints, Controller);
			Controller.built = false;
			Controller.CheckAndBuild(false);
			Controller.locked = false;
			isSlicing = false;
		}
		[MenuItem("GameDraw/Modelling/Cap %#p", false, 13)]
		static void CapMenu()
		{
			Cap(-1);
		}
		/// <summary>
		/// The menu entry passes -1. Any other materialID is forwarded unchanged to GDMesh.Cap.
		/// </summary>
		static void Cap(int materialID = -1)
		{
			Controller.locked = true;
			Undo.RegisterSceneUndo("Cap");
            Controller.UpdateBuffer();
			EditorUtility.SetDirty(Manager);
			Controller.GDMesh.Cap(Controller, materialID);
			Controller.built = false;
			Controller.CheckAndBuild(false);
			Controller.locked = false;
		}
		[MenuItem("GameDraw/Modelling/Weld %#w", false, 14)]
		static void WeldSelection()
		{
			// Runs only in vertex mode. It welds using gui.weldThreshold with the center weld
			// type, then rebuilds.
			if(Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
			{
				Controller.locked = true;
				Undo.RegisterSceneUndo("Weld selection");
				Controller.UpdateBuffer();
				EditorUtility.SetDirty(Manager);
                GDMeshUtils.Weld(Controller, gui.weldThreshold, Vector3.zero, GDMeshUtils.WeldType.center, false);
				Controller.built = false;
                Controller.CheckAndBuild(false);
				Controller.locked = false;
			}
		}
        [MenuItem("GameDraw/Modelling/Flip Face %#f", false, 15)]
        static void FlipFaceOrientation()
        {
			Controller.locked = true;
			Undo.RegisterSceneUndo("Flip CW/CCW");
			Controller.UpdateBuffer();
			EditorUtility.SetDirty(Manager);
            MeshFixing.FlipFaceNormal(Controller);
			Controller.locked = false;
        }

        [MenuItem("GameDraw/Modelling/Clone %#n", false, 16)]
        static void Clone()
        {
            Controller.locked = true;
            Undo.RegisterSceneUndo("Clone");
            Controller.UpdateBuffer();
            EditorUtility.SetDirty(Manager);
            GDMeshUtils.Clone(Controller);
            Controller.locked = false;
        }

        [MenuItem("GameDraw/Modelling/Detach %#d", false, 17)]
        static void Detach()
        {
            // After detaching, _gdmesh is set to null, and the selection and highlights are
            // emptied so none of them keeps indices into the previous mesh.
            Controller.locked = true;
            Undo.RegisterSceneUndo("Detach");
            Controller.UpdateBuffer();
            EditorUtility.SetDirty(Manager);
            GDMeshUtils.detach(Controller);
            Controller._gdmesh = null;
            Controller.selection.Clear();
            Controller.locked = false;
            highlightTris.Clear();
        }

        [MenuItem("GameDraw/Modelling/Mirror", false, 18)]
        static void Mirror()
        {
            // Mirrors along the static mirrorDirection. No UpdateBuffer call precedes it.
            Controller.locked = true;
            Undo.RegisterSceneUndo("Mirror");
            EditorUtility.SetDirty(Manager);
            GDMeshUtils.MirrorMesh(Controller, mirrorDirection);
            Controller.locked = false;
        }

        [MenuItem("GameDraw/Modelling/Smooth %#m", false, 19)]
        static void Smooth()
        {
            // Runs a Laplacian filter over the mesh and then clears the selection.
            Controller.locked = true;
            Undo.RegisterSceneUndo("Smooth");
            Controller.UpdateBuffer();
            EditorUtility.SetDirty(Manager);
            GDMeshUtils.laplacianFilter(Controller);
            Controller.selection.Clear();
            Controller.locked = false;
        }

        [MenuItem("GameDraw/Modelling/SmoothNormals %#n", false, 20)]
        static void SmoothNormals()
        {
            Controller.locked = true;
            Undo.RegisterSceneUndo("Smooth Normals");
            Controller.UpdateBuffer();
            EditorUtility.SetDirty(Manager);
            GDMeshUtils.SmoothNormals(Controller);
            Controller.selection.Clear();
            Controller.locked = false;
        }

        /// <summary>
        /// Grows the selection by one ring per call, because it iterates the selection as it was on
        /// entry while appending to newSelection. Vertex selections are keyed by Traits.hashCode,
        /// the same key relatedVertices uses.
        /// </summary>
        [MenuItem("GameDraw/Modelling/Selection/Modify/Grow %#g", false, 6)]
        static void GrowSelection()
        {
			newSelection = new List<int>();
            List<int> tempList = new List<int>(100);
            if (Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
            {
                newSelection.AddRange(Controller.selection.selectedVertices);
                float weight;
                foreach (int vertID in Controller.selection.selectedVertices)
                {
                    vert = Controller.GDMesh.relatedVertices[vertID].vert;
                    foreach (Vertex n in vert.Neighbours)
                    {
                        if (!newSelection.Contains(n.Traits.hashCode))
                        {
                            newSelection.Add(n.Traits.hashCode);
                            // With soft selection, each newly added neighbour gets its parent's
                            // weight minus gui.softSelectionAmount, floored at zero. A parent
                            // weight of 1 with an amount of 0.25 gives 0.75. tempList makes sure
                            // each neighbour is weighted once per call.
                            if (gui.useSoftSelection && !tempList.Contains(n.Traits.hashCode))
                            {
                                weight = vert.Traits.selectionWeight - gui.softSelectionAmount;
                                if (weight < 0) weight = 0;
                                n.Traits.selectionWeight = weight;
                                tempList.Add(n.Traits.hashCode);
                            }
                        }
                    }
                }
                // The selection now refers to the same list object as the static newSelection. The
                // ID list is rebuilt from it by mapping each hash key to its vertex's Traits.ID.
                Controller.selection.selectedVertices = newSelection;
                Controller.selection.selectedVerticesIDs = newSelection.ConvertAll(h => Controller.GDMesh.relatedVertices[h].vert.Traits.ID);
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.edge)
            {
                // Adds every edge that shares either endpoint with a selected edge, skipping edges
                // already in the list.
                newSelection.AddRange(Controller.selection.selectedEdges);
                foreach (int edgeID in Controller.selection.selectedEdges)
                {
                    e = Controller.GDMesh.Edges[edgeID];
                    foreach (Edge adjacent in e.Vertex0.Edges)
                    {
                        if (!newSelection.Contains(adjacent.Index))
                        {
                            newSelection.Add(adjacent.Index);
                        }
                    }
                    foreach (Edge adjacent in e.Vertex1.Edges)
                    {
                        if (!newSelection.Contains(adjacent.Index))
                        {
                            newSelection.Add(adjacent.Index);
                        }
                    }
                }
                Controller.selection.selectedEdges = newSelection;
            }
        }

        [MenuItem("GameDraw/Modelling/Selection/Modify/Shrink %#s", false, 7)]
        static void ShrinkSelection()
        {
			// Removals are collected in tobeRemoved and applied only after every check. Each test
			// therefore sees the full original selection, and the order of the loop does not
			// matter.
			newSelection = new List<int>();
			tobeRemoved = new List<int>();

			if(Controller.selection.selectionType == MeshSelection.SelectionType.vertex)
			{
				newSelection.AddRange(Controller.selection.selectedVertices);
				foreach(int vertID in Controller.selection.selectedVertices)
				{
					vert = Controller.GDMesh.relatedVertices[vertID].vert;
					foreach(Vertex n in vert.Neighbours)
					{
						// A vertex is dropped if any neighbour is unselected or the vertex lies on
						// the boundary. In a fully selected 3x3 patch inside a surface, only the
						// middle vertex survives.
						if(!newSelection.Contains(n.Traits.hashCode) || vert.OnBoundary)
						{
							tobeRemoved.Add(vertID);
							break;
						}
					}
				}
				foreach(int removedID in tobeRemoved)
				{
					newSelection.Remove(removedID);
				}
				Controller.selection.selectedVertices = newSelection;
				Controller.selection.selectedVerticesIDs = newSelection.ConvertAll(h => Controller.GDMesh.relatedVertices[h].vert.Traits.ID);
			}
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.triangle)
            {
                newSelection.AddRange(Controller.selection.selectedTriangles);
                foreach (int faceID in Controller.selection.selectedTriangles)
                {
                    f = Controller.GDMesh.Faces[faceID];
                    foreach (Vertex v in f.Vertices)
                    {
                        foreach (Face neighbour in v.Faces)
                        {
                            // A face is dropped if any face sharing one of its corners is
                            // unselected or the face is on the boundary. The break leaves only the
                            // innermost loop, so one face can be queued several times. List.Remove
                            // then simply finds nothing on the later tries.
                            if (!newSelection.Contains(neighbour.Traits.ID) || f.OnBoundary)
                            {
                                tobeRemoved.Add(faceID);
                                break;
                            }
                        }
                    }
                }
                foreach (int removedID in tobeRemoved)
                {
                    newSelection.Remove(removedID);
                }
                Controller.selection.selectedTriangles = newSelection;
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.element)
            {
                newSelection.AddRange(Controller.selection.selectedElements);
                foreach (int elementID in Controller.selection.selectedElements)
                {
                    element = Controller.GDMesh.elements[elementID];
                    foreach (Face f in element.Faces)
                    {
                        foreach (Vertex v in f.Vertices)
                        {
                            foreach (Face neighbour in v.Faces)
                            {
                                // Neighbours are compared by the index of the element they belong
                                // to. An element touching an unselected element at any shared
                                // vertex is therefore dropped.
                                if (!newSelection.Contains(neighbour.element.Index) || f.OnBoundary)
                                {
                                    tobeRemoved.Add(elementID);
                                    break;
                                }
                            }
                        }
                    }
                }
                foreach (int removedID in tobeRemoved)
                {
                    newSelection.Remove(removedID);
                }
                Controller.selection.selectedElements = newSelection;
            }
            else if (Controller.selection.selectionType == MeshSelection.SelectionType.edge)
            {
                newSelection.AddRange(Controller.selection.selectedEdges);
                foreach (int edgeID in Controller.selection.selectedEdges)
                {
                    e = Controller.GDMesh.Edges[edgeID];
                    foreach (Edge adjacent in e.Vertex0.Edges)
                    {
                        // An edge is dropped if any edge at either endpoint is unselected or on
                        // the boundary. Each endpoint loop can queue it, so it may appear twice in
                        // tobeRemoved.
                        if (!newSelection.Contains(adjacent.Index) || adjacent.isBoundary)
                        {
                            tobeRemoved.Add(edgeID);
                            break;
                        }
                    }
                    foreach (Edge adjacent in e.Vertex1.Edges)
                    {
                        if (!newSelection.Contains(adjacent.Index) || adjacent.isBoundary)
                        {
                            tobeRemoved.Add(edgeID);
                            break;
                        }
                    }
                }
                foreach (int removedID in tobeRemoved)
                {
                    newSelection.Remove(removedID);
                }
                Controller.selection.selectedEdges = newSelection;
            }
        }
        /// <summary>
        /// Acts only on a mesh that is saved as an asset. The path is logged, and a non-empty path
        /// marks the mesh dirty so SaveAssets writes it to disk.
        /// </summary>
        public static void CheckAndSave()
        {if(EditorUtility.IsPersistent(Controller.mesh)){
				string path = AssetDatabase.GetAssetPath(Controller.mesh);
				Debug.Log (path);
				if(path != "")
				{
					EditorUtility.SetDirty(Controller.mesh);
					AssetDatabase.SaveAssets();
				}
			}
        }
    }
}
