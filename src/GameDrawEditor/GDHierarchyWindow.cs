using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEditor;
using Debug = UnityEngine.Debug;
using GameDraw;

namespace GameDrawEditor
{
	public class GDHierarchyWindow 
	{
		/// <summary>
		/// Initial placement against the right edge, computed once from the screen width when the
		/// class initialises.
		/// </summary>
		public static Rect hierarchyWindowRect = new Rect(Screen.width-200,50,200,400);
		/// <summary>
		/// Line index for the next foldout. It is reset to 0 by DrawHierarchy and raised before
		/// each child is drawn, and DrawChilds multiplies it by 15 to get the y position.
		/// </summary>
		private static int row = 0;
		private static Rect CheckRect = new Rect();
		private static bool isMeshFilter = true;
		private static bool isSkinnedRenderer = true;
		private static bool showHierarchy = false;
		private static string searchText = string.Empty;
		private static Vector2 vertexCount = Vector2.zero;
		private static Vector2 matrialCount = Vector2.zero;
		private static UnityEngine.Object[] sceneObjects;
		private static bool[] toggleList;
		/// <summary>
		/// Open or closed state of each listed transform's foldout. It is rebuilt on every draw so
		/// that renderers removed from the scene drop out.
		/// </summary>
		private static Dictionary<Transform,bool> toggles;
		private static List<UnityEngine.Object> objects;
		private static Vector2 scrollPosition = Vector2.zero;
		private static Dictionary<Transform,bool> newToggles;
		private static GUIStyle style;

		public static void ShowSceneViewHierarchy()
		{
			// The guard stops a second call from adding the handler again, which would run
			// OnSceneGUI twice per pass.
			if(!GeneralUtilities.IsEventHandlerRegistered(OnSceneGUI,SceneView.onSceneGUIDelegate))
			{
				SceneView.onSceneGUIDelegate += OnSceneGUI;
			}
			// Repeated calls alternate between showing and hiding the panel.
			showHierarchy = !showHierarchy;
		}

		public static void OnSceneGUI(SceneView view)
		{
			if(showHierarchy)
			{
				Handles.BeginGUI();
				// GUI.Window returns the possibly dragged rect, and assigning it back is what
				// keeps the window where the user moved it.
				hierarchyWindowRect = GUI.Window(99,hierarchyWindowRect,DrawHierarchyWindow,"Hierarchy");
				// The close button sits just above the window's top-right corner. For example, a
				// window rect of x=800, width=200, y=50 places the button at (980, 20).
				if(GUI.Button(new Rect(hierarchyWindowRect.x+hierarchyWindowRect.width-20,hierarchyWindowRect.y-30,20,10),"x"))
				{
					showHierarchy = false;
				}
				Handles.EndGUI();
			}
		}

		public static void DrawHierarchyWindow(int id)
		{
			DrawHierarchy();
			GUI.DragWindow();
		}

		private static void CreateList()
		{
			style = new GUIStyle();
			style.normal.textColor = Color.white;
			style.hover.textColor = Color.blue;
			style.active.textColor = Color.blue;
			toggles = new Dictionary<Transform, bool>();
			sceneObjects = GameObject.FindSceneObjectsOfType (typeof(Renderer));
			foreach(var ro in sceneObjects)
			{
				Renderer r = (Renderer)ro;
				toggles.Add(r.transform,false);
			}
		}

