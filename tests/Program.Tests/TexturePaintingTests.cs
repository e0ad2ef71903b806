using System.IO;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// The host sends mouse events to the scene view only, so the canvas jobs drive the painter window's OnGUI
	// here, as the editor does: a Layout pass, then the event. Canvas pixel (x, y) is at window point (120 + x, 10 + y).
	public class TexturePaintingTests
	{
		static SOLRABEXTexturePainterWindow window;

		static Texture2D LoadedPng(int size)
		{
			var white = new Texture2D(size, size);
			for (int y = 0; y < size; y++)
				for (int x = 0; x < size; x++) white.SetPixel(x, y, Color.white);
			var tex = new Texture2D(2, 2);
			tex.LoadImage(white.EncodeToPNG());
			return tex;
		}

		// Opens the painter on a loaded PNG (inst3D's entry), with the tool icons the tool column loads.
		static Texture2D Open(int size = 128)
		{
			Directory.CreateDirectory("Assets");
			string icons = GUIHelper.GetGameDrawPath() + "/TexturePainter/Icons/";
			Directory.CreateDirectory(icons);
			foreach (string tool in System.Enum.GetNames(typeof(PainterEditor.Toolset)))
				if (!File.Exists(icons + tool + ".png")) File.WriteAllBytes(icons + tool + ".png", new Texture2D(2, 2).EncodeToPNG());
			Texture2D tex = LoadedPng(size);
			PainterEditor.mode = PainterEditor.PaintMode.Canvas;
			SOLRABEXTexturePainterWindow.Init(tex);
			window = EditorWindow.GetWindow<SOLRABEXTexturePainterWindow>();
			Gui(EventType.Repaint, 0, 0);
			return tex;
		}

		static void Gui(EventType type, float x, float y)
		{
			Event.current = new Event { type = EventType.Layout };
			window.OnGUI();
			Event.current = new Event { type = type, mousePosition = new Vector2(120 + x, 10 + y), clickCount = 1 };
			window.OnGUI();
			HostScript.EndFrame();
		}

		static void Press(string label) { HostScript.Presses.Add(label); Gui(EventType.Repaint, 0, 0); }
		static void Click(float x, float y) { Gui(EventType.MouseDown, x, y); Gui(EventType.MouseUp, x, y); }

		static void Drag(float x1, float y1, float x2, float y2)
		{
			Gui(EventType.MouseDown, x1, y1);
			for (int i = 1; i <= 8; i++) Gui(EventType.MouseDrag, x1 + (x2 - x1) * i / 8, y1 + (y2 - y1) * i / 8);
			Gui(EventType.MouseUp, x2, y2);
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
		public void EachToolPaintsOnALoadedPng()
		{
			Texture2D tex = Open();
			Press("Brush");
			HostScript.Sets["Color"] = "1,0,0,1";
			Gui(EventType.Repaint, 0, 0);
			Drag(10, 10, 50, 10);
			Assert.Equal(Color.red, tex.GetPixel(30, 118));
			HostScript.Sets["Color"] = "0,0,0,1";
			Gui(EventType.Repaint, 0, 0);
			Press("Line");
			Click(10, 20); Click(50, 20);
			Assert.True(Black(tex, 30, 108));
			Press("Rect");
			Click(10, 30); Click(40, 50);
			Assert.True(Black(tex, 25, 98) && Black(tex, 10, 88) && Black(tex, 40, 88) && Black(tex, 25, 78));
			Assert.False(Black(tex, 25, 88));
			Press("Circle");
			Click(90, 40); Click(100, 40);
			Assert.True(Black(tex, 100, 88) && Black(tex, 80, 88) && Black(tex, 90, 98));
			Assert.False(Black(tex, 90, 88));
			Press("Triangle");
			Click(10, 70); Click(50, 70); Click(30, 100);
			Assert.True(Near(tex, 30, 58) && Near(tex, 20, 43) && Near(tex, 40, 43));
			Assert.False(Black(tex, 30, 43));
			Press("Polygon");
			Click(70, 70); Click(110, 70); Click(110, 100);
			Assert.True(Black(tex, 90, 58) && Black(tex, 110, 43));
			Assert.False(Black(tex, 90, 43));
		}

		[Fact]
		public void FloodFillFillsTheClosedShapeOnly()
		{
			Texture2D tex = Open();
			Press("Rect");
			Click(10, 30); Click(40, 50);
			Press("FloodFill");
			Click(25, 40);
			Assert.True(Black(tex, 25, 88) && Black(tex, 11, 79));
			Assert.False(Black(tex, 9, 88));
			Assert.False(Black(tex, 60, 60));
		}

		[Fact]
		public void EraserClearsAlongTheStroke()
		{
			Texture2D tex = Open(64);
			Press("Eraser");
			Drag(5, 32, 60, 32);
			Assert.Equal(0f, tex.GetPixel(30, 32).a);
			Assert.Equal(Color.white, tex.GetPixel(30, 50));
		}

		[Fact]
		public void UndoThenRedoBringsTheStrokeBack()
		{
			Texture2D tex = Open(64);
			Press("Brush");
			Drag(5, 32, 60, 32);
			Assert.True(Black(tex, 30, 32));
			Press("Undo");
			Assert.Equal(Color.white, tex.GetPixel(30, 32));
			Press("Redo");
			Assert.True(Black(tex, 30, 32));
			Press("Undo");
			Assert.Equal(Color.white, tex.GetPixel(30, 32));
		}

		[Fact]
		public void SaveWritesAPngThatReadsBack()
		{
			Texture2D tex = Open(64);
			Press("Brush");
			Drag(5, 20, 60, 40);
			string path = "Assets/painter-save-test.png";
			HostScript.Files.Enqueue(path);
			Press("Save");
			var back = new Texture2D(2, 2);
			Assert.True(back.LoadImage(File.ReadAllBytes(path)));
			File.Delete(path);
			Assert.Equal(tex.GetPixels(), back.GetPixels());
			Assert.Contains(Color.black, back.GetPixels());
		}

		[Fact]
		public void ObjectModePaintsTheSelectedObjectAtTheHitUv()
		{
			Open(32);
			Press("Brush");
			GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
			quad.transform.position = new Vector3(0, 0, -8);
			Texture2D tex = LoadedPng(32);
			quad.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
			Selection.activeGameObject = quad;
			HostScript.Sets["PaintMode"] = "Object";
			Gui(EventType.Repaint, 0, 0);
			try
			{
				Assert.Same(tex, PainterEditor.editedTexture);
				// The quad is 2 units from the camera: 260 px a unit, so x 335..465 at y 300 runs u 0.25..0.75 at v 0.5.
				foreach (var e in new[] { EventType.MouseDown, EventType.MouseDrag, EventType.MouseDrag, EventType.MouseUp })
				{
					float x = e == EventType.MouseDown ? 335 : 465;
					Event.current = new Event { type = e, mousePosition = new Vector2(x, 300), clickCount = 1 };
					window.OnSceneGUI(SceneView.lastActiveSceneView);
				}
				Assert.True(Black(tex, 16, 16) && Black(tex, 9, 16) && Black(tex, 23, 16));
				Assert.False(Black(tex, 16, 4));
			}
			finally
			{
				PainterEditor.mode = PainterEditor.PaintMode.Canvas;
				Object.DestroyImmediate(quad);
			}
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
		public void APngThatIsNotReadableShowsTheNotification()
		{
			var host = new HostRun();
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/tex.png"), LoadedPng(16).EncodeToPNG());
			string output = host.Run("load Assets/tex.png", "menu GameDraw/Texture Painting", "frame", "set Texture2D Assets/tex.png", "frame 2");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Notification: Please set the texture as readable", output);
		}
	}
}
