/*
 * Editor tool that turns the polygon layers of a SOLRABEXDetailData asset into Unity meshes,
 * either as one combined mesh on the target object or as one child object per layer. The menu item
 * and inspector buttons create the asset and open DetailDataEditorWindow to edit it, and the
 * Update Mesh and Create Mesh buttons then call CreateMesh against the current target transform.
 * CreateMesh scales each layer's 2D points and triangulates them through MeshUtil. For 3D layers
 * it also builds an extruded copy and joins the two with side walls from GetBoundingEdges and
 * triangulateBorder. The public toggles and scale are shared state that CreateMesh reads, so they
 * must be set before it runs.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameDraw;
namespace GameDrawEditor
{
	public class GO2DUtility:GameDrawUtility
	{
		public SOLRABEXDetailData element2D = null;
		public bool generateAsChildObjects = false;
		public bool generateColliders=false;
		/// <summary>
		/// When set, CreateMesh skips its single-layer shortcut and always takes the per-layer
		/// path.
		/// </summary>
		public bool overrideCurrentMesh = false;
		public bool mergeSubMeshes = false;
		/// <summary>
		/// Read only on the per-layer path; the single-layer shortcut in CreateMesh ignores it.
		/// </summary>
		public bool skipFirstLayer = false;
		/// <summary>
		/// Multiplier applied to every layer point before triangulation; at 0.01 a point at (200,
		/// 50) becomes (2, 0.5).
		/// </summary>
		public float scale=0.01f;
		public GO2DUtility():base("Image Tracer","Traces from 2D images into 3D meshes","Example Studio","introduce image tracing into 3D mesh","0.1 BETA",new System.DateTime(2012,3,1),typeof(System.Object))
		{
			string dataPath = "";
			string[] folders = System.IO.Directory.GetDirectories(Application.dataPath, "GameDraw", System.IO.SearchOption.AllDirectories);
			if (folders != null && folders.Length>0) {
				// Application.dataPath ends in "Assets", so removing all but its last six
				// characters from the front of the match turns C:/Proj/Assets/Tools/GameDraw into
				// Assets/Tools/GameDraw, the project-relative form AssetDatabase loads from. Only
				// the first match is used.
				dataPath = folders[0].Remove(0,Application.dataPath.Length-6).Replace('\\','/');
			}
			else
				dataPath = "Assets/GameDraw";
			
			Texture2D icon = AssetDatabase.LoadAssetAtPath(dataPath+"/Editor/Icons/Final/42.png", typeof(Texture2D)) as Texture2D;
			content = new GUIContent("",icon,"Create 2D/3D content");
		}
		public override void CustomInspector(){
			// ObjectField takes any ScriptableObject, and only a SOLRABEXDetailData is kept; any
			// other pick leaves the field unchanged.
			UnityEngine.Object o = EditorGUILayout.ObjectField("2D element",element2D,typeof(ScriptableObject));
			if (o is SOLRABEXDetailData) {
				element2D = (SOLRABEXDetailData)o;
			}
			if (GUILayout.Button("Create new 2D element")) {
				string path = EditorUtility.SaveFilePanelInProject("Create 2D element","2D Element","asset","Select file location to save a 2D element used to generate 3D data.");
				// An empty path means the save dialog was cancelled, so no asset is created.
				if (path!=null && path!="") {
					SOLRABEXDetailData inst = (SOLRABEXDetailData)ScriptableObject.CreateInstance(typeof(SOLRABEXDetailData));
					element2D = inst;
					AssetDatabase.CreateAsset(inst,path);
					AssetDatabase.SaveAssets();
					// The new asset is saved before the editor window opens on it, so edits made
					// there land in a file on disk.
					DetailDataEditorWindow.Init(ref element2D);
				}
			}
			if (element2D!=null) {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Open 2D editor window")) {
					DetailDataEditorWindow.Init(ref element2D);
				}
				if (GUILayout.Button("Update Mesh")) {
					// The target's existing mesh is rebuilt in place, and a new one is created and
					// assigned only when the filter has none.
					Mesh m = ((Transform)target).gameObject.GetComponent<MeshFilter>().sharedMesh;
					if (m==null) m = new Mesh();
					((Transform)target).gameObject.GetComponent<MeshFilter>().sharedMesh = m;
					CreateMesh(element2D,ref m);
					// In child-object mode the layers go into new children, so the target's own
					// mesh is not split into unique vertices and its pivot is not recentred.
					if (!generateAsChildObjects) {
						MeshUtil.MakeVerticesUnique(ref m);
						PivotManager.CenterObjectPivot(((Transform)target).gameObject);
					}
				}
				GUILayout.EndHorizontal();
				generateAsChildObjects = EditorGUILayout.Toggle("Generate As Childrens",generateAsChildObjects);
				// These fields are written straight onto the asset, so they persist with it rather
				// than with this utility.
				element2D.constructionType = (SOLRABEXDetailData.ConstructionType)EditorGUILayout.EnumPopup("Construction Type",element2D.constructionType);
				if (element2D.constructionType == SOLRABEXDetailData.ConstructionType.Layers3D) {
					element2D.extrudeAmount = EditorGUILayout.FloatField("Extrude Amount",element2D.extrudeAmount);
				}
				overrideCurrentMesh = EditorGUILayout.Toggle("Replace mesh",overrideCurrentMesh);
				mergeSubMeshes =EditorGUILayout.Toggle("Merge submeshes",mergeSubMeshes);
				skipFirstLayer = EditorGUILayout.Toggle("Skip First Layer",skipFirstLayer);
				scale = EditorGUILayout.FloatField("Scale",scale);
			}
		}
		public void CustomInspectorWindow()
		{
			if (element2D!=null) {
				// Fixed pixel rects, because this draws inside a window's OnGUI without layout.
				if (GUI.Button(new Rect(5,25,190,20),"Create Mesh")) {
					GameObject instance = new GameObject(element2D.name,typeof(MeshFilter),typeof(MeshRenderer));
					MeshFilter meshFilter = instance.GetComponent<MeshFilter>();
					meshFilter.sharedMesh = new Mesh();
					meshFilter.sharedMesh.name = element2D.name;
					Mesh m = meshFilter.sharedMesh;
					if (m==null) m = new Mesh();
					
					// These forced settings send CreateMesh down the per-layer child branch even
					// for one layer, because the shortcut needs an extrude amount of 0. The new
					// object's own mesh stays empty, and every layer becomes an extruded child
					// under it.
					generateAsChildObjects = true;
					element2D.constructionType = SOLRABEXDetailData.ConstructionType.Layers3D;
					element2D.extrudeAmount = 1;
					Selection.activeGameObject = instance;
					
					// CreateMesh parents children to target, so target must point at the new
					// object first.
					target =instance.transform;
					CreateMesh(element2D,ref m);
				}
				skipFirstLayer = EditorGUI.Toggle(new Rect(5,50,Screen.width,20),"Skip 1st Layer",skipFirstLayer);
				scale = EditorGUI.FloatField(new Rect(5,75,Screen.width,20 ),"Scale",scale);
			}
		}
		[MenuItem("GameDraw/GameDraw 2D/Trace 2D to 3D/Create 2D Object",priority=23)]
		public static void CreateMenu()
		{
			string	path = EditorUtility.SaveFilePanelInProject("Create 2D element","2D Element","asset","Select file location to save a 2D element used to generate 3D data.");
			if (path!=null && path!="") {
				SOLRABEXDetailData inst = (SOLRABEXDetailData)ScriptableObject.CreateInstance(typeof(SOLRABEXDetailData));
				AssetDatabase.CreateAsset(inst,path);
				AssetDatabase.SaveAssets();

				// Opens the editor on the saved asset; nothing is built into a mesh here.
				DetailDataEditorWindow.Init(ref inst);
			}
		}
		/// <summary>
		/// Builds into m, or into child objects of target, according to obj.constructionType and
		/// the shared toggles. Layers2D gives flat triangulations. Layers3D adds an extruded copy
		/// per layer plus side walls. Neither type matching leaves m untouched.
		/// </summary>
		public void CreateMesh(SOLRABEXDetailData obj, ref Mesh m)
		{
			if (obj.constructionType == SOLRABEXDetailData.ConstructionType.Layers2D) {
				ArrayList vertices = new ArrayList();
				List<Mesh> meshes = new List<Mesh>();
				List<CombineInstance> cmb = new List<CombineInstance>();
				// Shortcut for a lone layer: it is triangulated directly, with no combine step and
				// no material padding.
				if (obj.layers.Count == 1 && !overrideCurrentMesh) {
					if (generateAsChildObjects) {
						vertices = new ArrayList(obj.layers[0].points);
						for (int i=0; i<vertices.Count; i++) {
							vertices[i] = (Vector2)vertices[i] * scale;
						}
						
						// A lone layer is named only when its name is empty, unlike the per-layer
						// path, which always renames.
						if (obj.layers[0].name == "") {
							obj.layers[0].name = "Layer_"+0.ToString();
						}
						GameObject go = new GameObject(obj.layers[0].name,typeof(MeshFilter),typeof(MeshRenderer));
						go.transform.parent = (Transform)target;
						go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
						
						Mesh mesh = new Mesh();
						mesh.name = obj.layers[0].name;
						go.GetComponent<MeshFilter>().sharedMesh = mesh;
						MeshUtil.Triangulate(vertices,ref mesh,false);
						PivotManager.CenterObjectPivot(go);
					}
					else {
						vertices = new ArrayList(obj.layers[0].points);
						for (int i=0; i<vertices.Count; i++) {
							vertices[i] = (Vector2)vertices[i] * scale;
						}
						MeshUtil.Triangulate(vertices,ref m,false);
					}
				}
				else {
					if (overrideCurrentMesh && target!=null) {
						MeshFilter mF = ((Transform)target).gameObject.GetComponent<MeshFilter>();
						if (mF!=null) {
							if (mF.sharedMesh!=null) {
								meshes.Add(mF.sharedMesh);
							}
						}
					}
					int counter = 0;
					int layerIndex = 0;
					// layerIndex moves in step with the foreach, so obj.layers[layerIndex] below
					// is the same object as layer.
					foreach(DetailDataLayer layer in obj.layers) {
						// The skipped layer still advances layerIndex, so later layers keep their
						// original index in names and lookups.
						if (layerIndex == 0 && skipFirstLayer == true) {
							layerIndex++;
						}
						else {
							if (generateAsChildObjects) {
								vertices = new ArrayList(obj.layers[layerIndex].points);
								for (int i=0; i<vertices.Count; i++) {
									vertices[i] = (Vector2)vertices[i] * scale;
								}
								
								// Overwrites the layer's name on the asset itself, so earlier
								// custom names are lost.
								obj.layers[layerIndex].name = "Layer_"+layerIndex.ToString();
								GameObject go = new GameObject(obj.layers[layerIndex].name,typeof(MeshFilter),typeof(MeshRenderer));
								go.transform.parent = (Transform)target;
								go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
								
								Mesh mesh = new Mesh();
								mesh.name = obj.layers[layerIndex].name;
								go.GetComponent<MeshFilter>().sharedMesh = mesh;
								MeshUtil.Triangulate(vertices,ref mesh,false);
							}
							else {
								Mesh msh = new Mesh();
								vertices = new ArrayList(layer.points);
								for (int i=0; i<vertices.Count; i++) {
									vertices[i] = (Vector2)vertices[i] * scale;
								}
								MeshUtil.Triangulate(vertices,ref msh,false);
								meshes.Add(msh);
								
								CombineInstance c = new CombineInstance();
								c.mesh = msh;
								// The result is the target's own mesh, so each layer stays in its
								// local space unless it has its own transform.
								c.transform = Matrix4x4.identity;
								
								counter++;
								// The layer's own translation, rotation and scale are baked into
								// its vertices during the combine.
								if (layer.applyTransitions) {
									c.transform = Matrix4x4.TRS(layer.trnaslation,layer.rotation,layer.scale);
								}
								cmb.Add(c);
							}
							layerIndex++;
						}
					}
					if (!generateAsChildObjects) {
						// With mergeSubMeshes false, each CombineInstance becomes its own submesh,
						// one per built layer.
						m.CombineMeshes(cmb.ToArray(),mergeSubMeshes);
						if (!mergeSubMeshes && target!=null) {
							MeshRenderer mr = ((Transform)target).gameObject.GetComponent<MeshRenderer>();
							if (mr!=null) {
								// Each submesh needs a material. With 3 layers and 1 material, two
								// copies of the first are added, and a new Diffuse material is
								// used when there is none or the first slot is null.
								if (cmb.Count>mr.sharedMaterials.Length) {
									List<Material> mts = new List<Material>(mr.sharedMaterials);
									while(mts.Count<cmb.Count) {
										if (mts.Count>0 && mts[0]!=null) {
											mts.Add(new Material(mts[0]));
										}
										else
											mts.Add(new Material(Shader.Find("Diffuse")));
									}
									mr.sharedMaterials = mts.ToArray();
								}
							}
						}
					}
				}
			}
			else if (obj.constructionType == SOLRABEXDetailData.ConstructionType.Layers3D) {
				ArrayList vertices = new ArrayList();
				List<Mesh> meshes = new List<Mesh>();
				List<CombineInstance> cmb = new List<CombineInstance>();
				// A single layer with no depth is one two-sided cap; with depth it is built as a solid below.
				if (obj.layers.Count == 1 && !overrideCurrentMesh && obj.extrudeAmount == 0) {
					if (generateAsChildObjects) {
						vertices = new ArrayList(obj.layers[0].points);
						for (int i=0; i<vertices.Count; i++) {
							vertices[i] = (Vector2)vertices[i] * scale;
						}
						
						if (obj.layers[0].name == "") {
							obj.layers[0].name = "Layer_"+0.ToString();
						}
						GameObject go = new GameObject(obj.layers[0].name,typeof(MeshFilter),typeof(MeshRenderer));
						go.transform.parent = (Transform)target;
						go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
						
						Mesh mesh = new Mesh();
						mesh.name = obj.layers[0].name;
						go.GetComponent<MeshFilter>().sharedMesh = mesh;
						MeshUtil.Triangulate(vertices,ref mesh,false,true);
					}
					else {
						vertices = new ArrayList(obj.layers[0].points);
						for (int i=0; i<vertices.Count; i++) {
							vertices[i] = (Vector2)vertices[i] * scale;
						}
						MeshUtil.Triangulate(vertices,ref m,false,true);
					}
				}
				else {
					if (overrideCurrentMesh && target!=null) {
						MeshFilter mF = ((Transform)target).gameObject.GetComponent<MeshFilter>();
						if (mF!=null) {
							if (mF.sharedMesh!=null) {
								meshes.Add(mF.sharedMesh);
							}
						}
					}
					int counter = 0;
					int layerIndex = 0;
					foreach(DetailDataLayer layer in obj.layers) {
						if (layerIndex == 0 && skipFirstLayer == true) {
							layerIndex++;
						}
						else {
							if (generateAsChildObjects) {
								vertices = new ArrayList(obj.layers[layerIndex].points);
								for (int i=0; i<vertices.Count; i++) {
									vertices[i] = (Vector2)vertices[i] * scale;
								}
								
								obj.layers[layerIndex].name = "Layer_"+layerIndex.ToString();
								GameObject go = new GameObject(obj.layers[layerIndex].name,typeof(MeshFilter),typeof(MeshRenderer));
								go.transform.parent = (Transform)target;
								go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
								
								Mesh mesh = new Mesh();
								mesh.name = obj.layers[layerIndex].name;
								go.GetComponent<MeshFilter>().sharedMesh = mesh;
								// Front cap, built two-sided as in the shortcut above.
								MeshUtil.Triangulate(vertices,ref mesh,false,true);
								
								Mesh msh2 = new Mesh();
								// The same outline triangulated again at depth obj.extrudeAmount,
								// giving the back cap.
								MeshUtil.Triangulate(vertices,ref msh2,false,true,obj.extrudeAmount);
								// Layout: front cap, its duplicate, back cap, its duplicate. For a
								// square with 4 vertices per cap, the front uses 0–3, the back
								// 8–11, and the side walls 4–7 and 12–15, so walls get their own
								// vertices rather than sharing the caps' ones.
								Vector3[] vecArr = new Vector3[(mesh.vertexCount*2+msh2.vertexCount*2)];
								List<int> trisArr = new List<int>();
								int vCounter = 0;
								foreach (Vector3 v in mesh.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in mesh.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in msh2.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in msh2.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								vCounter = 0;
								foreach (int i in mesh.triangles) {
									trisArr.Add(i);
									vCounter++;
								}
								foreach (int i in msh2.triangles) {
									// Shifts back-cap indices past both front blocks into the
									// third block.
									trisArr.Add(i+mesh.vertexCount*2);
									vCounter++;
								}
								BoundingEdge[] edgesArray = GetBoundingEdges(mesh.triangles);
								BoundingEdge[] edgesArray2 = GetBoundingEdges(msh2.triangles);
								// offset and offset2 passed here are the cap vertex counts that
								// triangulateBorder uses to reach the duplicate blocks.
								int[] tris = triangulateBorder(edgesArray,edgesArray2,mesh.vertexCount,msh2.vertexCount);
								trisArr.AddRange(tris);
								mesh.vertices = vecArr;
								mesh.triangles = trisArr.ToArray();
								mesh.RecalculateBounds();
								// Each triangle gets its own vertices before per-triangle UV2 is
								// generated, so the lightmap UVs never share a vertex between
								// faces.
								MeshUtil.MakeVerticesUnique(ref mesh);
								Vector2[] uvs = UnityEditor.Unwrapping.GeneratePerTriangleUV(mesh);
								UnityEditor.MeshUtility.SetPerTriangleUV2(mesh,uvs);
								PivotManager.CenterObjectPivot(go);
							}
							else {
								Mesh msh = new Mesh();
								vertices = new ArrayList(layer.points);
								for (int i=0; i<vertices.Count; i++) {
									vertices[i] = (Vector2)vertices[i] * scale;
								}
								MeshUtil.Triangulate(vertices,ref msh,false,true);
								
								Mesh msh2 = new Mesh();
								MeshUtil.Triangulate(vertices,ref msh2,false,true,obj.extrudeAmount);
								Vector3[] vecArr = new Vector3[(msh.vertexCount*2+msh2.vertexCount*2)];
								List<int> trisArr = new List<int>();
								int vCounter = 0;
								foreach (Vector3 v in msh.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in msh.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in msh2.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								foreach (Vector3 v in msh2.vertices) {
									vecArr[vCounter] = v;
									vCounter++;
								}
								vCounter = 0;
								foreach (int i in msh.triangles) {
									trisArr.Add(i);
									vCounter++;
								}
								
								foreach (int i in msh2.triangles) {
									trisArr.Add(i+msh.vertexCount*2);
									vCounter++;
								}
								BoundingEdge[] edgesArray = GetBoundingEdges(msh.triangles);
								BoundingEdge[] edgesArray2 = GetBoundingEdges(msh2.triangles);
								// Same wall construction as the child branch. This mesh is not
								// split into unique vertices here; that happens only through
								// Update Mesh once the combined result exists.
								int[] tris = triangulateBorder(edgesArray,edgesArray2,msh.vertexCount,msh2.vertexCount);
								trisArr.AddRange(tris);
								msh.vertices = vecArr;
								msh.triangles = trisArr.ToArray();
								msh.RecalculateBounds();
								Vector2[] uvs = UnityEditor.Unwrapping.GeneratePerTriangleUV(msh);
								UnityEditor.MeshUtility.SetPerTriangleUV2(msh,uvs);
								
								meshes.Add(msh);
								CombineInstance c = new CombineInstance();
								c.mesh = msh;
								c.transform = Matrix4x4.identity;
								
								counter++;
								if (layer.applyTransitions) {
									c.transform = Matrix4x4.TRS(layer.trnaslation,layer.rotation,layer.scale);
								}
								cmb.Add(c);
							}
							layerIndex++;
						}
					}
					if (!generateAsChildObjects) {
						// Same combine and material padding as in the Layers2D branch.
						m.CombineMeshes(cmb.ToArray(),mergeSubMeshes);
						if (!mergeSubMeshes && target!=null) {
							MeshRenderer mr = ((Transform)target).gameObject.GetComponent<MeshRenderer>();
							if (mr!=null) {
								if (cmb.Count>mr.sharedMaterials.Length) {
									List<Material> mts = new List<Material>(mr.sharedMaterials);
									while(mts.Count<cmb.Count) {
										if (mts.Count>0 && mts[0]!=null) {
											mts.Add(new Material(mts[0]));
										}
										else
											mts.Add(new Material(Shader.Find("Diffuse")));
									}
									mr.sharedMaterials = mts.ToArray();
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Finds an outline from a flat triangle index list, which must hold a multiple of 3
		/// entries. Each triangle adds edges (a,b), (b,c) and (c,a) under a key from
		/// BoundingEdge.GetHashCode. A key met again only has its count raised. The edges returned
		/// are those whose count is still 1 at the end, so whether an edge shared by two triangles
		/// is dropped depends on that hash giving the same key for both directions.
		/// </summary>
		public BoundingEdge[] GetBoundingEdges(int[] selection)
		{
			List<BoundingEdge> bounds = new List<BoundingEdge>();
			Dictionary<int,BoundingEdge> tempEdges = new Dictionary<int,BoundingEdge>();
			for (int i=0; i<selection.Length; i+=3) {
				int hash1 = BoundingEdge.GetHashCode(selection[i],selection[i+1]);
				if (tempEdges.ContainsKey(hash1))
				{
					tempEdges[hash1].count++;
				}
				else
				{
					tempEdges.Add(hash1,new BoundingEdge(selection[i],selection[i+1]));
				}
				int hash2 = BoundingEdge.GetHashCode(selection[i+1],selection[i+2]);
				if (tempEdges.ContainsKey(hash2))
				{
					tempEdges[hash2].count++;
				}
				else
				{
					tempEdges.Add(hash2,new BoundingEdge(selection[i+1],selection[i+2]));
				}
				int hash3 = BoundingEdge.GetHashCode(selection[i+2],selection[i]);
				if (tempEdges.ContainsKey(hash3))
				{
					tempEdges[hash3].count++;
				}
				else
				{
					tempEdges.Add(hash3,new BoundingEdge(selection[i+2],selection[i]));
				}
			}
			foreach (BoundingEdge b in tempEdges.Values) {
				if (b.count==1)
				{
					bounds.Add(b);
				}
			}
			return bounds.ToArray();
		}
		/// <summary>
		/// Builds side walls as two triangles per edge pair, matching list1[i] with list2[i] by
		/// position, so both outlines must list matching edges in the same order. Returns null when
		/// the lengths differ. Front edge indices shift by offset into the front duplicate, and
		/// back edge indices shift by offset*2+offset2 into the back duplicate. With offsets 4 and
		/// 4, front edge (0,1) and back edge (0,1) give triangles (4,5,13) and (13,12,4).
		/// </summary>
		public int[] triangulateBorder(BoundingEdge[] list1,BoundingEdge[] list2,int offset,int offset2)
		{
			if (list1.Length!=list2.Length)
				return null;
			List<int> pnts = new List<int>();
			for (int i=0;i<list1.Length;i++) {
				BoundingEdge edge1 = list1[i];
				BoundingEdge edge2 = list2[i];
				pnts.Add(edge1.p1+offset);
				pnts.Add(edge1.p2+offset);
				pnts.Add(edge2.p2+(offset*2)+offset2);
				
				pnts.Add(edge2.p2+(offset*2)+offset2);
				pnts.Add(edge2.p1+(offset*2)+offset2);
				pnts.Add(edge1.p1+offset);
			}
			return pnts.ToArray();
		}
	}
}
