using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	[CollectionDefinition("UVEditorWindows", DisableParallelization = true)]
	public class UVEditorWindowsCollection { }

	// The host runs only Layout events in editor windows, so the mouse work of the two UV editor
	// windows (click, box and the tools) is driven here, in this process, event by event as the editor
	// would send them.
	[Collection("UVEditorWindows")]
	public class UVEditorWindowTests
	{
		GameObject go;

		// A quad with UVs (0.2, 0.2) .. (0.6, 0.6), triangles 0 1 2 and 0 2 3, selected.
		void Setup(bool select = true)
		{
			foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
			HostScript.Presses.Clear();
			HostScript.Sets.Clear();
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) };
			mesh.uv = new[] { new Vector2(0.2f, 0.2f), new Vector2(0.6f, 0.2f), new Vector2(0.6f, 0.6f), new Vector2(0.2f, 0.6f) };
			mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateNormals();
			go = new GameObject("quad");
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Diffuse")) };
			Selection.activeGameObject = select ? go : null;
		}

		Vector2[] UV { get { return go.GetComponent<MeshFilter>().sharedMesh.uv; } }

		static void Gui(EditorWindow w, EventType type, Vector2 at = default(Vector2), Vector2 delta = default(Vector2), string press = null)
		{
			if (press != null) HostScript.Presses.Add(press);
			Event.current = new Event { type = type, mousePosition = at, delta = delta, button = 0, clickCount = 1 };
			w.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w, null);
			HostScript.EndFrame();
		}

		static List<int> Field(EditorWindow w, string name)
		{
			return (List<int>)w.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(w);
		}

		// Where a UV lies in the GameDraw UV Editor at its start-up zoom (1.95) and scroll (970, 485).
		static Vector2 At(float u, float v) { return new Vector2(u * 487.5f + 25, (1 - v) * 487.5f + 32.5f); }

		static void Near(Vector2 expected, Vector2 actual) { UVEditingTests.Near(expected, actual); }

		[Fact]
		public void GameDrawUVEditorSelectsByClickAndBox()
		{
			Setup();
			GDUVEditor.Init();
			GDUVEditor w = GDUVEditor.activeWindow;
			Gui(w, EventType.Layout);
			Gui(w, EventType.MouseDown, At(0.55f, 0.25f));
			Assert.Equal(new[] { 1 }, Field(w, "vertices"));
			Gui(w, EventType.Layout, press: "Edge");
			Gui(w, EventType.MouseDown, At(0.58f, 0.4f));
			Assert.Equal(new[] { 1 }, Field(w, "edges"));
			Gui(w, EventType.Layout, press: "Triangle");
			Gui(w, EventType.MouseDown, At(0.25f, 0.5f));
			Assert.Equal(new[] { 3 }, Field(w, "triangles"));
			// A box (with a tool other than Pan) from (0.1, 0.1) to (0.4, 0.7) takes vertices 0 and 3.
			Gui(w, EventType.Layout, press: "Vertex");
			Gui(w, EventType.Layout, press: "Move");
			Gui(w, EventType.MouseDown, At(0.1f, 0.1f));
			Gui(w, EventType.MouseDrag, At(0.4f, 0.7f), At(0.4f, 0.7f) - At(0.1f, 0.1f));
			Gui(w, EventType.MouseUp, At(0.4f, 0.7f));
			Assert.Equal(new[] { 0, 3 }, Field(w, "vertices").OrderBy(i => i));
		}

		// A box from UV (0.1, 0.1) to (0.8, 0.8), around all four UVs.
		static void Box(EditorWindow w)
		{
			Gui(w, EventType.MouseDown, At(0.1f, 0.1f));
			Gui(w, EventType.MouseDrag, At(0.8f, 0.8f), At(0.8f, 0.8f) - At(0.1f, 0.1f));
			Gui(w, EventType.MouseUp, At(0.8f, 0.8f));
		}

		[Fact]
		public void GameDrawUVEditorToolsMoveRotateAndScaleTheSelectionAndUndoRedo()
		{
			Setup();
			GDUVEditor.Init();
			GDUVEditor w = GDUVEditor.activeWindow;
			Gui(w, EventType.Layout, press: "Move");
			Box(w);
			Assert.Equal(4, Field(w, "vertices").Count);
			// Drag the handle at the selection's centre (0.4, 0.4) by 48.75 px right: u grows by 0.1.
			Gui(w, EventType.MouseDown, At(0.4f, 0.4f));
			Gui(w, EventType.MouseDrag, At(0.5f, 0.4f), new Vector2(48.75f, 0));
			Gui(w, EventType.MouseUp, At(0.5f, 0.4f));
			Near(new Vector2(0.3f, 0.2f), UV[0]);
			Near(new Vector2(0.7f, 0.6f), UV[2]);
			// Rotate: one drag event of 90 px turns the UVs 90 degrees about the centre (0.5, 0.4).
			Gui(w, EventType.Layout, press: "Rotate");
			Gui(w, EventType.MouseDown, At(0.5f, 0.4f));
			Gui(w, EventType.MouseDrag, At(0.5f, 0.4f), new Vector2(90, 0));
			Gui(w, EventType.MouseUp, At(0.5f, 0.4f));
			Near(new Vector2(0.7f, 0.2f), UV[0]);
			Near(new Vector2(0.3f, 0.6f), UV[2]);
			// Scale: a new box, then 100 px right and 100 px up give 1.1 on both axes about the centre.
			Gui(w, EventType.Layout, press: "Scale");
			Box(w);
			Gui(w, EventType.MouseDown, At(0.5f, 0.4f));
			Gui(w, EventType.MouseDrag, At(0.5f, 0.4f), new Vector2(100, -100));
			Gui(w, EventType.MouseUp, At(0.5f, 0.4f));
			Near(new Vector2(0.72f, 0.18f), UV[0]);
			// Each box registered an undo step: undo goes back to the rotated and then the first UVs, redo forward again.
			Gui(w, EventType.Layout, press: "Undo");
			Near(new Vector2(0.7f, 0.2f), UV[0]);
			Gui(w, EventType.Layout, press: "Undo");
			Near(new Vector2(0.2f, 0.2f), UV[0]);
			Gui(w, EventType.Layout, press: "Redo");
			Gui(w, EventType.Layout, press: "Redo");
			Near(new Vector2(0.72f, 0.18f), UV[0]);
		}

		[Fact]
		public void BetaUVEditorBoxSelectsAndMovesTheSelection()
		{
			Setup();
			UVEditor.Init();
			UVEditor w = (UVEditor)HostEditors.Windows.Last();
			// The window is 800 wide: UV (u, v) is the point window at (800u, 800(1 - v)), picked 30 px lower.
			Gui(w, EventType.MouseDown, new Vector2(100, 500));
			Gui(w, EventType.MouseDrag, new Vector2(600, 700));
			Gui(w, EventType.MouseUp, new Vector2(600, 700));
			Assert.Equal(new[] { 0, 1 }, w.selection);
			HostScript.Sets["Window 0"] = "240,640";
			Gui(w, EventType.Layout);
			Near(new Vector2(0.3f, 0.2f), UV[0]);
			Near(new Vector2(0.7f, 0.2f), UV[1]);
			Near(new Vector2(0.6f, 0.6f), UV[2]);
		}

		[Fact]
		public void GameDrawUVEditorAsksForAMeshWhenNothingIsSelected()
		{
			Setup(false);
			GDUVEditor.Init();
			Gui(GDUVEditor.activeWindow, EventType.Layout);
			FieldInfo last = typeof(GUI).Assembly.GetType("UnityEngine.ControlInput").GetField("lastLabel", BindingFlags.Static | BindingFlags.NonPublic);
			Assert.Equal("Please select a GameObject holding a mesh.", last.GetValue(null));
		}
	}
}
