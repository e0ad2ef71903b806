/*
 * For a vertex selection, six buttons cast a ray from each selected vertex along one world axis
 * and move the vertex to a chosen hit. The moved positions are then written into the controller's
 * mesh, renderer or filter, and collider. controller.locked is raised around both the GUI and the
 * snap.
 */
using UnityEngine;
using System.Collections.Generic;
using GameDraw;

namespace GameDrawEditor
{
	public class VertexProjection {
		
		public static void drawVertexProjectionGUI(GDController controller)
		{
			controller.locked = true;
			
			if(controller.selection.selectionType == MeshSelection.SelectionType.vertices) {
				
				GUILayout.Label("Vertex Projection (using Raycast)");
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("Right (+X)", GUILayout.Width(125)))
					SnapToMesh(Vector3.right, controller);
				if(GUILayout.Button("left (-X)"))
					SnapToMesh(Vector3.left, controller);
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("Up (+Y)", GUILayout.Width(125)))
					SnapToMesh(Vector3.up, controller);
				if(GUILayout.Button("Down (-Y)"))
					SnapToMesh(Vector3.down, controller);
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("Forward (+Z)", GUILayout.Width(125)))
					SnapToMesh(Vector3.forward, controller);
				if(GUILayout.Button("Backward (-Z)"))
					SnapToMesh(Vector3.back, controller);
				GUILayout.EndHorizontal();
			}
			
			controller.locked = false;

		}
		
		public static void SnapToMesh(Vector3 direction, GDController controller)
		{
			controller.locked = true;
			
			// Layer 2 is Unity's Ignore Raycast layer, so the manager's own collider is left out
			// of the default raycast mask; it is reset to 0 at the end.
			GDManager.getManager().gameObject.layer = 2;
			
			// The scene undo is registered before any vertex moves, so one undo restores the whole
			// projection.
			UnityEditor.Undo.RegisterSceneUndo("Project Vertices");
			UnityEditor.EditorUtility.SetDirty(GDManager.getManager());
			
			controller.UpdateBuffer();
			
			// A copy of the vertex array is edited and assigned back once after the loop.
			List<Vector3> verts = new List<Vector3>(controller.mesh.vertices);
			
			// Each selected index maps through relatedVertices to a shared vertex whose position
			// is in the object's local space, so it is transformed to world space for the ray.
			foreach(int i in controller.selection.selectedVertices) {
				GDMesh.Vertex v = controller.GDMesh.relatedVertices[i].vert;
				
				RaycastHit[] hits;
				hits = UnityEngine.Physics.RaycastAll(new Ray(controller.transform.TransformPoint(v.Traits.position), direction));
				// RaycastAll gives no order guarantee, so the hits are sorted nearest first.
				System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
				
				// Hits on an object named GameDrawManager or on the edited object are rejected for
				// the first two hits; if both are rejected, a third hit is taken as it is.
				if(hits.Length > 0) {
					RaycastHit hit = hits[0];
					bool doHit = false;
					
					if(hits[0].collider.gameObject.name != "GameDrawManager" && hits[0].collider.gameObject != controller.referencedGO) {
						hit = hits[0];
						doHit = true;
					} else {
						if(hits.Length >= 2) {
							if(hits[1].collider.gameObject.name != "GameDrawManager" && hits[1].collider.gameObject != controller.referencedGO) {
								hit = hits[1];
								doHit = true;
							} else {
								if(hits.Length >= 3) {
									hit = hits[2];
									doHit = true;
								}
							}
						}
					}
					
					if(doHit) {
						// The world hit point goes back to local space because mesh vertices are
						// stored locally.
						v.Traits.position = controller.transform.InverseTransformPoint(hit.point);
						// Every mesh index that shares this vertex gets the same position, so all
						// its duplicate entries move together.
						if(controller.GDMesh.relatedVertices[v.Traits.hashCode] != null)
							for(int j = 0; j < controller.GDMesh.relatedVertices[v.Traits.hashCode].buffer.Count; j++)
								verts[controller.GDMesh.relatedVertices[v.Traits.hashCode][j]] = v.Traits.position;
					}
				}
			}
			
			controller.mesh.vertices = verts.ToArray();
			
			if(controller.isSkinned)
				controller.referencedRenderer.sharedMesh = controller.mesh;
			else
				controller.referencedFilter.mesh = controller.mesh;
			
			controller.mesh.RecalculateBounds();
			
			// Clearing the collider's mesh before reassigning it makes the collider rebuild from
			// the changed vertices.
			controller.referencedCollider.sharedMesh = null;
			controller.referencedCollider.sharedMesh = controller.mesh;
			
			GDManager.getManager().gameObject.layer = 0;
			controller.locked = false;
		}
		
		
		
}
}
