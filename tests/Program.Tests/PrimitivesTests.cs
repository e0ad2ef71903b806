using System.IO;
using GameDrawEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// AddToPrimitives is called in this process with the host folder as current directory, so these
	// tests never run beside others.
	[CollectionDefinition("Primitives", DisableParallelization = true)]
	public class PrimitivesCollection { }

	[Collection("Primitives")]
	public class PrimitivesTests
	{
		[Fact]
		public void WindowPaletteCreatesPrimitiveAtScaleUnderParent()
		{
			var host = new HostRun();
			string output = host.Run("menu GameDraw/Primitives", "frame", "press Sphere", "frame",
				"set \"Object Scale\" 2.5", "set \"Include Parent\" true", "frame", "press Cube", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  Sphere pos (0, 0, 0) rot (-0, 0, 0) scale (1, 1, 1)", output);
			Assert.Contains("  Cube Parent pos", output);
			Assert.Contains("    Cube pos (0, 0, 0) rot (-0, 0, 0) scale (2.5, 2.5, 2.5)", output);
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
			string output = host.Run("load Assets/cube.obj", "select cube", "set \"Shared Mesh\" None", "frame", "press Sphere", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  cube pos", output);
			Assert.Contains("mesh 'Sphere' vertices", output);
			Assert.DoesNotContain("  Sphere pos", output);
		}

		// Job 4 from AddToPrimitives on (the General page's call after MeshUtil.Merge), and the entry
		// listed again by a fresh host.
		[Fact]
		public void AddedEntryIsSavedAndListedAfterRestart()
		{
			var host = new HostRun();
			string old = Directory.GetCurrentDirectory();
			try
			{
				Directory.SetCurrentDirectory(host.Folder);
				Mesh mesh = new Mesh();
				mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 3, 0), new Vector3(0, 0, 4) };
				mesh.triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };
				Material mat = new Material(Shader.Find("Diffuse"));
				mat.name = "Red";
				Texture2D icon = new Texture2D(4, 4);
				Primitives.AddToPrimitives(mesh, new[] { mat }, icon, "Tetra");
			}
			finally { Directory.SetCurrentDirectory(old); }

			string output = host.Run("menu GameDraw/Primitives", "frame", "press Tetra", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Single(Directory.GetFiles(Path.Combine(host.Folder, "Assets"), "Tetra.png", SearchOption.AllDirectories));
			Assert.Contains("  Tetra pos (0, 0, 0)", output);
			Assert.Contains("mesh 'Tetra' vertices 4 triangles 4 submeshes 1 bounds (0, 0, 0)..(2, 3, 4)", output);
			Assert.Contains("materials Tetra_0", output);
		}
	}
}
