/*
 * Drives the GameDraw UV editor windows inside the test process. Each test sets the selection,
 * opens a window with Init, and calls its private OnGUI or OnSelectionChange by reflection under a
 * hand-made Event.current. The drawn prompt is read back from a private static field, and every
 * open window is closed in finally. Selection, Event.current, the host's window list and the scene
 * handler delegate are process-wide, so these tests must not overlap.
 */
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Parallelization is off because every test changes the same static editor state, and runs
	/// that overlap would see each other's selection and windows.
	/// </summary>
	[CollectionDefinition("UVEditorWindows", DisableParallelization = true)]
	public class UVEditorWindowsCollection { }

	// The prompt is a label, which the host does not print, so the window is drawn here, in this process.
	[Collection("UVEditorWindows")]
	public class UVEditorWindowTests
	{
		[Fact]
		public void GameDrawUVEditorAsksForAMeshWhenNothingIsSelected()
		{
			System.IO.Directory.CreateDirectory("Assets");
			Selection.activeGameObject = null;
			GDUVEditor.Init();
			try
			{
				Event.current = new Event { type = EventType.Layout };
				typeof(GDUVEditor).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GDUVEditor.activeWindow, null);
				// The private static lastLabel field keeps the text of the most recent label, so
				// the test can read the prompt even though no output shows it.
				FieldInfo last = typeof(GUI).Assembly.GetType("UnityEngine.ControlInput").GetField("lastLabel", BindingFlags.Static | BindingFlags.NonPublic);
				Assert.Equal("Please select a GameObject holding a mesh.", last.GetValue(null));
			}
			finally
			{
				// The window list is copied first so that closing windows cannot disturb the loop
				// over it.
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
			}
		}

		/// <summary>
		/// Builds a regular polygon with the given number of corners on the unit circle at z = 0,
		/// filled as a triangle fan from vertex 0. For example, 4 corners give the vertices (1,0),
		/// (0,1), (-1,0) and (0,-1) with triangles 0,1,2 and 0,2,3. With fewer than 2 corners the
		/// range count is negative and Enumerable.Range throws.
		/// </summary>
		static GameObject Fan(string name, int corners)
		{
			var mesh = new Mesh();
			var v = new Vector3[corners];
			for (int i = 0; i < corners; i++) v[i] = new Vector3(Mathf.Cos(i * 2 * Mathf.PI / corners), Mathf.Sin(i * 2 * Mathf.PI / corners), 0);
			mesh.vertices = v;
			// Every UV starts at zero, so any point that a later drag does not move must still
			// read zero.
			mesh.uv = new Vector2[corners];
			mesh.triangles = Enumerable.Range(1, corners - 2).SelectMany(i => new[] { 0, i, i + 1 }).ToArray();
			var go = new GameObject(name);
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}

		[Fact]
		public void GameDrawUVEditorFollowsANewlySelectedObject()
		{
			// An undo step taken on the triangle must not be undone into the square selected after it.
			System.IO.Directory.CreateDirectory("Assets");
			// c has a renderer but no MeshFilter, which leaves it with no mesh to edit.
			GameObject a = Fan("a", 3), b = Fan("b", 4), c = new GameObject("c");
			c.AddComponent<MeshRenderer>();
			try
			{
				Selection.activeGameObject = a;
				GDUVEditor.Init();
				GDUVEditor window = GDUVEditor.activeWindow;
				window.RegisterUndoUV();
				Selection.activeGameObject = b;
				// No editor loop runs here, so the selection change is delivered by hand.
				typeof(GDUVEditor).GetMethod("OnSelectionChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
				window.UndoUV();
				Assert.Same(b, window.referencedGO);
				// Four vertices show that the undo did not copy the triangle's three-vertex mesh
				// into the square.
				Assert.Equal(4, b.GetComponent<MeshFilter>().sharedMesh.vertexCount);
				// A renderer with no mesh to edit gets the prompt.
				Selection.activeGameObject = c;
				typeof(GDUVEditor).GetMethod("OnSelectionChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
				Event.current = new Event { type = EventType.Layout };
				typeof(GDUVEditor).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
				FieldInfo last = typeof(GUI).Assembly.GetType("UnityEngine.ControlInput").GetField("lastLabel", BindingFlags.Static | BindingFlags.NonPublic);
				Assert.Equal("Please select a GameObject holding a mesh.", last.GetValue(null));
			}
			finally
			{
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				Selection.activeGameObject = null;
				Object.DestroyImmediate(a);
				Object.DestroyImmediate(b);
				Object.DestroyImmediate(c);
			}
		}

		[Fact]
		public void GameDrawUVEditorDrawsASkinnedMesh()
		{
			System.IO.Directory.CreateDirectory("Assets");
			GameObject fan = Fan("fan", 4), skinned = new GameObject("skinned");
			var renderer = skinned.AddComponent<SkinnedMeshRenderer>();
			renderer.sharedMesh = fan.GetComponent<MeshFilter>().sharedMesh;
			// The skinned object has no MeshFilter, so its mesh is reached only through the
			// renderer.
			renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
			try
			{
				Selection.activeGameObject = skinned;
				GDUVEditor.Init();
				// The test runs a Layout pass and then a Repaint pass, and it passes if neither
				// throws.
				foreach (EventType type in new[] { EventType.Layout, EventType.Repaint })
				{
					Event.current = new Event { type = type };
					typeof(GDUVEditor).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GDUVEditor.activeWindow, null);
				}
			}
			finally
			{
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				Selection.activeGameObject = null;
				Object.DestroyImmediate(fan);
				Object.DestroyImmediate(skinned);
			}
		}

		[Fact]
		public void BetaUVEditorForgetsTheBoxedPointsOfTheObjectSelectedBefore()
		{
			// All six points of a (at window 0, 800) are boxed; then point 0 of the triangle b is dragged to (100, 0).
			System.IO.Directory.CreateDirectory("Assets");
			GameObject a = Fan("a", 6), b = Fan("b", 3);
			MethodInfo onGUI = typeof(GameDrawEditor.UVEditor).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic);
			try
			{
				Selection.activeGameObject = a;
				GameDrawEditor.UVEditor.Init();
				// The window that Init just opened is taken to be the last one in the list.
				EditorWindow window = HostEditors.Windows.Last();
				foreach (var e in new[] { new Event { type = EventType.MouseDown, mousePosition = new Vector2(0, 820) },
					new Event { type = EventType.MouseDrag, mousePosition = new Vector2(10, 840) }, new Event { type = EventType.MouseUp, mousePosition = new Vector2(10, 840) } })
				{
					Event.current = e;
					onGUI.Invoke(window, null);
				}
				Selection.activeGameObject = b;
				HostEditors.Invoke(window, "OnSelectionChange");
				// The value "100,0" is queued for the control named "Window 0", and that input
				// drags point 0 of b.
				HostScript.Sets["Window 0"] = "100,0";
				Event.current = new Event { type = EventType.Repaint };
				onGUI.Invoke(window, null);
				Vector2[] uv = b.GetComponent<MeshFilter>().sharedMesh.uv;
				// The assertion pairs window position (100, 0) with UV (0.125, 1). The other two
				// points stay at zero, which shows that the points boxed on a were not carried
				// over to b.
				Assert.Equal(new[] { new Vector2(0.125f, 1), Vector2.zero, Vector2.zero }, uv);
			}
			finally
			{
				HostScript.EndFrame();
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				Selection.activeGameObject = null;
				Object.DestroyImmediate(a);
				Object.DestroyImmediate(b);
			}
		}

		[Fact]
		public void ClosingTheUVEditorsLeavesOtherSceneHandlers()
		{
			System.IO.Directory.CreateDirectory("Assets");
			Selection.activeGameObject = null;
			SceneView.OnSceneFunc other = view => { };
			SceneView.onSceneGUIDelegate += other;
			try
			{
				// Opened twice, the GameDraw UV Editor hooks its handler twice beside the other one.
				GDUVEditor.Init();
				GDUVEditor.Init();
				GameDrawEditor.UVEditor.Init();
				// Each window gets an Update call before it closes, so any handler those calls
				// hook is also in place when the windows close.
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) HostEditors.Invoke(w, "Update");
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				// Only other and delegates aimed at either editor are kept. After closing, the
				// list must hold just other, so every copy from the editors is gone, the duplicate
				// included.
				Assert.Equal(new System.Delegate[] { other }, SceneView.onSceneGUIDelegate.GetInvocationList().Where(d => d.Equals(other) || d.Target is GDUVEditor || d.Target is GameDrawEditor.UVEditor));
			}
			finally
			{
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				// Removing the extra handler restores the delegate for the tests that follow.
				SceneView.onSceneGUIDelegate -= other;
			}
		}
	}
}
