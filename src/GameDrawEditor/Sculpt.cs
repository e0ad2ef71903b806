/*
 * Deforms a mesh's vertices around a point for editor sculpting strokes. DeformMesh copies the
 * vertices and averages the normals of vertices in range, weighted by linear falloff. It then
 * moves each vertex in range along that normal by a falloff chosen by mode, or by the drag from
 * startPos to endPos in the two move modes, and writes the result back to controller.mesh. Stroke
 * settings live in private fields, so the falloff dispatch, FreeMoveDelta and the slice workers
 * all read the same state.
 */
using UnityEngine;
using UnityEditor;
using GameDraw;
using System;
using System.Collections.Generic;
using System.Linq;
namespace GameDrawEditor {
	public class Sculpt
	{	
		/// <summary>
		/// Gauss, Linear, Needle and Brush pick the curve for a push along the average normal;
		/// FreeMove and RelativeMove shift vertices by the drag instead.
		/// </summary>
		public enum FallOff {Gauss,Linear,Needle,Brush,FreeMove,RelativeMove};
		
		public float radius=1f;		
		public Texture2D brush;
		
		public float pull=5f;		
		public bool autoSubdivide = false;
		public bool centricSubdivision = true;
		public float maxTriangleSize=1f;
		/// <summary>
		/// Holds the third index-buffer position (i + 2) of each triangle larger than
		/// maxTriangleSize from the latest scan; cleared on every DeformMesh call while
		/// autoSubdivide is on.
		/// </summary>
		public List<int> markSubdivision = new List<int>();
		public float subdividePeriod = 0.5f;
		public DateTime lastSubdivision;
		
		public float savePeriod = 5f;
		public DateTime lastSave;
		
