/*
 * When the asset database imports assets, each imported path containing ".prefab" triggers a pass
 * over the current editor selection. Each selected object is lifted to its root, and the whole
 * hierarchy is searched. Every MeshFilter mesh that is not yet an asset is saved as a .asset file
 * in a folder named after its object, beside the prefab. Work happens only while a GDManager
 * exists and a GameObject is active in the selection. SaveAssets runs once at the end, and only if
 * something was created.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor
{
	public class PostProcessAll : AssetPostprocessor
	{
		public static void OnPostprocessAllAssets(string[] importedAssets, string[] deletedAssets, string[] movedAssets, string[] movedFromAssetPaths)
		{
			bool saveAssets = false;
			
			foreach(string assetPath in importedAssets)
			{
				if(assetPath.Contains(".prefab"))
				{
					
					List<Object> roots = new List<Object>();
			        // Selected children are replaced by their root, so the deep collection covers
			        // whole prefabs.
			        foreach (GameObject g in Selection.gameObjects) {
			            if (g.transform.parent != null)
			                roots.Add(g.transform.root.gameObject);
			            else
			                roots.Add(g);
			        }

			        List<Object> objects = new List<Object>(roots);			
			        objects.AddRange(EditorUtility.CollectDeepHierarchy(roots.ToArray()));
			        Object[] selection = objects.ToArray();
			
					foreach(Object o in selection) {
						if (o is GameObject) 
						{
							GameObject go = o as GameObject;
	                        if (Selection.activeGameObject != null) 
							{
								GDManager mgr = GDManager.manager;
								MeshFilter meshFilter = go.GetComponent<MeshFilter>();
	                            if(mgr != null && meshFilter != null && meshFilter.gameObject != null)
								{
									Mesh mesh = meshFilter.sharedMesh;
									
									string assetDir = assetPath;
									// For "Assets/Models/car.prefab" the text after the last slash
									// is cut, leaving "Assets/Models/".
									int index = assetDir.LastIndexOf("/");
									assetDir = assetDir.Remove(index+1);

									// Meshes already saved, including ones saved earlier in this
									// same loop, are persistent and skipped.
									if(!EditorUtility.IsPersistent(mesh))
									{
										
										// Remove(0, 7) drops the leading "Assets/", so
										// "Assets/Models/" becomes "Models/", which is appended to
										// Application.dataPath for the on-disk folder.
										string absdir = Application.dataPath +"/"+ assetDir.Remove(0, 7) +"/"+ go.name +"/";										
										if(!System.IO.Directory.Exists(absdir))
										{
											// The folder is created on disk so CreateAsset has
											// somewhere to write.
											System.IO.Directory.CreateDirectory(absdir);
											
										}
										
										// The instance ID in the file name keeps equally named
										// meshes on different objects apart, e.g.
										// "Assets/Models/Car/Body-1234.asset".
										AssetDatabase.CreateAsset(mesh, assetDir +go.name+"/" + mesh.name + "-" + go.GetInstanceID().ToString() + ".asset");
										saveAssets = true;
									}
								}
							}
						}
					}					
				}
			}
			
			if(saveAssets)
				AssetDatabase.SaveAssets();
			
		}
		
		/// <summary>
		/// Depth-first, parent before children, adds go and every descendant to list, skipping
		/// entries already present, and returns the same list object it was given.
		/// </summary>
		public static List<GameObject> getDeepChilds(GameObject go, List<GameObject> list)
		{
			if(go.transform.childCount > 0)
				{
					if(!list.Contains(go))
						list.Add(go);

					for(int i=0; i < go.transform.childCount; i++)
						getDeepChilds(go.transform.GetChild(i).gameObject, list);
				}
			else
				{
					if(!list.Contains(go))
						list.Add(go);
				}
			return list;
		}
		
		
		/// <summary>
		/// Each name is put in front of the path and handed to the parent, so the root returns the
		/// whole path, e.g. "root/child/grandchild".
		/// </summary>
		public static string getChildPath(Transform t, string path)
		{
			if(t.transform.parent != null)
			{			
				return getChildPath(t.transform.parent, "/"+t.name+path);
			}
			else
			{
				return t.name+path;
			}
			
		}
		
		
		
		
		
	}
}