		/// <summary>
		/// Re-queries all renderers and carries over the open state of transforms still present,
		/// adding new ones as closed. The states pass through newToggles and are copied back so the
		/// toggles dictionary instance itself is reused.
		/// </summary>
		private static void RefreshList()
		{
			if(style == null)
			{
				style = new GUIStyle();
				style.normal.textColor = Color.white;
				style.hover.textColor = Color.blue;
				style.active.textColor = Color.blue;
				style.alignment = TextAnchor.MiddleLeft;
			}
			sceneObjects = GameObject.FindSceneObjectsOfType (typeof(Renderer));
			if(objects == null)
			{
				objects = new List<UnityEngine.Object>(sceneObjects);
			}
			else
			{
				objects.Clear();
				objects.AddRange(sceneObjects);
			}
			if(newToggles == null)
			{
				newToggles = new Dictionary<Transform, bool>();
			}
			else
			{
				newToggles.Clear();
			}
			foreach(Renderer r in objects)
			{
				if(toggles.ContainsKey(r.transform))
				{
					newToggles.Add(r.transform,toggles[r.transform]);
				}
				else
				{
					newToggles.Add(r.transform,false);
				}
			}
			
			toggles.Clear();
			foreach(KeyValuePair<Transform,bool> pair in newToggles)
			{
				toggles.Add(pair.Key,pair.Value);
			}
		}
		
		public static  void DrawHierarchy()
		{
			if(GUI.Button(new Rect(5,20,25,20),"S"))
			{
				isSkinnedRenderer = !isSkinnedRenderer;
			}
			if(GUI.Button(new Rect(30,20,25,20),"M"))
			{
				isMeshFilter = !isMeshFilter;
			}
			// Lowercasing the search text, like the names it is compared with, makes matching
			// case-insensitive.
			searchText = GUI.TextField(new Rect(55,20,140,20),searchText).ToLower();

			EditorGUIUtility.LookLikeControls();
			vertexCount = EditorGUI.Vector2Field(new Rect(5,40,190,20),"vertex Count",vertexCount);
			// Both bounds are rounded up to whole numbers and clamped at 0. For example, 2.3
			// becomes 3 and -4 becomes 0.
			vertexCount.x = Mathf.CeilToInt(vertexCount.x);
			vertexCount.y = Mathf.CeilToInt(vertexCount.y);

			if(vertexCount.x < 0)
			{
				vertexCount.x = 0;
			}
			if(vertexCount.y < 0)
			{
				vertexCount.y = 0;
			}

			matrialCount = EditorGUI.Vector2Field(new Rect(5,80,190,20),"Material Count",matrialCount);
			matrialCount.x = Mathf.CeilToInt(matrialCount.x);
			matrialCount.y = Mathf.CeilToInt(matrialCount.y);
			if(matrialCount.x < 0)
			{
				matrialCount.x = 0;
			}
			if(matrialCount.y < 0)
			{
				matrialCount.y = 0;
			}

			// The first draw builds the list, and every later draw refreshes it, so scene changes
			// appear without reopening the panel.
			if(sceneObjects == null)
			{
				CreateList();
			}
			else
			{
				RefreshList();
			}

			EditorGUIUtility.LookLikeInspector();
			row = 0;
			// The content height allows one 15-pixel row per renderer in the scene. It starts at y
			// 120, matching the view rect.
			scrollPosition = GUI.BeginScrollView(new Rect(0, 120, 190, 280), scrollPosition, new Rect(0,120,190, sceneObjects.Length*15));
			foreach(var ro in sceneObjects)
			{
				Renderer r = (Renderer)ro;
				// Only root renderers start a tree; their descendants are reached through
				// DrawChilds.
				if(r.transform.parent == null)
				{
					if(searchText == string.Empty || r.transform.name.ToLower().Contains(searchText))
					{
						// The vertex and material ranges are applied only when both type toggles
						// are on. Each range is active when its vector is non-zero, with x an
						// inclusive lower bound and y an exclusive upper bound. For example, a
						// vertex range of (100, 500) keeps meshes with 100 to 499 vertices, and
						// when both ranges are set both must pass.
						if(isSkinnedRenderer && isMeshFilter)
						{
							if(vertexCount == Vector2.zero && matrialCount == Vector2.zero)
							{
								DrawChilds(r.transform,0);
							}
							else if(vertexCount != Vector2.zero && matrialCount != Vector2.zero)
							{
								if(r.sharedMaterials.Length >= matrialCount.x && r.sharedMaterials.Length < matrialCount.y)
								{
									if(r is SkinnedMeshRenderer)
									{
										SkinnedMeshRenderer skinnedP = r as SkinnedMeshRenderer;
										if(skinnedP.sharedMesh.vertexCount >= vertexCount.x && skinnedP.sharedMesh.vertexCount < vertexCount.y)
										{
											DrawChilds(r.transform,0);
										}
									}
									else
									{
										// Non-skinned renderers are measured through their
										// MeshFilter, and renderers without one are left out.
										MeshFilter mf = r.GetComponent<MeshFilter>();
										if(mf != null && mf.sharedMesh.vertexCount >= vertexCount.x && mf.sharedMesh.vertexCount < vertexCount.y)
										{
											DrawChilds(r.transform,0);
										}
									}
								}
							}
							else if(vertexCount != Vector2.zero)
							{
								if(r is SkinnedMeshRenderer)
								{
									SkinnedMeshRenderer skinnedP = r as SkinnedMeshRenderer;
									if(skinnedP.sharedMesh.vertexCount >= vertexCount.x && skinnedP.sharedMesh.vertexCount < vertexCount.y)
									{
										DrawChilds(r.transform,0);
									}
								}
								else
								{
									MeshFilter mf = r.GetComponent<MeshFilter>();
									if(mf != null && mf.sharedMesh.vertexCount >= vertexCount.x && mf.sharedMesh.vertexCount < vertexCount.y)
									{
										DrawChilds(r.transform,0);
									}
								}
							}
							else if(matrialCount != Vector2.zero)
							{
								if(r.sharedMaterials.Length >= matrialCount.x && r.sharedMaterials.Length < matrialCount.y)
								{
									DrawChilds(r.transform,0);
								}
							}
							row++;
						}
						else if(isMeshFilter)
						{
							if(r.GetComponent<MeshFilter>() != null)
							{
								DrawChilds(r.transform,0);
								row++;
							}
						}
						else if(isSkinnedRenderer)
						{
							if(r is SkinnedMeshRenderer)
							{
								DrawChilds(r.transform,0);
								row++;
							}
						}
					}
				}
			}
			GUI.EndScrollView();
		}
		