		/// <summary>
		/// Drag endpoints in mesh space for the move modes; an unselected stroke sets startPos to
		/// endPos, so the next call moves only by newly added motion.
		/// </summary>
		public Vector3 startPos = Vector3.zero;
		public Vector3 endPos = Vector3.zero;
		public static float LinearFalloff(float distance,float inRadius)
		{
			// Distance 0.5 with radius 1 gives 0.5; distance 2 clamps to 0.
			return Mathf.Clamp01(1.0f - distance / inRadius);
		}
		public static float GaussFalloff (float distance, float inRadius) {
			// At distance 0 this is 360^-0.01, about 0.94, and at distance equal to inRadius about
			// 0.0026, so vertices near the rim barely move.
			return Mathf.Clamp01 (Mathf.Pow (360, -Mathf.Pow (distance / inRadius, 2.5f) - 0.01f));
		}
		/// <summary>
		/// A 64-pixel brush with radius 2 gives ratio 16, so an x offset of 1 reads column 48;
		/// darker pixels push harder, and with no texture it uses the Gauss curve.
		/// </summary>
		public static float TextureFalloff (float distance, float inRadius, Vector3 offset, Texture2D brushTexture) {
			if(brushTexture != null) {
				int ox = brushTexture.width/2;
				int oy = brushTexture.height/2;
				if(distance < inRadius) {
					float ratio = (brushTexture.width/2.0f)/inRadius;
					float bcolor = brushTexture.GetPixel (ox+(int)(offset.x*ratio), oy+(int)(offset.z*ratio)).grayscale;
					
					return Mathf.Clamp01(1.0f  - bcolor);
				}
				else {
					return 0.0f;
				}
			}
			return  Mathf.Clamp01 (Mathf.Pow (360, -Mathf.Pow (distance / inRadius, 2.5f) - 0.01f));
		}
		/// <summary>
		/// The rectangle is the brush size times inRadius, centred on the cursor; with a 32-pixel
		/// brush and inRadius 2 it is 64 pixels wide, and a vertex 10 pixels from its left edge
		/// reads texel 5.
		/// </summary>
		public float BrushFalloff(Texture2D brush, Vector3 cp, Vector3 vertex, float inRadius, Transform tr) {
			Vector3 vs = SceneView.currentDrawingSceneView.camera.WorldToScreenPoint(tr.TransformPoint(vertex));
			// Flips y about the pixel height to match WorldToScreenPoint's bottom-up origin.
			cp.y = SceneView.currentDrawingSceneView.camera.pixelHeight - cp.y;
			Rect brect = new Rect(cp.x-brush.width/2*inRadius, cp.y-brush.height/2*inRadius,brush.width*inRadius,brush.height*inRadius);
			Vector3 result = Vector3.zero;
			if(brect.Contains(vs)) {
				result = new Vector3((vs.x-brect.x)/inRadius,(vs.y-brect.y)/inRadius,0.0f);
			}
				float brushDelta = 1f - brush.GetPixel((int)result.x, (int)result.y).grayscale;
			return brushDelta;
		}
		public static float NeedleFalloff (float distance, float inRadius) {
			// Gives 1 at the centre, 0.75 at half the radius and 0 at the rim; callers pass only
			// distances within the radius.
			return -(distance * distance) / (inRadius * inRadius) + 1.0f;
		}
		/// <summary>
		/// Repeats DeformMesh's displacement step for indices start up to end, exclusive, reading
		/// stroke fields that must already be set.
		/// </summary>
		void DeformVertices(object slice) {
			GDEditor.ThreadData data = slice as GDEditor.ThreadData;
			
			for (int i = data.start; i < data.end; i++) {
				float sqrMagnitude = (vertices[i] - this.pos).sqrMagnitude;
				if (sqrMagnitude <= this.sqrRadius) {
					float distance = Mathf.Sqrt (sqrMagnitude);
					float falloff;
					switch (this.fallOff) {
					case FallOff.Gauss:
						falloff = GaussFalloff (distance, this.inRadius);
						break;
					case FallOff.Needle:
						falloff = NeedleFalloff (distance, this.inRadius);
						break;
					case FallOff.Brush:
						falloff = BrushFalloff (this.tex, this.screenPos, vertices [i], this.inRadius, this.tr);
						break;
					default:
						falloff = LinearFalloff (distance, this.inRadius);
						break;
					}
					if (this.fallOff != FallOff.FreeMove && this.fallOff != FallOff.RelativeMove) {
						vertices[i] += this.averageNormal * falloff * this.power;
					} else {
						if (this.fallOff == FallOff.RelativeMove) {
							if (this.startPos != this.endPos) {
								vertices [i] += (this.endPos - this.startPos) * this.power;
							}
						} else {
							if (this.startPos != this.endPos) {
								vertices [i] += FreeMoveDelta () * this.power;
							}
						}
					}
				}
			}				
		}
		/// <summary>
		/// The drag from startPos to endPos as the mouse moved it across the screen, taken back into
		/// mesh space at startPos's depth, so FreeMove shifts vertices parallel to the view.
		/// </summary>
		Vector3 FreeMoveDelta () {
			Camera cam = SceneView.currentDrawingSceneView.camera;
			Vector3 end = cam.WorldToScreenPoint (this.tr.TransformPoint (this.endPos));
			end.z = cam.WorldToScreenPoint (this.tr.TransformPoint (this.startPos)).z;
			return this.tr.InverseTransformPoint (cam.ScreenToWorldPoint (end)) - this.startPos;
		}
		/// <summary>
		/// Adds into averageNormal without resetting or normalizing it, so the caller zeroes it
		/// before the slices and normalizes after.
		/// </summary>
		void CalculateAverageNormal(object slice) {
			GDEditor.ThreadData data = slice as GDEditor.ThreadData;
				
			for (int i = data.start; i < data.end; i++) {
				float sqrMagnitude = (vertices[i] - this.pos).sqrMagnitude;
				
				if (sqrMagnitude <= this.sqrRadius) {
					float distance = Mathf.Sqrt (sqrMagnitude);
					float falloff = LinearFalloff (distance, this.inRadius);

					this.averageNormal += falloff * this.normals [i];
				}
			}
		}
		private Vector3[] vertices;
		private Vector3[] newVertices;
		private int[] triangles;
		private Vector3[] normals;
		private Vector3 averageNormal;
		private float sqrRadius;
		private float sqrMagnitude;
		private Vector3 pos;
		private float distance;
		private float inRadius;
		private float falloff;
		private Texture2D tex;
		private Vector3 screenPos;
		private Transform tr;
		private float power;
		public FallOff fallOff = FallOff.Gauss;
		public Mesh unappliedMesh;
		/// <summary>
		/// position is compared with raw vertices, so it must be in the mesh's local space;
		/// selection indices must be valid; a null mesh returns null unchanged.
		/// </summary>
		public Mesh DeformMesh (GDController controller, Vector3 position, float power, float inRadius, Vector3 screenPos, Transform tr, Texture2D tex = null, List<int> selection = null) {
			this.pos = position;
			this.tex = tex;
			this.screenPos = screenPos;
			this.tr = tr;
			this.power = power;
			if (controller.mesh != null) {
				this.vertices = controller.mesh.vertices;
				this.newVertices = new Vector3 [this.vertices.Length];

				if ((DateTime.Now - lastSave).Seconds > savePeriod) {
					lastSave = DateTime.Now;
				}
				if (autoSubdivide) {
					this.triangles = controller.mesh.triangles;
					if (markSubdivision == null) {
						markSubdivision = new List<int> ();
						lastSubdivision = DateTime.Now; 
					} else {
						markSubdivision.Clear();
					}
					if ((DateTime.Now - lastSubdivision).Seconds > subdividePeriod) {
						float triangleSize = 0f;
						for (int i = 0; i < triangles.Length-2; i+=3) {
							triangleSize = MeshUtil.triangleSize (controller.mesh.vertices [triangles [i]],
                                                                  controller.mesh.vertices [triangles [i + 1]],
                                                                  controller.mesh.vertices [triangles [i + 2]]);
							if (triangleSize > maxTriangleSize) {
									markSubdivision.Add (i + 2);
							}
						}
						lastSubdivision = DateTime.Now;
					}
				}
					this.inRadius = inRadius;
				this.normals = controller.mesh.normals;
				this.sqrRadius = inRadius * inRadius;
				this.averageNormal = Vector3.zero;
				// If no vertex is in range the sum stays zero and normalizes to zero, so the
				// normal-based modes move nothing.
				for (int i = 0; i < vertices.Length; i++) {
					this.sqrMagnitude = (vertices [i] - position).sqrMagnitude;
					if (this.sqrMagnitude <= this.sqrRadius) {
						this.distance = Mathf.Sqrt (this.sqrMagnitude);
						this.falloff = LinearFalloff (this.distance, this.inRadius);
						this.averageNormal += this.falloff * this.normals [i];
					}
				}
				this.averageNormal=this.averageNormal.normalized;
				if (selection == null || selection.Count == 0) {
					for (int j = 0; j < this.vertices.Length; j++) {
						this.sqrMagnitude = (this.vertices [j] - position).sqrMagnitude;
						if (this.sqrMagnitude <= this.sqrRadius) {
							this.distance = Mathf.Sqrt (this.sqrMagnitude);
							switch (this.fallOff) {
							case FallOff.Gauss:
								this.falloff = GaussFalloff (this.distance, this.inRadius);
								break;
							case FallOff.Needle:
								this.falloff = NeedleFalloff (this.distance, this.inRadius);
								break;
							case FallOff.Brush:
								this.falloff = BrushFalloff (this.tex, this.screenPos, this.vertices [j], this.inRadius, this.tr);
								break;
							default:
								this.falloff = LinearFalloff (this.distance, this.inRadius);
								break;
							}
							// Example: Linear, power 0.1, a vertex at half the radius has falloff
							// 0.5 and moves 0.05. RelativeMove adds drag times power to each
							// vertex in range with no falloff.
							if (this.fallOff != FallOff.FreeMove && this.fallOff != FallOff.RelativeMove) {
								this.vertices [j] += this.averageNormal * this.falloff * this.power;
							} else {
								if (this.fallOff == FallOff.RelativeMove) {
									if (this.startPos != this.endPos) {
										this.vertices [j] += (this.endPos - this.startPos) * this.power;
									}
								} else {
									if (this.startPos != this.endPos) {
										this.vertices [j] += FreeMoveDelta () * this.power;
									}
								}
							}
						}
					}
					// A repeat call with no new motion finds startPos equal to endPos and leaves
					// the move modes idle.
					startPos = endPos;
				} else {
					
					// With a selection every mode pushes along the normal; FreeMove and
					// RelativeMove take the linear curve.
					for (int s = 0; s < selection.Count; s++) {
						this.sqrMagnitude = (vertices [selection [s]] - position).sqrMagnitude;
						
						if (this.sqrMagnitude <= this.sqrRadius) { 
							this.distance = Mathf.Sqrt (this.sqrMagnitude);
							this.falloff = LinearFalloff (this.distance, this.inRadius);
							
							this.averageNormal += this.falloff * this.normals [selection [s]];
						}
					}
					this.averageNormal=this.averageNormal.normalized;
					for (int s = 0; s < selection.Count; s++) {
						this.sqrMagnitude = (this.vertices [selection [s]] - position).sqrMagnitude;
						
						if (this.sqrMagnitude <= this.sqrRadius) { 
							this.distance = Mathf.Sqrt (this.sqrMagnitude);
							switch (this.fallOff) {
							case FallOff.Gauss:
								this.falloff = GaussFalloff (this.distance, this.inRadius);
								break;
							case FallOff.Needle:
								this.falloff = NeedleFalloff (this.distance, this.inRadius);
								break;
							case FallOff.Brush:
								this.falloff = BrushFalloff (this.tex, this.screenPos, this.vertices [selection [s]], this.inRadius, this.tr);
								break;
							default:
								this.falloff = LinearFalloff (this.distance, this.inRadius);
								break;
							}
							
							this.vertices [selection [s]] += this.averageNormal * this.falloff * this.power;
						}
					}
					
				}
				// mesh.vertices returns a copy, so writing the array back is what updates the
				// mesh; normals are not recomputed.
				controller.mesh.vertices = this.vertices;
				controller.mesh.RecalculateBounds ();
			}
			return controller.mesh;
		}
		public void ApplyMeshCollider(MeshCollider collider, Mesh newMesh) {
			// Nulling sharedMesh first makes the assignment a change even if newMesh is already
			// held; unappliedMesh is cleared either way.
			if(unappliedMesh != null && collider != null) {
				collider.sharedMesh = null;
				collider.sharedMesh = newMesh;
			}
			unappliedMesh = null;
		}
	}
}
