/*
 * Editor menu commands that reduce draw calls for the selected objects, either by static batching
 * or by merging their meshes into the active GameObject. The combine commands collect each
 * selected object's whole hierarchy, hide the sources, write a new mesh onto the target, and then
 * drop the target from the manager's object and controller lists. CombineObjects keeps one submesh
 * per source submesh along with every material, while CombineObjectsUnity merges copies of the
 * meshes through Unity's CombineMeshes and re-centers the pivot.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;
using System.Linq;

using GameDraw;

namespace GameDrawEditor {
	public class OptimizeUtil {
		public static void BatchObjects( GameObject[] objs, GameObject root) {
			StaticBatchingUtility.Combine( objs, root );
		}

		/// <summary>
		/// With deep set, the selection is widened to every object in the selected hierarchies; the
		/// active object serves as the batching root.
		/// </summary>
		public static void BatchSelection(bool deep = false) {
			GameObject[] selection = Selection.gameObjects;
			if (deep)
				selection = EditorUtility.CollectDeepHierarchy(selection).OfType<GameObject>().ToArray();
			if (selection != null && selection.Length > 0)
				BatchObjects(selection, Selection.activeGameObject);
		}

		[MenuItem("GameDraw/Optimization/Batching/Batch selection", priority = 25)]
		public static void BatchMenuItem() {
			Undo.RegisterSceneUndo("Batch Selection");
			BatchSelection(false);
		}

		[MenuItem("GameDraw/Optimization/Batching/Batch selection(Deep)", priority = 26)]
		public static void BatchDeepMenuItem() {
			Undo.RegisterSceneUndo("Batch Deep Selection");
			BatchSelection(true);
		}

		[MenuItem("GameDraw/Optimization/Batching/Batch current GameObject", priority = 27)]
		public static void BatchCurrentMenuItem() {
			// Does nothing without an active object; otherwise batches that object's children
			// under it.
			if (Selection.activeGameObject != null) {
				Undo.RegisterSceneUndo("Batch (" + Selection.activeGameObject.name + ")");
				StaticBatchingUtility.Combine(Selection.activeGameObject);
			}
		}
		
		/// <summary>
		/// Rebuilds the target's mesh from every MeshFilter in the hierarchies of gos, expressed in
		/// the target's local space, and hides each source. Nothing changes when target is null or
		/// no objects are found.
		/// </summary>
		public static void CombineObjects(UnityEngine.Object[] gos,GameObject target,bool recursiv) {
			var objs = EditorUtility.CollectDeepHierarchy(gos);
			// Collects each source mesh name followed by an underscore, so the result is named
			// like A_B_Combined.
			string name = "";
			if(target!=null && objs != null && objs.Length >0) {
				List<MeshFilter> meshFilters = new List<MeshFilter>();
                List<Material> mats = new List<Material>();
				// vertexCount is the running number of vertices already appended, used to shift
				// each source's triangle indices.
				int vertexCount = 0,subMeshCount=0;
				// mesh
				List<Vector3> verts = new List<Vector3>();
				List<List<int>> submeshes = new List<List<int>>();
				List<Vector2> uvs = new List<Vector2>();

				foreach(var o in objs) {
					if(o is GameObject) {
						var go = o as GameObject;
						var mF = go.GetComponent<MeshFilter>();
						if(mF!=null && mF.sharedMesh!= null)
							meshFilters.Add(mF);
						else
							continue;
						name+=mF.sharedMesh.name+"_";
						// Materials are appended in source order, the same order as the submeshes,
						// so submesh i pairs with material i when each renderer has one material
						// per submesh.
						if(mF.GetComponent<Renderer>()!=null && mF.GetComponent<Renderer>().sharedMaterials.Length>0)
						    mats.AddRange(mF.GetComponent<Renderer>().sharedMaterials);
						for(int i = 0; i < mF.sharedMesh.vertexCount;i++) {
							// Moves each vertex from the source's local space to world space and
							// then into the target's local space, so the combined geometry stays
							// in place.
							verts.Add(target.transform.InverseTransformPoint( go.transform.TransformPoint(mF.sharedMesh.vertices[i])));
						}
						// Pads with zero UVs when a source has fewer UVs than vertices, keeping
						// UVs aligned with vertices: a 24-vertex mesh without UVs adds 24 zeros.
						if(mF.sharedMesh.uv.Length < mF.sharedMesh.vertexCount) {
							uvs.AddRange(new Vector2[mF.sharedMesh.vertexCount]);
						}else {
							uvs.AddRange(mF.sharedMesh.uv);	
						}
						for(int i = 0; i < mF.sharedMesh.subMeshCount; i++) {
							int [] array = mF.sharedMesh.GetTriangles(i);
							submeshes.Add(new List<int>());
							int c = submeshes.Count-1;
							for(int p = 0; p < array.Length;p+=3) {
								// Shifts indices past earlier sources: if the first mesh had 24
								// vertices, index 0 of the second becomes 24.
								submeshes[c].Add(array[p+0]+vertexCount);
								submeshes[c].Add(array[p+1]+vertexCount);
								submeshes[c].Add(array[p+2]+vertexCount);
							}
							subMeshCount++;
						}
						vertexCount+= mF.sharedMesh.vertexCount;
						// Hides the source so it isn't drawn twice once the combined mesh exists.
						go.active = false;// hides game object
					}
				}
				//update the mesh
				MeshFilter filter = target.GetComponent<MeshFilter>();
				if(filter == null) {
					filter = target.AddComponent<MeshFilter>();
				}
				MeshRenderer rend = target.GetComponent<MeshRenderer>();
				if(rend == null) {
					rend = target.AddComponent<MeshRenderer>();
				}
				filter.sharedMesh = new Mesh();
				filter.sharedMesh.name = name+"Combined";
				filter.sharedMesh.vertices = verts.ToArray();
				filter.sharedMesh.uv = uvs.ToArray();
				// The submesh count must be set before SetTriangles is called with those indices.
				filter.sharedMesh.subMeshCount = subMeshCount;
				int submeshIndex = 0;
				foreach(var a in submeshes) {
					filter.sharedMesh.SetTriangles(a.ToArray(),submeshIndex);
					submeshIndex++;
				}
				filter.sharedMesh.RecalculateBounds();
				rend.sharedMaterials = mats.ToArray();
				// The target is usually part of the selection and may have been hidden in the
				// loop, so it is shown again.
				target.gameObject.active = true;
			}
			
		}
		
		public static void CombineChildObjects(GameObject root) {
			var objs = EditorUtility.CollectDeepHierarchy(new UnityEngine.Object[]{root});
			CombineObjects(objs,root,false);
		}

	    public static void CombineObjectsUnity(UnityEngine.Object[] gos, GameObject target, bool recursive) {
	        var objs = EditorUtility.CollectDeepHierarchy(gos);
	        if (target != null && objs != null && objs.Length > 0) {
	            List<MeshFilter> meshFilters = new List<MeshFilter>();
	            List<Material> mats = new List<Material>();
	            foreach (var o in objs) {
	                if (o is GameObject) {
	                    var go = o as GameObject;
	                    var mF = go.GetComponent<MeshFilter>();
	                    if (mF != null && mF.sharedMesh != null)
	                        meshFilters.Add(mF);
	                    else continue;
	                    if (mF.GetComponent<Renderer>() != null && mF.GetComponent<Renderer>().sharedMaterials.Length > 0)
	                        mats.AddRange(mF.GetComponent<Renderer>().sharedMaterials);
	                }
	            }

	            CombineInstance[] combine = new CombineInstance[meshFilters.Count];
	            for (int i = 0; i < meshFilters.Count; i++) {
	                // Works on copies of the source meshes, leaving the shared assets untouched.
	                combine[i].mesh = (Mesh)GameObject.Instantiate(meshFilters[i].sharedMesh);
                    // The transforms take each mesh into the target's local space, so the result
                    // stays where its sources were. The target's pivot is then re-centered.
                    combine[i].transform = target.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
	                meshFilters[i].gameObject.active = false;
	            }

	            //update the mesh
	            MeshFilter filter = target.GetComponent<MeshFilter>();
	            if (filter == null) {
	                filter = target.AddComponent<MeshFilter>();
	            }
	            MeshRenderer rend = target.GetComponent<MeshRenderer>();
	            if (rend == null) {
	                rend = target.AddComponent<MeshRenderer>();
	            }
	            filter.sharedMesh = new Mesh();
	            filter.sharedMesh.name = "Combined";
                filter.sharedMesh.CombineMeshes(combine);
	            // The meshes are merged into one submesh, drawn with the first source's material.
	            rend.sharedMaterials = mats.Count > 0 ? new Material[] { mats[0] } : mats.ToArray();
	            target.gameObject.active = true;
                PivotManager.CenterObjectPivot(target);
                
	        }
	    }
		
		public static void CombineSelection(bool recursive) {
			CombineObjects(Selection.gameObjects,Selection.activeGameObject,recursive);
		}
		
		[MenuItem("GameDraw/Optimization/Combine/Selection (Same Material)", priority = 28)]
		public static void CombineUnity() {
		    CombineObjectsUnity(Selection.gameObjects, Selection.activeGameObject, true);
            RemoveFromControllers();
		}

	    /// <summary>
	    /// Finds the active object in the manager's objects list and removes the same index from
	    /// controllers, keeping the two lists aligned; does nothing when it isn't listed.
	    /// </summary>
	    public static void RemoveFromControllers() {
	        var indx = GDManager.getManager().objects.IndexOf(Selection.activeGameObject);
            if(indx!= -1) {
                GDManager.getManager().objects.RemoveAt(indx);
                GDManager.getManager().controllers.RemoveAt(indx);
            } 
	    }

		[MenuItem("GameDraw/Optimization/Combine/Selection (Multiple Materials)", priority = 29)]
        public static void Combine() {
		    CombineObjects(Selection.gameObjects, Selection.activeGameObject, true);
            RemoveFromControllers();
		}

		[MenuItem("GameDraw/Optimization/Combine/Advanced/Selection (Combine Materials)", priority = 30)]
		public static void CombineAndMergeMaterials() {
			CombineObjects( Selection.gameObjects, Selection.activeGameObject, true);
			//delete duplicates
			MaterialOptimizer.RemoveDuplicates(Selection.activeGameObject);
			//optimize materials
			MaterialOptimizer.OptimizeMaterials(Selection.activeGameObject,null,MaterialOptimizer.optimizeLeafs);
            RemoveFromControllers();
		}
	}
}
