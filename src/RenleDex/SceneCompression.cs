/*
 * Saves each distinct mesh in the scene to a .ctm file and later reloads it into every object that
 * shared it. SaveScene walks each root hierarchy, saving a mesh at its first user, grouping later
 * users under it and clearing their filters. Load must follow on the same instance, as it replays
 * those groups and file names in order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace RenleDex
{
	public class SceneCompression
	{
		private List<List<GameObject>> SceneGameObjects;
		private List<string> FileNames;
		private List<Mesh> Meshes;
		public string ResourcesPath;

		public SceneCompression( string RecourcesPath )
		{
			SceneGameObjects = new List<List<GameObject>>();
			FileNames = new List<string>();
			Meshes = new List<Mesh>();
			ResourcesPath = 	RecourcesPath;
		}
		public void SaveScene()
		{
			LoopThroughAll();
			Meshes.Clear();
		}

		public void Load()
		{
			int group = 0;
			foreach( string fileName in FileNames )
			{
				MeshFilter mf = null;
				for( int i = 0; i < SceneGameObjects[group].Count; i++ )
				{
					if( i == 0 )
					{
						mf = SceneGameObjects[group][i].GetComponent<MeshFilter>();
						CompressionManager.LoadMesh( fileName, mf );
					}
					else
					{
						// Later objects in a group take the mesh already loaded into the group's
						// first object.
						SceneGameObjects[group][i].GetComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
					}
				}
				group++;
			}
		}

		private void LoopThroughAll()
		{
			foreach( GameObject obj in UnityEngine.Object.FindObjectsOfType( typeof( GameObject ) ) )
			{
				if( obj.transform.parent == null )
				{
					Traverse( obj );
				}
			}
		}

		private void Traverse( GameObject obj )
		{
			MeshFilter mf = obj.GetComponent<MeshFilter>();
			if( mf != null )
			{
				if( !Meshes.Contains( mf.sharedMesh ) )
				{
					Meshes.Add( mf.sharedMesh );
					List<GameObject> tmpObjs = new List<GameObject>();
					tmpObjs.Add( mf.gameObject );
					SceneGameObjects.Add ( tmpObjs );
					// Names count from one in discovery order: meshes found as A, B, A give 1.ctm
					// for A with two objects and 2.ctm for B.
					FileNames.Add ( ResourcesPath + "/" + Meshes.Count.ToString() + ".ctm" );
			
					CompressionManager.SaveMesh( ResourcesPath + "/" + Meshes.Count.ToString() + ".ctm", mf );
				}
				else
				{
					int index = Meshes.IndexOf( mf.sharedMesh );
					SceneGameObjects[index].Add( mf.gameObject );
				}
			    mf.sharedMesh = null;
			}
			foreach( Transform child in obj.transform )
			{
				Traverse( child.gameObject );
			}
		}
	}
}
