using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// UV editing (issue 8) through the host. UVs are read back from the mesh saved with "Save Mesh".
	public class UVEditingTests
	{
		static readonly string[] UVTab = { "load Assets/cube.obj", "select cube", "frame", "press Enable/Disable GameDraw", "frame", "press Edit mesh UV", "frame" };

		internal static string[] Save(string asset)
		{
			return new[] { "press General information about your mesh", "frame", "press Save Mesh", "file Assets/" + asset, "frame" };
		}

		internal static HostRun Run(params string[] script)
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			string output = host.Run(script);
			Assert.True(host.ExitCode == 0 && !output.Contains("Error"), output);
			return host;
		}

		internal static Vector2[] UVs(HostRun host, string asset, string channel = "m_UV")
		{
			JsonArray items = JsonNode.Parse(File.ReadAllText(Path.Combine(host.Folder, "Assets", asset)))[channel]?["$items"] as JsonArray;
			return items == null ? new Vector2[0] : items.Select(p => new Vector2(p["x"].GetValue<float>(), p["y"].GetValue<float>())).ToArray();
		}

		internal static void Near(Vector2 expected, Vector2 actual)
		{
			Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
		}

		// The cube's faces each have UVs (0,0) (1,0) (1,1) (0,1) on their four vertices.
		static readonly Vector2[] Quad = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };

		static void EachFace(Vector2[] uv, System.Func<Vector2, Vector2> f)
		{
			Assert.Equal(24, uv.Length);
			for (int i = 0; i < 24; i++) Near(f(Quad[i % 4]), uv[i]);
		}

		static Vector2 Rot(Vector2 p, float degrees)
		{
			float a = degrees * Mathf.Deg2Rad;
			return new Vector2(p.x * Mathf.Cos(a) - p.y * Mathf.Sin(a), p.x * Mathf.Sin(a) + p.y * Mathf.Cos(a));
		}

		[Fact]
		public void UVTabTransformsLiveFromTheBaseAndWithApply()
		{
			// One live drag of the rotate field through 10 then 20 degrees ends at 20, not 30; a later
			// drag starts from there. Then Apply translates (100 x 0.01) and scales.
			HostRun host = Run(UVTab.Concat(new[] { "set \"Rotate UV\" 0,0,10", "frame", "set \"Rotate UV\" 0,0,20", "frame", "frame" }).Concat(Save("a.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "set \"Scale UV\" 2,1", "frame", "set \"Scale UV\" 3,1", "frame", "frame" }).Concat(Save("b.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "set \"Instant Update\" false", "frame",
					"set \"Translate UV\" 100,0", "frame", "press Translate", "frame",
					"set \"Scale UV\" 1,2", "frame", "press Scale", "frame" }).Concat(Save("c.asset")).ToArray());
			EachFace(UVs(host, "a.asset"), p => Rot(p, 20));
			EachFace(UVs(host, "b.asset"), p => Vector2.Scale(Rot(p, 20), new Vector2(3, 1)));
			EachFace(UVs(host, "c.asset"), p => Vector2.Scale(Vector2.Scale(Rot(p, 20), new Vector2(3, 1)) + new Vector2(1, 0), new Vector2(1, 2)));
		}

		[Fact]
		public void UVTabRotate90AndFlips()
		{
			HostRun host = Run(UVTab.Concat(new[] { "press Rotate 90", "frame" }).Concat(Save("r.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "press Flip X", "frame" }).Concat(Save("x.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "press Flip Y", "frame" }).Concat(Save("y.asset")).ToArray());
			EachFace(UVs(host, "r.asset"), p => new Vector2(-p.y, p.x));
			EachFace(UVs(host, "x.asset"), p => new Vector2(-p.y, -p.x));
			EachFace(UVs(host, "y.asset"), p => new Vector2(p.y, -p.x));
		}

		[Fact]
		public void UVTabProjectionsOnKnownVertices()
		{
			HostRun host = Run(UVTab.Concat(new[] { "press Make Planar", "frame" }).Concat(Save("p.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "set \"Cubic Map (Size)\" 2,2,2", "frame", "press Make Cubic", "frame" }).Concat(Save("c.asset"))
				.Concat(new[] { "press Edit mesh UV", "frame", "press Make Spherical", "frame" }).Concat(Save("s.asset")).ToArray());
			// Vertex 2 of the cube is (0.5, 0.5, -0.5) on the -z face; vertex 12 (-0.5, 0.5, -0.5) is on the top face.
			Near(new Vector2(1, 0), UVs(host, "p.asset")[2]);
			Near(new Vector2(0.75f, 0.75f), UVs(host, "c.asset")[2]);
			Near(new Vector2(0.25f, 0.25f), UVs(host, "c.asset")[12]);
			float v = Mathf.Acos(0.5f) / Mathf.PI;
			Near(new Vector2(Mathf.Atan2(-0.5f, 0.5f) / Mathf.PI / 2 + 0.5f, v), UVs(host, "s.asset")[2]);
		}

		[Fact]
		public void UVTabWorksOnTheSelectionAndGeneratesLightmapUVs()
		{
			HostRun host = Run(UVTab.Concat(new[] { "press Edit your mesh", "frame", "menu GameDraw/Modelling/Selection/Triangle", "click 400 300",
				"press Edit mesh UV", "frame", "set \"Instant Update\" false", "frame", "set \"Translate UV\" 0,50", "frame", "press Translate", "frame" })
				.Concat(Save("t.asset")).Concat(new[] { "press Edit mesh UV", "frame", "press Generate Lightmap UVs", "frame" }).Concat(Save("l.asset")).ToArray());
			// Triangle 0 is vertices 0, 1 and 2; their copies at the same corners on other faces move too, vertex 3 does not.
			Vector2[] uv = UVs(host, "t.asset");
			Near(new Vector2(0, 0.5f), uv[0]);
			Near(new Vector2(1, 1.5f), uv[2]);
			Near(new Vector2(0, 1), uv[3]);
			Vector2[] uv2 = UVs(host, "l.asset", "m_UV2");
			Assert.Equal(36, uv2.Length);
			Assert.All(uv2, p => Assert.True(p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1));
		}

		[Fact]
		public void UVEditorWindowUnwrapsUndoesRedoesAndSavesPng()
		{
			HostRun host = Run("load Assets/cube.obj", "select cube", "menu GameDraw/UV Editor", "frame",
				"press Unwrap", "frame", "dump", "press Undo", "frame", "dump", "press Redo", "frame", "dump",
				"press Unwrap UVs", "frame", "set \"Pack Margin\" 0.25", "press Unwrap#2", "frame",
				"press Save Texture", "frame", "set \"Size (px)\" 64,32", "file Assets/uv.png", "press Save PNG", "frame", "dump");
			string[] counts = host.Output.Split('\n').Where(l => l.Contains("mesh 'cube'")).Select(l => l.Split(" triangles")[0].Trim()).ToArray();
			Assert.Equal(new[] { "mesh 'cube' vertices 36", "mesh 'cube' vertices 24", "mesh 'cube' vertices 36", "mesh 'cube' vertices 36" }, counts);
			Assert.Contains("windows: GDUVEditor", host.Output);
			var png = new Texture2D(1, 1);
			Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(host.Folder, "Assets/uv.png"))));
			Assert.Equal(64, png.width);
			Assert.Equal(32, png.height);
			// Twelve triangles take cells 0.25 wide; the margin is held to half a cell, so the first
			// triangle's long edge runs along v = 0.0625 (y = 2) from u = 0.0625 to 0.1875 (x = 4 to 12).
			Assert.Equal(Color.cyan, png.GetPixel(6, 2));
			Assert.Equal(0f, png.GetPixel(6, 6).a);
		}

		[Fact]
		public void UVEditorWindowMaterialsPanelAndPaintTexture()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			host.Write("Assets/red.mat", "{\"$t\":\"UnityEngine.Material, UnityStandIn\",\"$name\":\"red\",\"$id\":0}");
			string output = host.Run("load Assets/cube.obj", "select cube", "menu GameDraw/UV Editor", "frame",
				"set Material Assets/red.mat", "frame", "press Paint Texture", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("materials red", output);
			Assert.Contains("windows: GDUVEditor, SOLRABEXTexturePainterWindow", output);
		}

		[Fact]
		public void SavePngEndsOnNegativeUVs()
		{
			// Flipped and turned 30 degrees, lines start between -1 and 0 px and run to the right.
			HostRun host = Run(UVTab.Concat(new[] { "press Flip X", "frame", "set \"Rotate UV\" 0,0,30", "frame", "frame",
				"menu GameDraw/UV Editor", "frame", "press Save Texture", "frame", "set \"Size (px)\" 32,32", "file Assets/flip.png", "press Save PNG", "frame" }).ToArray());
			var png = new Texture2D(1, 1);
			Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(host.Folder, "Assets/flip.png"))));
			Assert.Equal(32, png.width);
		}

		[Fact]
		public void BetaUVEditorDragsPointsAlongOneAxisWritesUV2AndUnwraps()
		{
			string[] enable = { "frame", "press Enable/Disable GameDraw", "frame" };
			// The window is 800 wide, so UV 2 at (1, 1) is the point window at (800, 0); moving it to x 400 gives u 0.5.
			HostRun host = Run(new[] { "load Assets/cube.obj", "select cube", "menu Window/UV Editor", "frame", "set \"Window 2\" 400,0", "frame",
				"press Unwrap", "frame 2", "press UV2", "frame", "set \"Window 5\" 0,800", "frame" }.Concat(enable).Concat(Save("w.asset")).ToArray());
			Assert.Equal(36, UVs(host, "w.asset").Length);
			Vector2[] uv2 = UVs(host, "w.asset", "m_UV2");
			Near(new Vector2(0, 0), uv2[5]);
			Near(UVs(host, "w.asset")[4], uv2[4]);

			host = Run(new[] { "load Assets/cube.obj", "select cube", "menu Window/UV Editor", "frame", "set \"Window 2\" 400,0", "frame" }.Concat(enable).Concat(Save("x.asset")).ToArray());
			Near(new Vector2(0.5f, 1), UVs(host, "x.asset")[2]);
		}

		// A unit quad whose UVs are (0.2, 0.2) (0.6, 0.2) (0.6, 0.6) (0.2, 0.6); triangles 0 1 2 and 0 2 3.
		const string QuadObj = "o quad\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0.2 0.2\nvt 0.6 0.2\nvt 0.6 0.6\nvt 0.2 0.6\nf 4/4 3/3 2/2 1/1\n";

		static HostRun RunQuad(params string[] script)
		{
			var host = new HostRun();
			host.Write("Assets/quad.obj", QuadObj);
			string output = host.Run(new[] { "load Assets/quad.obj", "select quad", "frame", "press Enable/Disable GameDraw", "frame" }.Concat(script).ToArray());
			Assert.True(host.ExitCode == 0 && !output.Contains("Error"), output);
			return host;
		}

		// Where a UV lies in the GameDraw UV Editor window at its start-up zoom (1.95) and scroll (970, 485).
		static string At(float u, float v, float dx = 0, float dy = 0)
		{
			return (u * 487.5f + 25 + dx).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + ((1 - v) * 487.5f + 32.5f + dy).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void GameDrawUVEditorSelectsByClickAndBoxAndItsToolsMoveRotateAndScale()
		{
			// Move tool: click vertex 1 and drag it 0.1 right; click edge 1-2 and drag it 0.1 up; click
			// triangle 0 2 3 and drag it 0.1 left. Then a box round all and a 90 px rotate drag (90
			// degrees about the box centre (0.4, 0.45)); a new box and a scale drag of 100 px right and up,
			// whose eight drag steps each scale by 1 + 0.0125 k.
			HostRun host = RunQuad(new[] { "menu GameDraw/UV Editor", "frame", "press Move", "frame",
				"click " + At(0.55f, 0.25f) + " window", "drag " + At(0.6f, 0.2f) + " " + At(0.7f, 0.2f) + " window",
				"press Edge", "frame", "click " + At(0.6f, 0.38f) + " window", "drag " + At(0.65f, 0.4f) + " " + At(0.65f, 0.5f) + " window",
				"press Triangle", "frame", "click " + At(0.3f, 0.5f) + " window", "drag " + At(0.4f, 0.45f) + " " + At(0.3f, 0.45f) + " window" }
				.Concat(Save("s1.asset")).Concat(new[] { "press Vertex", "frame", "press Rotate", "frame",
				"drag " + At(0.05f, 0.95f) + " " + At(0.95f, 0.05f) + " window", "drag " + At(0.4f, 0.45f) + " " + At(0.4f, 0.45f, 90) + " window",
				"press Scale", "frame", "drag " + At(0.05f, 0.95f) + " " + At(0.95f, 0.05f) + " window", "drag " + At(0.4f, 0.45f) + " " + At(0.4f, 0.45f, 100, -100) + " window" })
				.Concat(Save("s2.asset")).Concat(new[] { "press Undo", "frame" }).Concat(Save("s3.asset")).Concat(new[] { "press Redo", "frame" }).Concat(Save("s4.asset")).ToArray());
			Vector2[] moved = UVs(host, "s1.asset");
			Near(new Vector2(0.1f, 0.2f), moved[0]);
			Near(new Vector2(0.7f, 0.3f), moved[1]);
			Near(new Vector2(0.5f, 0.7f), moved[2]);
			Near(new Vector2(0.1f, 0.6f), moved[3]);
			float f = 1;
			for (int k = 1; k <= 8; k++) f *= 1 + 0.0125f * k;
			Near(new Vector2(0.4f + 0.25f * f, 0.45f - 0.3f * f), UVs(host, "s2.asset")[0]);
			// Each box registered an undo step: undo goes back to the rotated UVs, redo forward again.
			Near(new Vector2(0.65f, 0.15f), UVs(host, "s3.asset")[0]);
			Near(new Vector2(0.4f + 0.25f * f, 0.45f - 0.3f * f), UVs(host, "s4.asset")[0]);
		}

		[Fact]
		public void BetaUVEditorBoxSelectsAndMovesTheSelection()
		{
			// The window is 800 wide: UV (u, v) is the point window at (800u, 800(1 - v)), picked 30 px lower.
			HostRun host = RunQuad(new[] { "menu Window/UV Editor", "frame", "drag 100 500 600 700 window", "set \"Window 0\" 240,640", "frame" }
				.Concat(Save("b.asset")).ToArray());
			Vector2[] uv = UVs(host, "b.asset");
			Near(new Vector2(0.3f, 0.2f), uv[0]);
			Near(new Vector2(0.7f, 0.2f), uv[1]);
			Near(new Vector2(0.6f, 0.6f), uv[2]);
		}

		[Fact]
		public void BetaUVEditorDragsAPressedSelectedPointWithTheSelection()
		{
			// Points 0 and 1 boxed, then point 1's window (480, 640) pressed and dragged 40 px right: both gain u 0.05.
			HostRun host = RunQuad(new[] { "menu Window/UV Editor", "frame", "drag 100 650 600 700 window", "drag 482 642 522 642 window" }
				.Concat(Save("d.asset")).ToArray());
			Vector2[] uv = UVs(host, "d.asset");
			Near(new Vector2(0.25f, 0.2f), uv[0]);
			Near(new Vector2(0.65f, 0.2f), uv[1]);
			Near(new Vector2(0.6f, 0.6f), uv[2]);
		}

		[Fact]
		public void UVPngHasTheSizeAndTheWireframe()
		{
			Vector2[] uv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(-0.01f, 0.5f) };
			Texture2D img = SaveUVTexture.buildUVTexture(16, 8, Color.red, uv, new[] { 0, 1, 2, 0, 3, 2 });
			Assert.Equal(16, img.width);
			Assert.Equal(8, img.height);
			Assert.Equal(Color.red, img.GetPixel(8, 0));
			Assert.Equal(Color.red, img.GetPixel(8, 4));
			Assert.Equal(Color.clear, img.GetPixel(3, 4));
			// The corner at u = -0.01 lies in the column left of 0, which wraps to the last column.
			Assert.Equal(Color.red, img.GetPixel(15, 4));
		}
	}
}