		/// <summary>
		/// Draws one foldout line at the current row, indented 10 pixels per depth, and stores the
		/// toggled state. When the foldout is open, it recurses into children that have a Renderer
		/// and pass the same search and type filters, raising row first so each child gets its own
		/// line. Children without a Renderer are skipped together with their descendants.
		/// </summary>
		private static void DrawChilds(Transform tr,float offset = 0)
		{
			Rect label = new Rect(offset,row*15,190,15);
			// A transform missing from toggles is drawn closed rather than causing a failed
			// lookup.
			toggles[tr] = EditorGUI.Foldout(label,toggles.ContainsKey(tr) && toggles[tr],tr.gameObject.name);

			// On mouse down, the hit area is the label rect moved 10 pixels down. A click inside
			// it makes this transform the editor's active selection.
			if(Event.current.type == EventType.mouseDown)
			{
				CheckRect.x = label.x;
				CheckRect.y = label.y+10;
				CheckRect.width = label.width;
				CheckRect.height = label.height;
				if(CheckRect.Contains(Event.current.mousePosition))
				{
					Selection.activeTransform = tr;
				}
			}
			
			if(toggles[tr])
			{
				foreach(Transform t in tr)
				{
					if(t.GetComponent<Renderer>() != null )
					{
						if(searchText == string.Empty || t.transform.name.ToLower().Contains(searchText))
						{
							if(isSkinnedRenderer && isMeshFilter)
							{
								row++;
								DrawChilds(t,offset+10);
							}
							else if(isMeshFilter)
							{
								if(t.GetComponent<MeshFilter>() != null)
								{
									row++;
									DrawChilds(t,offset+10);
								}
							}
							else if(isSkinnedRenderer)
							{
								if(t.GetComponent<Renderer>() is SkinnedMeshRenderer)
								{
									row++;
									DrawChilds(t,offset+10);
								}
							}
						}
					}
				}
			}
		}
	}
}
