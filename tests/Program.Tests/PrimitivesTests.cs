/*
 * Drives a scripted editor host through text commands (menu, press, set, frame, dump) and checks
 * the dumped scene for the primitives palette. The tests cover creating shapes at a chosen scale
 * and under a parent, rejecting a zero or negative scale, reaching the palette from the create
 * tab, filling an empty mesh filter from its inspector, and saving a new entry that a later run
 * lists. Each test makes its own HostRun and passes the full transcript as the failure message.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class PrimitivesTests
	{
		[Fact]
		public void WindowPaletteCreatesPrimitiveAtScaleUnderParent()
		{
			var host = new HostRun();
			string output = host.Run("menu GameDraw/Primitives", "frame", "press Sphere", "frame",
				"set \"Object Scale\" 2.5", "set \"Include Parent\" true", "frame", "press Cube", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// The sphere is pressed before the scale and parent settings change, so it keeps scale
			// 1 at the top level. The cube comes after them, so it has scale 2.5 and is indented
			// one level deeper under "Cube Parent".
			Assert.Contains("  Sphere pos (0, 0, 0) rot (-0, 0, 0) scale (1, 1, 1)", output);
			Assert.Contains("  Cube Parent pos", output);
			Assert.Contains("    Cube pos (0, 0, 0) rot (-0, 0, 0) scale (2.5, 2.5, 2.5)", output);
			// Each of the cube's 6 sides has its own 4 corners and 2 triangles, giving 24 vertices
			// and 12 triangles.
			Assert.Contains("mesh 'Cube' vertices 24 triangles 12", output);
			Assert.Contains("selection: Cube", output);
		}

		[Fact]
		public void WindowIgnoresZeroOrNegativeScaleAndZeroRowCount()
		{
			var host = new HostRun();
			string output = host.Run("menu GameDraw/Primitives", "set \"Object Scale\" 2", "frame",
				"set \"Object Scale\" 0", "set \"Row Count\" 0", "frame", "set \"Object Scale\" -3", "frame",
				"press Quad", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// Scale 0 and -3 each get a frame, yet the quad still has scale 2, so the last
			// accepted value stays in force.
			Assert.Contains("  Quad pos (0, 0, 0) rot (-0, 0, 0) scale (2, 2, 2)", output);
		}

		[Fact]
		public void CreateTabShowsThePalette()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			string output = host.Run("load Assets/cube.obj", "select cube", "frame", "press Enable/Disable GameDraw", "frame",
				"press \"Create new models\"", "frame", "press Primitives", "set \"Object Scale\" 3", "frame", "press Cylinder", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  Cylinder pos (0, 0, 0) rot (-0, 0, 0) scale (3, 3, 3)", output);
		}

		[Fact]
		public void MeshFilterWithoutMeshGetsOneFromItsInspector()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			// With its shared mesh cleared, pressing Sphere in the cube's inspector puts a sphere
			// mesh into that filter instead of creating a separate Sphere object.
			string output = host.Run("load Assets/cube.obj", "select cube", "set \"Shared Mesh\" None", "frame", "press Sphere", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  cube pos", output);
			Assert.Contains("mesh 'Sphere' vertices", output);
			Assert.DoesNotContain("  Sphere pos", output);
		}

		// Job 4 from the old GUI's General page ("Add to Primitives": MeshUtil.Merge, then AddToPrimitives), and the
		// entry listed again by a fresh host.
		[Fact]
		public void AddedEntryIsSavedAndListedAfterRestart()
		{
			var host = new HostRun();
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/icon.png"), new Texture2D(4, 4).EncodeToPNG());
			// A tetrahedron with corners on the axes at 2, 3 and 4 (the importer negates x).
			host.Write("Assets/tetra.obj", "o tetra\nv 0 0 0\nv -2 0 0\nv 0 3 0\nv 0 0 4\nusemtl Red\nf 1 2 3\nf 1 4 2\nf 1 3 4\nf 2 4 3\n");
			string output = host.Run("load Assets/icon.png", "load Assets/tetra.obj", "select tetra", "frame", "press Enable/Disable GameDraw", "frame",
				"set \"Use Old GUI\" true", "frame", "set \"Primitive Name\" Tetra", "set \"Primitive Icon\" Assets/icon.png", "frame",
				"press \"Add to Primitives\"", "frame");
			Assert.True(host.ExitCode == 0, output);
			// Exactly one Tetra.png may exist anywhere under Assets, so the icon is stored once
			// under the entry name.
			Assert.Single(Directory.GetFiles(Path.Combine(host.Folder, "Assets"), "Tetra.png", SearchOption.AllDirectories));

			// This second run reuses the same folder, so the Tetra button can only come from what
			// the first run saved.
			output = host.Run("menu GameDraw/Primitives", "frame", "press Tetra", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  Tetra pos (0, 0, 0)", output);
			// The bounds reach (2, 3, 4) on the positive side, and the single usemtl group yields
			// one submesh with one material, Tetra_0.
			Assert.Contains("mesh 'Tetra' vertices 4 triangles 4 submeshes 1 bounds (0, 0, 0)..(2, 3, 4)", output);
			Assert.Contains("materials Tetra_0", output);
		}
	}
}
