using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// The painter window's canvas gets `click`/`drag ... window` events: canvas pixel (x, y) is at window point
	// (120 + x, 10 + y), and pixel row = size - 1 - y. Results are read from the PNGs its Save button writes.
	public class TexturePaintingTests
	{
		// A fresh project with the tool column's icons (each tool answers to its icon's name).
		static HostRun Host()
		{
			var host = new HostRun();
			string icons = Path.Combine(host.Folder, "Assets/Plugins/GameDraw/TexturePainter/Icons");
			Directory.CreateDirectory(icons);
			foreach (string tool in Enum.GetNames(typeof(PainterEditor.Toolset)))
				File.WriteAllBytes(Path.Combine(icons, tool + ".png"), new Texture2D(2, 2).EncodeToPNG());
			return host;
		}

		// The painter on a new white canvas of size x size.
		static string[] Canvas(int size)
		{
			return new[] { "menu GameDraw/Texture Painting", "frame", "set w " + size, "set h " + size, "press Create", "frame" };
		}

		static string[] Press(string label) { return new[] { "press " + label, "frame" }; }
		static string[] Click(float x, float y) { return new[] { "click " + (120 + x) + " " + (10 + y) + " window" }; }
		static string[] Drag(float x1, float y1, float x2, float y2) { return new[] { "drag " + (120 + x1) + " " + (10 + y1) + " " + (120 + x2) + " " + (10 + y2) + " window" }; }
		static string[] Save(string name) { return new[] { "file Assets/" + name + ".png", "press Save", "frame" }; }

		// Runs the script and reads back each PNG named.
		static Texture2D[] Run(HostRun host, string[] saved, params string[][] script)
		{
			string output = host.Run(script.SelectMany(s => s).ToArray());
			Assert.True(host.ExitCode == 0, output);
			return saved.Select(name =>
			{
				var tex = new Texture2D(2, 2);
				Assert.True(tex.LoadImage(File.ReadAllBytes(Path.Combine(host.Folder, "Assets", name + ".png"))), output);
				return tex;
			}).ToArray();
		}

		static bool Black(Texture2D t, int x, int row) { return t.GetPixel(x, row) == Color.black; }

		// A line's pixel may land one off its ideal place.
		static bool Near(Texture2D t, int x, int row)
		{
			for (int dy = -1; dy <= 1; dy++)
				for (int dx = -1; dx <= 1; dx++)
					if (Black(t, x + dx, row + dy)) return true;
			return false;
		}

		[Fact]
		public void EachToolPaintsOnTheCanvasAndSaveWritesIt()
		{
			Texture2D tex = Run(Host(), new[] { "out" }, Canvas(128),
				Press("Brush"), new[] { "set Color 1,0,0,1", "frame" }, Drag(10, 10, 50, 10), new[] { "set Color 0,0,0,1", "frame" },
				Press("Line"), Click(10, 20), Click(50, 20),
				Press("Rect"), Click(10, 30), Click(40, 50),
				Press("Circle"), Click(90, 40), Click(100, 40),
				Press("Triangle"), Click(10, 70), Click(50, 70), Click(30, 100),
				Press("Polygon"), Click(70, 70), Click(110, 70), Click(110, 100),
				Save("out"))[0];
			Assert.Equal(128, tex.width);
			Assert.Equal(Color.red, tex.GetPixel(30, 117));
			Assert.True(Black(tex, 30, 107));
			Assert.True(Black(tex, 25, 97) && Black(tex, 10, 87) && Black(tex, 40, 87) && Black(tex, 25, 77));
			Assert.False(Black(tex, 25, 87));
			Assert.True(Black(tex, 100, 87) && Black(tex, 80, 87) && Black(tex, 90, 97));
			Assert.False(Black(tex, 90, 87));
			Assert.True(Near(tex, 30, 57) && Near(tex, 20, 42) && Near(tex, 40, 42));
			Assert.False(Black(tex, 30, 42));
			Assert.True(Black(tex, 90, 57) && Black(tex, 110, 42));
			Assert.False(Black(tex, 90, 42));
			Assert.Equal(Color.white, tex.GetPixel(60, 10));
		}

		[Fact]
		public void FloodFillFillsTheClosedShapeOnly()
		{
			Texture2D tex = Run(Host(), new[] { "out" }, Canvas(128), Press("Rect"), Click(10, 30), Click(40, 50),
				Press("FloodFill"), Click(25, 40), Save("out"))[0];
			Assert.True(Black(tex, 25, 88) && Black(tex, 11, 79));
			Assert.False(Black(tex, 9, 88));
			Assert.False(Black(tex, 60, 60));
		}

		[Fact]
		public void EraserClearsAlongTheStroke()
		{
			// A wide stroke down the left edge stops there and does not come in at the right edge.
			Texture2D tex = Run(Host(), new[] { "out" }, Canvas(64), Press("Eraser"), Drag(5, 32, 60, 32),
				new[] { "set Size(px): 4", "frame" }, Drag(0, 40, 0, 60), Save("out"))[0];
			Assert.Equal(0f, tex.GetPixel(30, 31).a);
			Assert.Equal(Color.white, tex.GetPixel(30, 50));
			Assert.Equal(0f, tex.GetPixel(2, 15).a);
			Assert.Equal(Color.white, tex.GetPixel(62, 15));
		}

		[Fact]
		public void UndoThenRedoBringsTheStrokeBack()
		{
			// A new stroke after an undo leaves nothing to redo, and a new canvas takes no undo from the last one.
			Texture2D[] t = Run(Host(), new[] { "stroke", "undo", "redo", "undo2", "redo2", "other" }, Canvas(64), Press("Brush"), Drag(5, 32, 60, 32), Save("stroke"),
				Press("Undo"), Save("undo"), Press("Redo"), Save("redo"), Press("Undo"), Save("undo2"),
				Drag(5, 20, 60, 20), Press("Redo"), Save("redo2"), Drag(5, 10, 60, 10), Press("Create"), Press("Undo"), Save("other"));
			Assert.True(Black(t[0], 30, 31));
			Assert.Equal(Color.white, t[1].GetPixel(30, 31));
			Assert.True(Black(t[2], 30, 31));
			Assert.Equal(Color.white, t[3].GetPixel(30, 31));
			Assert.True(Black(t[4], 30, 43));
			Assert.Equal(Color.white, t[4].GetPixel(30, 31));
			Assert.Equal(Color.white, t[5].GetPixel(30, 43));
		}

		[Fact]
		public void WithNoTextureTheToolsetAndSaveWaitForOne()
		{
			// The texture field emptied: a new size, Clear and Save do nothing, and a new canvas paints as before.
			Texture2D tex = Run(Host(), new[] { "out" }, Canvas(64), new[] { "set Texture2D None", "frame", "set Size(px): 4", "press Clear", "press Save", "frame" },
				Press("Create"), Press("Brush"), Drag(5, 32, 60, 32), Save("out"))[0];
			Assert.True(Black(tex, 30, 31));
			Assert.Equal(Color.white, tex.GetPixel(30, 50));
		}

		// An empty material slot cannot come from a loaded model, so the painter's panel runs here in Object mode
		// on a renderer made in code; the statics it uses are put back after.
		[Fact]
		public void ObjectModeListsTheTexturesPastAnEmptyMaterialSlot()
		{
			Directory.CreateDirectory("Assets");
			Event oldEvent = Event.current;
			var go = new GameObject("slots");
			var tex = new Texture2D(4, 4);
			go.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { null, new Material(Shader.Find("Diffuse")) { mainTexture = tex } };
			try
			{
				Event.current = new Event { type = EventType.Layout };
				Selection.activeGameObject = go;
				PainterEditor.mode = PainterEditor.PaintMode.Object;
				PainterEditor.Draw(new Rect(0, 0, 600, 600));
				Assert.Equal(new[] { tex }, PainterEditor.texList.textures);
				Assert.Same(tex, PainterEditor.editedTexture);
			}
			finally
			{
				HostScript.EndFrame();
				Event.current = oldEvent;
				Selection.activeGameObject = null;
				PainterEditor.mode = PainterEditor.PaintMode.Canvas;
				PainterEditor.texList = null;
				PainterEditor.editedTexture = null;
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		[Fact]
		public void ClosingThePainterLeavesOtherSceneViewHandlers()
		{
			SceneView.OnSceneFunc other = view => { };
			SceneView.onSceneGUIDelegate += other;
			try
			{
				SOLRABEXTexturePainterWindow.Init();
				SOLRABEXTexturePainterWindow.Init();
				EditorWindow.GetWindow<SOLRABEXTexturePainterWindow>().Close();
				Assert.Equal(new Delegate[] { other }, SceneView.onSceneGUIDelegate.GetInvocationList().Where(d => d.Equals(other) || d.Target is SOLRABEXTexturePainterWindow));
			}
			finally
			{
				SceneView.onSceneGUIDelegate -= other;
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
			}
		}

		[Fact]
		public void ObjectModePaintsTheSelectedObjectAtTheHitUv()
		{
			// A unit quad 2 units before the camera (260 px a unit), u along x: x 335..465 at y 300 runs u 0.25..0.75 at v 0.5 (the top of row s / 2 - 1).
			HostRun host = Host();
			host.Write("Assets/quad.obj", "o quad\nv 0.5 -0.5 -8\nv -0.5 -0.5 -8\nv -0.5 0.5 -8\nv 0.5 0.5 -8\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3 4/4\n");
			// The UV editor's Paint Texture gives the material a new texture and opens the painter on it.
			Texture2D tex = Run(host, new[] { "painted" }, new[] { "load Assets/quad.obj", "select quad", "add MeshCollider", "menu GameDraw/UV Editor", "frame",
				"press \"Paint Texture\"", "frame", "set PaintMode Object", "press Brush", "frame", "drag 335 300 465 300" }, Save("painted"))[0];
			int s = tex.width;
			Assert.True(Black(tex, s / 2, s / 2 - 1) && Black(tex, s * 9 / 32, s / 2 - 1) && Black(tex, s * 23 / 32, s / 2 - 1));
			Assert.False(Black(tex, s / 2, s / 8));
			Assert.False(Black(tex, s / 8, s / 2));
		}

		[Fact]
		public void FloodFillReachesTheEdgesOfItsRegion()
		{
			// A 6x4 texture split by a black column at x = 2: filling from the right part's corner fills it to the
			// texture's edges and stops at the column.
			var tex = new Texture2D(6, 4);
			for (int y = 0; y < 4; y++)
				for (int x = 0; x < 6; x++) tex.SetPixel(x, y, x == 2 ? Color.black : Color.white);
			new CanvasPainter().FloodFillArea(tex, 5, 3, Color.red);
			for (int y = 0; y < 4; y++)
			{
				Assert.Equal(Color.white, tex.GetPixel(0, y));
				Assert.Equal(Color.black, tex.GetPixel(2, y));
				Assert.Equal(Color.red, tex.GetPixel(3, y));
				Assert.Equal(Color.red, tex.GetPixel(5, y));
			}
		}

		[Fact]
		public void ATextureStampCopiesTheImageRowByRow()
		{
			// A 2 x 3 image of distinct colours, stamped once with its corner at (2, 1), and stamped along a line
			// from x 1 to x 3 at GUI y 4 (texture row 8 - 4) of a canvas of the same size.
			var image = new Texture2D(2, 3);
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 2; x++) image.SetPixel(x, y, new Color(x / 2f, y / 3f, 1));
			var painter = new CanvasPainter();
			var tex = new Texture2D(8, 8);
			Color before = tex.GetPixel(4, 1);
			painter.PaintTexture(image, tex, new Vector2(2, 1), 1);
			var line = new Texture2D(8, 8);
			painter.texture = line;
			painter.texRect = new Rect(0, 0, 8, 8);
			painter.DrawTextureBrush(1, 4, 3, 4, line, image, 1);
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 2; x++)
				{
					Assert.Equal(image.GetPixel(x, y), tex.GetPixel(2 + x, 1 + y));
					Assert.Equal(image.GetPixel(x, y), line.GetPixel(3 + x, 4 + y));
				}
			Assert.Equal(image.GetPixel(0, 2), line.GetPixel(1, 6));
			Assert.Equal(before, tex.GetPixel(4, 1));
		}

		[Fact]
		public void APngThatIsNotReadableShowsTheNotification()
		{
			var host = new HostRun();
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/tex.png"), new Texture2D(16, 16).EncodeToPNG());
			string output = host.Run("load Assets/tex.png", "menu GameDraw/Texture Painting", "frame", "set Texture2D Assets/tex.png", "frame 2");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Notification: Please set the texture as readable", output);
		}
	}
}
