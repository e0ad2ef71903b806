/*
 * Handles picking, selecting and highlighting of vertices, triangles (with their quad partners)
 * and edges of the edited mesh in the Scene view. The hover methods raycast the referenced
 * collider under the mouse and draw a highlight. The select methods act on MouseDown: they
 * register a scene undo, call Controller.UpdateBuffer, then change the sets in
 * Controller.selection under locks according to the Shift and Control modifiers. Triangle
 * selection also keeps highlightTris, a flat list of vertex-index triples that DrawTriangles
 * passes on as previewMesh triangles. Shared static fields such as hit, nearest, pos and tempTris
 * carry values between these calls, so tempTris must be filled before SelectTriangle runs.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameDraw;
using Edge = GameDraw.GDMesh.Edge;
using PolyFace = GameDraw.GDMesh.Face;
using Vertex = GameDraw.GDMesh.Vertex;

namespace GameDrawEditor {
	public partial class GDEditor {

		#region SELECTING
		/// <summary>
		/// Vertices are selected by Traits.hashCode, with Traits.ID kept in a parallel list.
		/// Shift+Control only adds, Shift toggles, Control only removes, and no modifier replaces
		/// the selection unless a drag selection is in progress, in which case it adds.
		/// </summary>
		public static void SelectVertex(Vertex vert) {
			if (vert != null) {
				vertex = vert.Traits.hashCode;

				// Shift+Control adds the vertex if it is missing and never removes it;
				// soft-selection weight is set only on a fresh add.
				if (isShift && isControl) {

					if (!Controller.selection.selectedVertices.Contains(vertex)) {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Add(vertex);
						}
						lock (vertexIDLocker) {
							Controller.selection.selectedVerticesIDs.Add(vert.Traits.ID);
						}
						if (gui.softSelectionOnChange) {
							vert.Traits.selectionWeight = gui.softSelectionAmount;
						}
					}
				} else if (isShift) {
					// Shift alone toggles, so a second Shift-click on the same vertex deselects
					// it.
					if (!Controller.selection.selectedVertices.Contains(vertex)) {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Add(vertex);
						}
						lock (vertexIDLocker) {
							Controller.selection.selectedVerticesIDs.Add(vert.Traits.ID);
						}
						if (gui.softSelectionOnChange) {
							vert.Traits.selectionWeight = gui.softSelectionAmount;
						}
					} else {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Remove(vertex);
						}
						lock (vertexIDLocker) {
							Controller.selection.selectedVerticesIDs.Remove(vert.Traits.ID);
						}
					}
				} else if (isControl) {
					// Control alone removes the vertex if it is present and otherwise does
					// nothing.
					if (Controller.selection.selectedVertices.Contains(vertex)) {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Remove(vertex);
						}
						lock (vertexIDLocker) {
							Controller.selection.selectedVerticesIDs.Remove(vert.Traits.ID);
						}
					}
				} else {

					// If we are dragging, we don't want to clear, otherwise, we do
					if (!isDragSelection) {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Clear();
							Controller.selection.vertCheck.Clear();
						}
						lock (vertexIDLocker) { Controller.selection.selectedVerticesIDs.Clear(); }
					}
					// Membership here is tested against vertCheck rather than selectedVertices;
					// only this branch adds to vertCheck, and only a non-drag click clears it.
					if (!Controller.selection.vertCheck.ContainsKey(vertex)) {
						lock (vertexLocker) {
							Controller.selection.selectedVertices.Add(vertex);
							Controller.selection.vertCheck.Add(vertex, true);
						}
						lock (vertexIDLocker) { Controller.selection.selectedVerticesIDs.Add(vert.Traits.ID);
						}
						if (gui.softSelectionOnChange) {
							vert.Traits.selectionWeight = gui.softSelectionAmount;
						}
					}

				}
			}
		}

		/// <summary>
		/// Registers a passive control as the default so Scene-view clicks that hit no other handle
		/// go to this tool instead of Unity's object picking. It then shows the nearest corner of
		/// the triangle under the mouse, passing allowSelection false so hovering only draws.
		/// </summary>
		public static void HighlightVertex(bool allowSelection = true) {
			currentControl = GUIUtility.GetControlID(FocusType.Passive);
			HandleUtility.AddDefaultControl(currentControl);

			if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
				index = getNearestVertex(hit, out v);
				if (index != -1) {
					HighlightVertex(v, index, false);
				}




			}
		}

		/// <summary>
		/// Draws a green dot at the world position of mesh vertex index. On a raw MouseDown with
		/// allowSelection set, the dot's screen position is compared with the mouse to decide
		/// whether the click counts as a selection.
		/// </summary>
		public static void HighlightVertex(Vertex v, int index, bool allowSelection = true) {
			Handles.color = Color.green;

			pos = Controller.transform.TransformPoint(Controller.mesh.vertices[index]);
			Handles.DotCap(0, pos, Quaternion.identity, HandleUtility.GetHandleSize(pos) * 0.03f);


			if (Event.current.rawType == EventType.MouseDown) {
				if (allowSelection) {
					var screen = SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(pos);
					// WorldToScreenPoint measures y from the bottom of the screen while GUI mouse
					// positions measure it from the top, so y is flipped with Screen.height before
					// the distance is taken.
					var distanceFromMouse = Vector2.Distance(Event.current.mousePosition, new Vector2(screen.x, Screen.height - screen.y));


					// Integer division gives pixel thresholds, and either one is enough. On an
					// 800x600 screen they are 80 and 60, so a distance of 70 fails the height test
					// but passes the width test and counts as a click.
					var clicked = distanceFromMouse < Screen.width / 10 || distanceFromMouse < Screen.height / 10;


					if (clicked) {
						OverMesh = true;
						// Undo is registered and the buffer updated before SelectVertex changes
						// the selection.
						Undo.RegisterSceneUndo("Vertex Selection Changed");
						Controller.UpdateBuffer();
						SelectVertex(v);
					}
				}
			}
		}
		#endregion
		#region DRAWING
		/// <summary>
		/// selectedVertices holds hash codes, so each one is resolved through relatedVertices, and
		/// hashes with no entry are skipped. With soft selection, the colour blends from blue at
		/// weight 0 to red at weight 1, so a weight of 0.5 gives an even mix.
		/// </summary>
		public static void DrawVertex() {
			var relatedVertices = Controller.GDMesh.relatedVertices;

			GDMesh.Vertex vert;
			foreach (var selectedVert in Controller.selection.selectedVertices) {
				if (relatedVertices.ContainsKey(selectedVert)) {
					vert = relatedVertices[selectedVert].vert;
					if (!gui.useSoftSelection) {
						Handles.color = Color.red;
					} else {
						Handles.color = Color.Lerp(Color.blue, Color.red, vert.Traits.selectionWeight);
					}

					pos = Controller.transform.TransformPoint(vert.Traits.position);
					// The vertex hash code doubles as the handle's control ID.
					Handles.DotCap(selectedVert, pos, Quaternion.identity, HandleUtility.GetHandleSize(pos) * 0.03f);
				}

			}
			// Turns off the manager's triangle and element drawing so no triangle-mode highlight
			// stays visible while vertices are shown.
			Manager.drawTriangles = false;
			Manager.drawElements = false;
		}

		/// <summary>
		/// Returns the mesh vertex index of the hit triangle's corner that lies nearest the hit
		/// point, and its GDMesh vertex through v, or -1. This relies on face i in GDMesh lining up
		/// with triangle i in mesh.triangles.
		/// </summary>
		public static int getNearestVertex(RaycastHit hit, out Vertex v) {
			nearest = -1;
			v = null;
			if (hit.triangleIndex < Controller.GDMesh.Faces.Count) {
				f = Controller.GDMesh.faces[hit.triangleIndex];
				vec1 = Controller.mesh.vertices[Controller.mesh.triangles[(hit.triangleIndex * 3) + 0]];
				vec2 = Controller.mesh.vertices[Controller.mesh.triangles[(hit.triangleIndex * 3) + 1]];
				vec3 = Controller.mesh.vertices[Controller.mesh.triangles[(hit.triangleIndex * 3) + 2]];
				// The hit point is converted to local space because mesh.vertices are stored in
				// local coordinates.
				distance1 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec1);
				distance2 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec2);
				distance3 = Vector3.Distance(Controller.transform.InverseTransformPoint(hit.point), vec3);
				if (f.Vertices != null) {
					// v defaults to the first corner, so on a tie for the smallest distance (for
					// example 1, 1 and 2) no strict comparison matches. In that case the result is
					// -1 while v still holds Vertices[0].
					v = f.Vertices[0];
					if (distance1 < distance2 && distance1 < distance3) {
						nearest = Controller.mesh.triangles[(hit.triangleIndex * 3) + 0];
						v = f.Vertices[0];
					} else if (distance2 < distance1 && distance2 < distance3) {
						nearest = Controller.mesh.triangles[(hit.triangleIndex * 3) + 1];
						v = f.Vertices[1];
					} else if (distance3 < distance1 && distance3 < distance2) {
						nearest = Controller.mesh.triangles[(hit.triangleIndex * 3) + 2];
						v = f.Vertices[2];
					}
				}
			}
			return nearest;
		}

		public static void SelectTriangles() {
			currentControl = GUIUtility.GetControlID(FocusType.Passive);
			HandleUtility.AddDefaultControl(currentControl);

			// Triangle selection acts only on MouseDown; hover highlighting is done separately in
			// HighlightTriangle.
			if (Event.current.type == EventType.MouseDown) {
				if (!Manager.drawFlipped) {
					if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
						// Caches the triangle array so SelectTriangle can read each triangle's
						// three vertex indices at index*3.
						tempTris = Controller.mesh.triangles;
						OverMesh = true;
						Undo.RegisterSceneUndo("Triangle Selection Changed");
						Controller.UpdateBuffer();

						SelectTriangle(hit.triangleIndex);
						UpdateCenter();
						// Rebuilds the preview mesh at once so the new selection shows without
						// waiting for DrawTriangles.
						previewMesh.vertices = Controller.mesh.vertices;
						previewMesh.triangles = highlightTris.ToArray();

					}
				} else {
					// With flipped faces drawn, the ray is tried first against the normal mesh.
					// Only on a miss is the collider switched to the flipped mesh for a second
					// try, and the collider keeps that mesh afterwards.
					Controller.referencedCollider.sharedMesh = Controller.mesh;
					if (!Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
						Controller.referencedCollider.sharedMesh = Manager.flippedMesh;
						if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
							tempTris = Controller.mesh.triangles;
							OverMesh = true;
							Undo.RegisterSceneUndo("Triangle Selection Changed");
							Controller.UpdateBuffer();

							SelectTriangle(hit.triangleIndex);
							UpdateCenter();
							previewMesh.vertices = Controller.mesh.vertices;
							previewMesh.triangles = highlightTris.ToArray();

						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same modifier rules as SelectVertex, applied to triangle indices and, when
		/// useQuads is on, to the quad partner as well (quadMatch, -1 when there is none).
		/// highlightTris gets the three vertex indices of each selected triangle, copied from
		/// tempTris.
		/// </summary>
		public static void SelectTriangle(int index) {
			var other = Controller.GDMesh.faces[index].quadMatch;

			

				// If we are holding shift, we keep the current selection
				if (isShift && isControl) {

					if (!Controller.selection.selectedTriangles.Contains(index)) {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Add(index);
							if (Controller.useQuads) {
								if (other != -1 && !Controller.selection.selectedTriangles.Contains(other)) {
									Controller.selection.selectedTriangles.Add(other);
								}
							}
						}
						lock (highlightLocker) {
							highlightTris.Add(tempTris[index * 3]);
							highlightTris.Add(tempTris[index * 3 + 1]);
							highlightTris.Add(tempTris[index * 3 + 2]);
							if (Controller.useQuads) {
								// The partner's triple is copied only when its three entries lie
								// inside tempTris.
								if (other != -1 && tempTris.Length > (other * 3 + 2)) {
									highlightTris.Add(tempTris[other * 3]);
									highlightTris.Add(tempTris[other * 3 + 1]);
									highlightTris.Add(tempTris[other * 3 + 2]);
								}
							}
						}


					}
				} else if (isShift) {

					if (!Controller.selection.selectedTriangles.Contains(index)) {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Add(index);
							if (Controller.useQuads) {
								if (other != -1 && !Controller.selection.selectedTriangles.Contains(other)) {
									Controller.selection.selectedTriangles.Add(other);
								}
							}
						}
						lock (highlightLocker) {
							highlightTris.Add(tempTris[index * 3]);
							highlightTris.Add(tempTris[index * 3 + 1]);
							highlightTris.Add(tempTris[index * 3 + 2]);
							if (Controller.useQuads) {
								if (other != -1 && tempTris.Length > (other * 3 + 2)) {

									highlightTris.Add(tempTris[other * 3]);
									highlightTris.Add(tempTris[other * 3 + 1]);
									highlightTris.Add(tempTris[other * 3 + 2]);
								}
							}
						}
					} else {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Remove(index);
							if (Controller.useQuads) {
								Controller.selection.selectedTriangles.Remove(other);
							}
						}
						int j;
						// Looks for the triple that matches this triangle's indices exactly and in
						// order. Three RemoveAt calls at the same position j remove entries j, j+1
						// and j+2, because each removal shifts the rest of the list down.
						for (j = 0; j < highlightTris.Count; j += 3) {
							if (highlightTris[j] == tempTris[index * 3] && highlightTris[j + 1] == tempTris[index * 3 + 1] && highlightTris[j + 2] == tempTris[index * 3 + 2]) {
								lock (highlightLocker) {
									highlightTris.RemoveAt(j);
									highlightTris.RemoveAt(j);
									highlightTris.RemoveAt(j);
								}
								break;
							}
						}
						if (Controller.useQuads) {
							int i;
							// Removes the partner's triple the same way, stopping at the first
							// match.
							for (i = 0; i < highlightTris.Count; i += 3) {
								if (other != -1 && tempTris.Length > (other * 3 + 2)) {
									if (highlightTris[i] == tempTris[other * 3] && highlightTris[i + 1] == tempTris[other * 3 + 1] && highlightTris[i + 2] == tempTris[other * 3 + 2]) {
										lock (highlightLocker) {
											highlightTris.RemoveAt(i);
											highlightTris.RemoveAt(i);
											highlightTris.RemoveAt(i);
										}
										break;

									}
								}
							}
						}



					}
				} else if (isControl) {
					// Control only deselects; the triangle and its partner are removed from the
					// set and their triples from the highlight list.
					if (Controller.selection.selectedTriangles.Contains(index)) {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Remove(index);
							if (Controller.useQuads) {
								Controller.selection.selectedTriangles.Remove(other);
							}
						}
						int i;
						for (i = 0; i < highlightTris.Count; i += 3) {
							if (highlightTris[i] == tempTris[index * 3] && highlightTris[i + 1] == tempTris[index * 3 + 1] && highlightTris[i + 2] == tempTris[index * 3 + 2]) {
								lock (highlightLocker) {
									highlightTris.RemoveAt(i);
									highlightTris.RemoveAt(i);
									highlightTris.RemoveAt(i);
								}
								break;
							}
						}
						if (Controller.useQuads) {
							int j;
							for (j = 0; j < highlightTris.Count; j += 3) {
								if (other != -1 && tempTris.Length > (other * 3 + 2)) {
									if (highlightTris[j] == tempTris[other * 3] && highlightTris[j + 1] == tempTris[other * 3 + 1] && highlightTris[j + 2] == tempTris[other * 3 + 2]) {
										lock (highlightLocker) {
											highlightTris.RemoveAt(j);
											highlightTris.RemoveAt(j);
											highlightTris.RemoveAt(j);
										}
										break;

									}
								}
							}
						}
					}
				} else {
					// If we are dragging, we don't want to clear, otherwise, we do
					if (!isDragSelection) {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Clear();
						}
						lock (highlightLocker) {
							highlightTris.Clear();
						}
					}
					if (!Controller.selection.selectedTriangles.Contains(index)) {
						lock (trianglesLocker) {
							Controller.selection.selectedTriangles.Add(index);
							if (Controller.useQuads) {
								if (other != -1) {
									Controller.selection.selectedTriangles.Add(other);
								}
							}
						}
						lock (highlightLocker) {
							highlightTris.Add(tempTris[index * 3]);
							highlightTris.Add(tempTris[index * 3 + 1]);
							highlightTris.Add(tempTris[index * 3 + 2]);
							if (Controller.useQuads) {
								if (other != -1 && tempTris.Length > (other * 3 + 2)) {
									highlightTris.Add(tempTris[other * 3]);
									highlightTris.Add(tempTris[other * 3 + 1]);
									highlightTris.Add(tempTris[other * 3 + 2]);
								}
							}
						}
					}
				}
		}

		/// <summary>
		/// Hover version of triangle highlighting. It uses the same flipped-mesh fallback raycast
		/// as SelectTriangles and also highlights the quad partner when useQuads is on.
		/// </summary>
		public static void HighlightTriangle() {
			currentControl = GUIUtility.GetControlID(FocusType.Passive);
			HandleUtility.AddDefaultControl(currentControl);

			if (!Manager.drawFlipped) {
				if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {

					HighlightTriangle(hit.triangleIndex);

					if (Controller.useQuads) {
						var quadPartner = Controller.GDMesh.Faces[hit.triangleIndex].quadMatch;
						if (quadPartner != -1) {
							HighlightTriangle(quadPartner);

						}
					}
				}
			} else {
				Controller.referencedCollider.sharedMesh = Controller.mesh;
				if (!Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
					Controller.referencedCollider.sharedMesh = Manager.flippedMesh;
					if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {

						HighlightTriangle(hit.triangleIndex);

						if (Controller.useQuads) {
							var quadPartner = Controller.GDMesh.Faces[hit.triangleIndex].quadMatch;
							if (quadPartner != -1) {
								HighlightTriangle(quadPartner);

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the world positions of the face's vertices and draws them as a translucent
		/// green triangle. Each position comes from the first mesh vertex index that
		/// relatedVertices lists for the vertex hash. An out-of-range index leaves the list empty,
		/// and an empty array is passed to the draw call.
		/// </summary>
		public static void HighlightTriangle(int index) {


			if (vertices == null)
				vertices = new List<Vector3>(); else
				vertices.Clear();

			if (index < Controller.GDMesh.Faces.Count) {
				var face = Controller.GDMesh.Faces[index];
				if (face.Vertices != null) {
					foreach (var vert in face.Vertices) {
						vertices.Add(Controller.referencedGO.transform.TransformPoint(
							Controller.mesh.vertices[Controller.GDMesh.relatedVertices[vert.Traits.hashCode][0]]
							));
					}
				}
			}

			c = new Color(0f, 1f, 0, 0.6f);
			GLDrawUtility.DrawTriangle(c, c, c, vertices.ToArray());
		}

		public static void DrawTriangles() {


			// Nothing is pushed to the manager while the controller is locked.
			if (!Controller.locked) {

				c = new Color(1f, 0f, 0f, 0.6f);
				// The material is created once, and its colours are set only at creation.
				if (TriHighlight == null) {
					TriHighlight = new Material(Shader.Find("GameDraw/Highlight"));
					TriHighlight.color = c;
					TriHighlight.SetColor("_Color", c);
					TriHighlight.SetColor("_Emission", c);
					TriHighlight.SetColor("_Ambient", c);
				}

				// Clearing first avoids assigning new vertices while the old triangles still refer
				// to indices that may no longer exist.
				previewMesh.Clear();
				previewMesh.vertices = Controller.mesh.vertices;
				previewMesh.triangles = highlightTris.ToArray();

				

				// The manager draws previewMesh with this material and matrix once drawTriangles
				// is set.
				GDManager.manager = GDManager.forceGetManager();
				GDManager.manager.aMesh = previewMesh;
				GDManager.manager.mat = TriHighlight;
				GDManager.manager.matrix = GLDrawUtility.matrix;
				GDManager.manager.drawTriangles = true;
				GDManager.manager.drawElements = false;



			}
		}
		#endregion

		#region DrawQuadWireframe
		/// <summary>
		/// Draws the outline of each quad formed by two paired triangles. The edges the two
		/// triangles share, which form the diagonal, are left out.
		/// </summary>
		public static void DrawQuadWireframe() {

			GL.PushMatrix();
			if (quadMat == null) {
				// Built once from inline shader source. Offset 0, -1 pulls the lines slightly
				// toward the camera so they are not hidden by the faces beneath them.
				quadMat = new Material("Shader \"Lines/Colored Blended\" {\r\n\r\n   Properties {\r\n        _Color (\"Main Color\", Color) = (1,1,1,1)\r\n        _Emission (\"Emmisive Color\", Color) = (1,1,1,1)\r\n        _Ambient (\"Ambient Color\", Color) = (1,1,1,1)\r\n    }\r\n    SubShader {\r\n        Tags { \"RenderType\"=\"Opaque\"  \"Queue\"=\"Geometry+300\" }\r\n        Pass {\r\n\r\n            Material {\r\n                Diffuse [_Color]\r\n                Ambient [_Ambient]\r\n                 Emission [_Emission]\r\n            }\r\n            Lighting On\r\n            ZWrite On\r\n            ZTest LEqual\r\n            Cull Off\r\n Offset 0, -1 \r\n              BindChannels {\r\n                Bind \"vertex\", vertex Bind \"color\", color\r\n            }\r\n            Fog { Mode Off }\r\n        \r\n        }\r\n    }\r\n}");
				quadMat.color = new Color(0f, 0f, 0.5f, 0.5f);
				quadMat.SetColor("_Color", quadMat.color);
				quadMat.SetColor("_Emission", quadMat.color);
				quadMat.SetColor("_Ambient", quadMat.color);
			}


			quadMat.SetPass(0);
			// Traits.pos is in local space, so the object's localToWorld matrix is applied to the
			// GL stack instead of transforming each point.
			GL.MultMatrix(Controller.referencedGO.transform.localToWorldMatrix);
			GL.Begin(GL.LINES);
			var faces = Controller.GDMesh.faces;
			// Marks both triangles of a pair as done when the first is reached, so each quad is
			// drawn once.
			var done = new List<int>(faces.Count);
			int i = 0;
			foreach (var face in faces) {
				if (face.quadMatch != -1 && !done.Contains(i)) {
					done.Add(i);
					done.Add(face.quadMatch);
					foreach (var edge in face.edges) {
						// An edge shared with the partner is the internal diagonal and is skipped.
						// Only edges unique to each triangle are drawn.
						if (!faces[face.quadMatch].edges.Contains(edge)) {
							GL.Vertex(edge.Vertex0.Traits.pos);
							GL.Vertex(edge.Vertex1.Traits.pos);
						}
					}
					foreach (var edge in faces[face.quadMatch].edges) {
						if (!face.edges.Contains(edge)) {
							GL.Vertex(edge.Vertex0.Traits.pos);
							GL.Vertex(edge.Vertex1.Traits.pos);
						}
					}
				}
				i++;
			}
			GL.End();
			GL.PopMatrix();
			// Resets GL state after raw GL drawing so that later rendering is not affected.
			GL.InvalidateState();
		}
		#endregion

		#region EDGES
		public static void SelectEdges() {
			currentControl = GUIUtility.GetControlID(FocusType.Passive);
			HandleUtility.AddDefaultControl(currentControl);
			// Edge selection happens only when a MouseDown ray actually hits the collider.
			if (Event.current.type == EventType.MouseDown &&
					Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
				OverMesh = true;
				Undo.RegisterSceneUndo("Edge Selection Changed");

				Controller.UpdateBuffer();
				// nearest is -1 when no edge qualifies, and the selection then stays unchanged.
				nearest = getNearestEdge(hit);
				if (nearest != -1) {
					SelectEdge(nearest);
					UpdateCenter();
				}
			}
		}

		/// <summary>
		/// Shift+Control adds, Shift toggles and Control removes. A plain click clears and adds,
		/// except during a drag selection, where clicking an edge that is already selected removes
		/// it.
		/// </summary>
		public static void SelectEdge(int index) {

			if (isShift && isControl) {
				if (!Controller.selection.selectedEdges.Contains(index)) {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Add(index);
					}
				}
			} else if (isShift) {

				if (!Controller.selection.selectedEdges.Contains(index)) {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Add(index);
					}
				} else {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Remove(index);
					}
				}
			} else if (isControl) {
				if (Controller.selection.selectedEdges.Contains(index)) {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Remove(index);
					}
				}
			} else {
				// If we are dragging, we don't want to clear, otherwise, we do
				if (!isDragSelection) {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Clear();
					}
				}
				if (!Controller.selection.selectedEdges.Contains(index)) {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Add(index);
					}
				} else {
					lock (edgeLocker) {
						Controller.selection.selectedEdges.Remove(index);
					}
				}
			}
		}

		public static void HighlightEdge() {
			currentControl = GUIUtility.GetControlID(FocusType.Passive);
			HandleUtility.AddDefaultControl(currentControl);
			if (Controller.referencedCollider.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit, float.PositiveInfinity)) {
				HighlightEdge(getNearestEdge(hit));
			}
		}

		/// <summary>
		/// Draws the edge at index as a green GL line between its two endpoints in world space; -1
		/// draws nothing.
		/// </summary>
		public static void HighlightEdge(int index) {
			if (index != -1) {

				// An index past the last edge means the edge data is stale, so the mesh is
				// rebuilt and the selection cleared before indexing.
				if (index >= Controller.GDMesh.edges.Count) {
					Controller.built = false;
					Controller.selection.Clear();
					Controller.CheckAndBuild(false);
				}


				// After the rebuild the index is used without checking it again against the new
				// edge count.
				edge = Controller.GDMesh.Edges[index];

				GL.PushMatrix();
				if (edgeHighlightMat == null) {
					edgeHighlightMat = new Material(Shader.Find("GameDraw/Highlight"));
					edgeHighlightMat.color = Color.green;
					edgeHighlightMat.SetColor("_Color", Color.green);
					edgeHighlightMat.SetColor("_Emission", Color.green);
					edgeHighlightMat.SetColor("_Ambient", Color.green);
				}
				edgeHighlightMat.SetPass(0);
				GL.Begin(GL.LINES);
				// Each endpoint is taken from the first mesh vertex index that relatedVertices
				// lists for the vertex hash, then moved into world space, because no object matrix
				// is applied to the GL stack here.
				edgeEnd = Controller.referencedGO.transform.TransformPoint(
					Controller.mesh.vertices[
						Controller.GDMesh.relatedVertices[edge.Vertex0.Traits.hashCode][0]]);
				GL.Vertex3(edgeEnd.x, edgeEnd.y, edgeEnd.z);
				edgeEnd = Controller.referencedGO.transform.TransformPoint(
					Controller.mesh.vertices[
						Controller.GDMesh.relatedVertices[edge.Vertex1.Traits.hashCode][0]]);
				GL.Vertex3(edgeEnd.x, edgeEnd.y, edgeEnd.z);
				GL.End();
				GL.PopMatrix();
				GL.InvalidateState();
			}
		}
		#endregion
	}
}
