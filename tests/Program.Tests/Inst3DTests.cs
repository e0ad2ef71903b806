/*
 * Checks the voxel modelling from images in two ways. Through the host, it loads PNG silhouettes,
 * runs inst3D from the Create tab and from a Visualizer's inspector, and reads the model bounds
 * from the dumps. In process, it feeds small voxel grids to NaiveSurfaceNets and ClosingFilter.
 * ClosedVolume checks a mesh's winding and returns its volume for the surface test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameDraw;
using GameDrawEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class Inst3DTests
	{
		// A square PNG (or w x h): a disc, a square inset by 4, or nothing is solid (alpha 1).
		static byte[] Png(string shape, int w = 32, int h = 32)
		{
			var t = new Texture2D(w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					float dx = x - (w - 1) / 2f, dy = y - (h - 1) / 2f;
					// For w = 32 the disc has radius 14 about the centre 15.5, and the square
					// keeps x and y from 4 to 27, which is 24 pixels. Any shape other than "disc"
					// takes the square branch.
					bool solid = shape == "disc" ? dx * dx + dy * dy <= (w / 2f - 2) * (w / 2f - 2) : x >= 4 && x < w - 4 && y >= 4 && y < h - 4;
					t.SetPixel(x, y, solid ? Color.white : new Color(0, 0, 0, 0));
				}
			return t.EncodeToPNG();
		}

		static void WritePngs(string folder)
		{
			Directory.CreateDirectory(Path.Combine(folder, "Assets"));
			File.WriteAllBytes(Path.Combine(folder, "Assets/disc.png"), Png("disc"));
			File.WriteAllBytes(Path.Combine(folder, "Assets/square.png"), Png("square"));
			// The 32 x 16 image is the unequal front that the Create tab run expects to see
			// refused with a warning.
			File.WriteAllBytes(Path.Combine(folder, "Assets/wide.png"), Png("square", 32, 16));
			File.WriteAllBytes(Path.Combine(folder, "Assets/disc16.png"), Png("disc", 16, 16));
		}

		[Fact]
		public void CreateTabUtilityBuildsModelFromFrontAndSide()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			WritePngs(host.Folder);
			string output = host.Run("load Assets/disc.png", "load Assets/square.png", "load Assets/wide.png", "load Assets/cube.obj",
				"select cube", "frame", "press Enable/Disable GameDraw", "frame", "press \"Create new models\"", "frame", "press Utilities", "frame",
				"press inst3D", "frame", "set Front Assets/wide.png", "set Side Assets/disc.png", "frame", "press Execute", "frame", "dump",
				"set Front Assets/square.png", "frame", "press Execute", "frame", "press N", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("width and a height that are not equal", output);
			// Index 0 is the text before the first dump, so dumps[1] follows the refused Execute
			// and dumps[2] the accepted one.
			string[] dumps = output.Split("scene:");
			Assert.DoesNotContain("Model", dumps[1]);
			// Square front, disc side: a cylinder along x, the voxels (4..27, 4..27, 2..29) centred in 32 units.
			Assert.Contains("bounds (-12, -12, -14)..(12, 12, 14)", dumps[2]);
			Assert.Contains("windows: SOLRABEXTexturePainterWindow", dumps[2]);
		}

		[Fact]
		public void VisualizerInspectorRunsTheUtility()
		{
			var host = new HostRun();
			host.Write("Assets/Holder.obj", HostRun.CubeObj(1, "Holder"));
			WritePngs(host.Folder);
			string output = host.Run("load Assets/disc.png", "load Assets/square.png", "load Assets/Holder.obj", "select Holder", "add Visualizer", "frame",
				"press inst3D", "frame", "set Front Assets/square.png", "set Side Assets/disc.png", "frame", "press Execute", "frame", "dump",
				// Images of different sizes: a smaller side, a smaller top, then no top and a side wider than the front.
				"set Side Assets/disc16.png", "frame", "press Execute", "frame", "set Side Assets/square.png", "set Top Assets/disc16.png", "frame",
				"press Execute", "frame", "press C#3", "set Front Assets/disc16.png", "frame", "press Execute", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Visualizer]", output);
			// This is the text after the first model's header in the first dump; the line after
			// the header holds its bounds.
			string model = output.Split("    Model pos")[1];
			Assert.Contains("bounds (-12, -12, -14)..(12, 12, 14)", model.Split('\n')[1]);
			// Each smaller image is read scaled to the front's size: a 24-unit column, disc or block each time.
			string[] models = output.Split("scene:")[2].Split("    Model pos");
			// The second dump lists four models, so the split gives five pieces. Piece 1 is the
			// first cylinder, and pieces 2 to 4 come from the three later Executes.
			Assert.Equal(5, models.Length);
			for (int i = 2; i < 5; i++)
				Assert.Contains("bounds (-12, -12, -12)..(12, 12, 12)", models[i].Split('\n')[1]);
		}

		// Every directed edge is matched by its reverse once (closed, consistently wound); returns the enclosed volume.
		static float ClosedVolume(Mesh mesh)
		{
			Vector3[] v = mesh.vertices;
			int[] t = mesh.triangles;
			var edges = new HashSet<(int, int)>();
			float volume = 0;
			for (int i = 0; i < t.Length; i += 3)
			{
				for (int k = 0; k < 3; k++)
					Assert.True(edges.Add((t[i + k], t[i + (k + 1) % 3])));
				// Each triangle adds the signed volume of its tetrahedron with the origin; over a
				// closed mesh these sum to the enclosed volume.
				volume += Vector3.Dot(v[t[i]], Vector3.Cross(v[t[i + 1]], v[t[i + 2]])) / 6f;
			}
			foreach (var e in edges)
				Assert.Contains((e.Item2, e.Item1), edges);
			return volume;
		}

		[Fact]
		public void SurfaceOfSolidBlockIsClosedWithRightBounds()
		{
			var voxels = new float[5, 5, 5];
			for (int x = 1; x < 4; x++)
				for (int y = 1; y < 4; y++)
					for (int z = 1; z < 4; z++)
						voxels[x, y, z] = 1;
			foreach (int corners in new[] { 0, 1 })
			{
				var mesh = new Mesh();
				// The 3-voxel block in a 5-voxel grid spanning 5 units must give a 3-unit surface
				// centred on the origin, both with corners 0 and with corners 1.
				new NaiveSurfaceNets().UpdateMesh(new Vector3(5, 5, 5), voxels, new Bounds(Vector3.zero, new Vector3(5, 5, 5)), mesh, corners);
				mesh.RecalculateBounds();
				Assert.Equal(new Vector3(-1.5f, -1.5f, -1.5f), mesh.bounds.min);
				Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), mesh.bounds.max);
				float volume = ClosedVolume(mesh);
				// With corners 1 the volume is the full 3 x 3 x 3 = 27; with 0 it must be less
				// than that but more than 15.
				Assert.True(corners == 1 ? Mathf.Abs(volume - 27) < 1e-3f : volume > 15 && volume < 27, "volume " + volume);
			}
		}

		[Fact]
		public void ClosingFillsOneVoxelGap()
		{
			var voxels = new float[7, 3, 3];
			for (int x = 0; x < 7; x++)
				for (int y = 0; y < 3; y++)
					for (int z = 0; z < 3; z++)
						voxels[x, y, z] = x == 3 ? 0 : 1;
			Vector3 size;
			// Both the grid size, returned unchanged, and the filling of every voxel are checked.
			float[,,] closed = ClosingFilter.Apply(voxels, new Vector3(7, 3, 3), out size);
			Assert.Equal(new Vector3(7, 3, 3), size);
			foreach (float v in closed)
				Assert.Equal(1f, v);
		}
	}
}
