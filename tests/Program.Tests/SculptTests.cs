using System.IO;
using System.Linq;
using GameDrawEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class SculptTests
	{
		// A 2 x 2 plane facing the camera, 3 x 3 quads (16 vertices, so the dump lists them), in the xy plane.
		static string Grid()
		{
			var sb = new System.Text.StringBuilder("o grid\n");
			for (int j = 0; j <= 3; j++)
				for (int i = 0; i <= 3; i++)
					sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "v {0} {1} 0\n", -1 + 2f * i / 3, -1 + 2f * j / 3));
			for (int j = 0; j < 3; j++)
				for (int i = 0; i < 3; i++)
				{
					int a = j * 4 + i + 1;
					sb.Append("f " + a + " " + (a + 4) + " " + (a + 5) + " " + (a + 1) + "\n");
				}
			return sb.ToString();
		}

		static string[] Start = { "load Assets/grid.obj", "select grid", "frame", "press Enable/Disable GameDraw", "frame", "press Sculpt", "frame",
			"set Size 0.5", "frame 2" };

		// The stroke runs along y = 1/3 (17 px above the centre) across the middle of the plane.
		const string Stroke = "drag 353 283 447 283";

		static string Run(HostRun host, params string[] script)
		{
			host.Write("Assets/grid.obj", Grid());
			string output = host.Run(Start.Concat(script).Concat(new[] { "dump" }).ToArray());
			Assert.True(host.ExitCode == 0, output);
			return output.Split('\n').Last(l => l.Contains("positions"));
		}

		[Fact]
		public void ADragPushesTheVerticesNearTheStrokeAlongTheNormal()
		{
			string gauss = Run(new HostRun(), Stroke);
			// The row under the stroke comes towards the camera (the normal is -z); the far rows stay.
			Assert.Contains("(-0.333, 0.333, -0.0", gauss);
			Assert.Contains("(0.333, -1, 0)", gauss);
			Assert.Contains("(0.333, 1, 0)", gauss);
			string needle = Run(new HostRun(), "set \" Type\" Needle", "frame 2", Stroke);
			Assert.Contains("(-0.333, 0.333, -0.0", needle);
			Assert.NotEqual(gauss, needle);
		}

		[Fact]
		public void ABrushIsCreatedAndPickedAndItsTextureDrivesTheStroke()
		{
			// A white brush texture means no pull anywhere (falloff 1 - grey), so once picked the stroke moves nothing.
			var host = new HostRun();
			var white = new Texture2D(32, 32);
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++) white.SetPixel(x, y, Color.white);
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/soft.png"), white.EncodeToPNG());
			string positions = Run(host, "load Assets/soft.png", "set Texture2D Assets/soft.png", "frame", "press \"Create New Brush\"", "frame 2",
				"press soft", "frame 2", Stroke);
			Assert.Contains("Assets/Plugins/GameDraw/Brushes/soft.asset", host.Output);
			Assert.DoesNotContain("-0.0", positions);
		}

		[Fact]
		public void ABrushOfAnyRadiusIsSampledAcrossItsWholeTexture()
		{
			// White but for a black centre: a click right on vertex (-1/3, 1/3) at radius 0.5 reads the centre and pulls it.
			var host = new HostRun();
			var dot = new Texture2D(32, 32);
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++) dot.SetPixel(x, y, x >= 12 && x < 20 && y >= 12 && y < 20 ? Color.black : Color.white);
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/dot.png"), dot.EncodeToPNG());
			string positions = Run(host, "load Assets/dot.png", "set Texture2D Assets/dot.png", "frame", "press \"Create New Brush\"", "frame 2",
				"press dot", "frame 2", "click 383 283");
			Assert.Contains("(-0.333, 0.333, -0.0", positions);
		}

		[Fact]
		public void FreeMoveShiftsTheVerticesByTheDragInMeshUnits()
		{
			// The stroke runs 94 px (under 2 units) to the right at pull 0.0057 a step: the row under it moves right by
			// about 0.005, in the plane.
			string positions = Run(new HostRun(), "set \" Type\" FreeMove", "frame 2", Stroke);
			Assert.Contains("(-0.328, 0.333, 0)", positions);
			Assert.Contains("(0.338, 0.333, 0)", positions);
		}

		[Fact]
		public void EachFalloffAtTheCentreAndAtTheRadius()
		{
			Assert.Equal(1f, Sculpt.LinearFalloff(0, 2), 4);
			Assert.Equal(0f, Sculpt.LinearFalloff(2, 2), 4);
			Assert.Equal(Mathf.Pow(360, -0.01f), Sculpt.GaussFalloff(0, 2), 4);
			Assert.Equal(Mathf.Pow(360, -1.01f), Sculpt.GaussFalloff(2, 2), 4);
			Assert.Equal(1f, Sculpt.NeedleFalloff(0, 2), 4);
			Assert.Equal(0f, Sculpt.NeedleFalloff(2, 2), 4);
			// A brush texture, dark at its centre and light at its rim: 1 - grey inside the radius, 0 outside.
			var brush = new Texture2D(8, 8);
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++) brush.SetPixel(x, y, x == 4 && y == 4 ? Color.black : new Color(0.75f, 0.75f, 0.75f));
			Assert.Equal(1f, Sculpt.TextureFalloff(0, 2, Vector3.zero, brush), 2);
			Assert.Equal(0.25f, Sculpt.TextureFalloff(1.9f, 2, new Vector3(1.9f, 0, 0), brush), 2);
			Assert.Equal(0f, Sculpt.TextureFalloff(2, 2, new Vector3(2, 0, 0), brush), 4);
		}
	}
}
