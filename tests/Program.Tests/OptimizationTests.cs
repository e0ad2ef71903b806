/*
 * Most tests drive the editor host through HostRun scripts of commands (load, select, frame,
 * press, set, menu, answer, file, dump) and check the text it prints. Answers are queued before
 * the command that raises the dialog. Splitting on "> dump" makes part k the text after the k-th
 * dump. Helpers write the inputs: OBJ text for a two-material cube and a UV sphere, and PNG files.
 * MaterialOptimizer and DecimateEditor are also called directly and their results checked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using GameDrawEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class OptimizationTests
	{
		// A cube whose first three faces use material m1 and the last three m2.
		static string TwoMaterialCube(string name, float shiftX = 0f)
		{
			var sb = new StringBuilder();
			int faces = 0;
			foreach (string line in HostRun.CubeObj(1f, name).Split('\n'))
			{
				string l = line;
				if (l.StartsWith("v ") && shiftX != 0f)
				{
					string[] p = l.Split(' ');
					// Only x is parsed, shifted and printed with the invariant culture, so the
					// decimal point survives any locale; y and z are copied as text.
					l = "v " + (float.Parse(p[1], CultureInfo.InvariantCulture) + shiftX).ToString(CultureInfo.InvariantCulture) + " " + p[2] + " " + p[3];
				}
				// faces++ tests the old count and then adds one, so usemtl goes before faces 0 and
				// 3. For the first face faces becomes 1 and (1+2)/3 = 1 gives m1; for the fourth
				// it becomes 4 and (4+2)/3 = 2 gives m2.
				if (l.StartsWith("f ") && faces++ % 3 == 0) sb.Append("usemtl m" + (faces + 2) / 3 + "\n");
				sb.Append(l + "\n");
			}
			return sb.ToString();
		}

		// A UV sphere (rings x segments) with one uv seam and pole fans.
		static string SphereObj(string name, int rings = 12, int segments = 16)
		{
			var ci = CultureInfo.InvariantCulture;
			var sb = new StringBuilder("o " + name + "\n");
			for (int i = 0; i <= rings; i++)
				for (int j = 0; j <= segments; j++)
				{
					double th = Math.PI * i / rings, ph = 2 * Math.PI * j / segments;
					// Each vertex gets a matching vt line. Column j = segments repeats column 0's
					// position with u = 1, which forms the seam.
					sb.Append(string.Format(ci, "v {0} {1} {2}\nvt {3} {4}\n", Math.Sin(th) * Math.Cos(ph), Math.Cos(th), Math.Sin(th) * Math.Sin(ph), (double)j / segments, 1 - (double)i / rings));
				}
			// OBJ indices start at 1, hence the + 1.
			Func<int, int, int> id = (i, j) => i * (segments + 1) + j + 1;
			for (int i = 0; i < rings; i++)
				for (int j = 0; j < segments; j++)
				{
					int[] q = { id(i, j), id(i, j + 1), id(i + 1, j + 1), id(i + 1, j) };
					// On the first row, q0 and q1 both sit on the pole, so the face uses q0, q2,
					// q3; the last row likewise drops q2. With 12 x 16 that gives 32 pole
					// triangles plus 160 quads, 352 triangles in all, and two vertices are never
					// used.
					IEnumerable<int> f = i == 0 ? new[] { q[0], q[2], q[3] } : i == rings - 1 ? new[] { q[0], q[1], q[3] } : q;
					// "x/x" uses the same index for the position and the uv, since each was
					// written as a pair.
					sb.Append("f " + string.Join(" ", f.Select(x => x + "/" + x)) + "\n");
				}
			return sb.ToString();
		}

		static void WritePng(HostRun host, string path, int size, Color color)
		{
			var t = new Texture2D(size, size);
			// Every pixel gets the one colour, so the atlas check can count pixels by colour.
			t.SetPixels(Enumerable.Repeat(color, size * size).ToArray());
			File.WriteAllBytes(Path.Combine(host.Folder, path), t.EncodeToPNG());
		}

		/// <summary>
		/// Frame, press the GameDraw overlay button, frame again: the steps the window-driven tests
		/// need before pressing inside it.
		/// </summary>
		static readonly string[] Overlay = { "frame", "press Enable/Disable GameDraw", "frame" };

		[Fact]
		public void CombineSameShaderMakesOneAtlasMaterial()
		{
			var host = new HostRun();
			WritePng(host, "Assets/red.png", 64, Color.red);
			WritePng(host, "Assets/blue.png", 32, Color.blue);
			host.Write("Assets/a.obj", HostRun.CubeObj(1f, "a"));
			host.Write("Assets/b.obj", HostRun.CubeObj(1f, "b"));
			var script = new List<string> { "load Assets/red.png", "load Assets/blue.png", "load Assets/a.obj", "load Assets/b.obj", "select a" };
			script.AddRange(Overlay);
			// Each cube gets its texture in the UV editor's material slots; then both are combined into a.
			script.AddRange(new[] { "press Edit mesh UV", "frame", "press UV Editor (BETA)", "frame", "set Texture Assets/red.png", "frame",
				"select b", "frame", "press Edit mesh UV", "frame", "press UV Editor (BETA)", "frame", "set Texture Assets/blue.png", "frame",
				"select b a", "menu GameDraw/Optimization/Combine/Selection (Multiple Materials)", "dump",
				"answer yes", "answer yes", "answer yes", "file Assets/Atlas.png", "menu GameDraw/Optimization/Materials/Combine same shader (current)", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			// Combining the two textured cubes keeps one submesh per material (2); the atlas step
			// then leaves 1.
			Assert.Contains("mesh 'b_a_Combined' vertices 48 triangles 24 submeshes 2", output);
			Assert.Contains("mesh 'b_a_Combined' vertices 48 triangles 24 submeshes 1", output);
			Assert.Contains("materials Atlas", output);
			// The atlas holds both textures: 64x64 red and 32x32 blue.
			var atlas = new Texture2D(2, 2);
			atlas.LoadImage(File.ReadAllBytes(Path.Combine(host.Folder, "Assets/Atlas.png")));
			Color[] px = atlas.GetPixels();
			// Exact counts of pure red and pure blue pixels show both textures were copied at full
			// size: 4096 and 1024.
			Assert.Equal(64 * 64, px.Count(c => c.r == 1f && c.b == 0f && c.a == 1f));
			Assert.Equal(32 * 32, px.Count(c => c.b == 1f && c.r == 0f && c.a == 1f));
		}

		[Fact]
		public void CombineSameShaderDeepSelectionAndTab()
		{
			var host = new HostRun();
			host.Write("Assets/p.obj", TwoMaterialCube("p"));
			host.Write("Assets/q.obj", TwoMaterialCube("q", 2f));
			host.Write("Assets/r.obj", TwoMaterialCube("r", 4f));
			host.Write("Assets/t.obj", TwoMaterialCube("t", 6f));
			var script = new List<string> { "load Assets/p.obj", "load Assets/q.obj", "load Assets/r.obj",
				"select p", "menu GameDraw/Optimization/Materials/Combine same shader (deep)", "dump",
				"select q", "menu GameDraw/Optimization/Materials/Combine same shader (Selection)", "dump",
				"select r", "menu GameDraw/Optimization/Materials/Combine same shader (Deep Selection)", "dump",
				"load Assets/t.obj", "select t" };
			script.AddRange(Overlay);
			script.AddRange(new[] { "press Optimize your mesh", "frame", "press Optimize Drawcalls (Combine Materials)", "frame", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			// dumps[1] follows the deep command on p, dumps[2] the selection command on q (r still
			// has 2 submeshes there), dumps[3] the deep selection on r, and dumps[4] the Optimize
			// tab's button on t.
			string[] dumps = output.Split("> dump");
			Assert.Contains("mesh 'p' vertices 24 triangles 12 submeshes 1", dumps[1]);
			Assert.Contains("mesh 'q' vertices 24 triangles 12 submeshes 1", dumps[2]);
			Assert.Contains("mesh 'r' vertices 24 triangles 12 submeshes 2", dumps[2]);
			Assert.Contains("mesh 'r' vertices 24 triangles 12 submeshes 1", dumps[3]);
			Assert.Contains("mesh 't' vertices 24 triangles 12 submeshes 1", dumps[4]);
			// By the last dump no mesh in the scene may still have two submeshes.
			Assert.DoesNotContain("submeshes 2", dumps[4]);
		}

		[Fact]
		public void AtlasRemapsEachSubmeshIntoItsRectangle()
		{
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(0, 1, 1) };
			mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) };
			mesh.subMeshCount = 2;
			mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
			mesh.SetTriangles(new[] { 3, 4, 5 }, 1);
			var m1 = new Material(Shader.Find("Diffuse")) { mainTexture = new Texture2D(64, 64) };
			var m2 = new Material(Shader.Find("Diffuse")) { mainTexture = new Texture2D(32, 32) };
			// A second texture property packs alike and leaves the UVs where the first put them.
			m1.SetTexture("_BumpMap", new Texture2D(64, 64));
			m2.SetTexture("_BumpMap", new Texture2D(32, 32));
			// Both materials use the same shader and should be merged into one material and one
			// submesh.
			List<Material> result = MaterialOptimizer.ProcessMaterials(new List<Material> { m1, m2 }, null, mesh);
			Assert.Single(result);
			Assert.Equal(1, mesh.subMeshCount);
			// Shelf packing puts the 64x64 texture at (0,0) and the 32x32 one beside it in a 128x64 atlas.
			Vector2[] uv = mesh.uv;
			// In a 128x64 atlas the first texture spans u 0..0.5 and v 0..1, so uv (1,1) maps to
			// (0.5,1). The second spans u 0.5..0.75 and v 0..0.5, so (0,0), (1,0) and (1,1) map to
			// (0.5,0), (0.75,0) and (0.75,0.5).
			Assert.Equal(new Vector2(0.5f, 1f), uv[2]);
			Assert.Equal(new Vector2(0.5f, 0f), uv[3]);
			Assert.Equal(new Vector2(0.75f, 0f), uv[4]);
			Assert.Equal(new Vector2(0.75f, 0.5f), uv[5]);
		}

		[Fact]
		public void RemoveDuplicateMaterialsMergesSubmeshes()
		{
			// The UV editor sets both material slots of the cube to one shared material; then the menu, or the
			// Optimize tab's button, removes the duplicate (the UV editor window is left stale, so no frame follows).
			foreach (bool tab in new[] { false, true })
			{
				var host = new HostRun();
				WritePng(host, "Assets/red.png", 16, Color.red);
				// The material asset is written as the host's JSON form, with the Diffuse shader
				// and red.png as _MainTex.
				host.Write("Assets/shared.mat", "{\"$t\":\"UnityEngine.Material, UnityStandIn\",\"$name\":\"shared\",\"$id\":0,\"m_Shader\":{\"$shader\":\"Diffuse\"},"
					+ "\"m_Props\":{\"$id\":1,\"$items\":[[\"_MainTex\",{\"$asset\":\"Assets/red.png\"}]]},\"m_TexST\":{\"$id\":2,\"$items\":[]},\"renderQueue\":-1}");
				host.Write("Assets/p.obj", TwoMaterialCube("p"));
				var script = new List<string> { "load Assets/red.png", "load Assets/p.obj", "select p" };
				script.AddRange(Overlay);
				script.AddRange(new[] { "press Edit mesh UV", "frame", "press UV Editor (BETA)", "frame", "set Material Assets/shared.mat", "frame", "dump" });
				// The queued "no" answers the dialog that the button raises.
				if (tab) script.AddRange(new[] { "press Optimize your mesh", "frame", "answer no", "press Remove duplicate materials", "frame", "dump" });
				else script.AddRange(new[] { "menu GameDraw/Optimization/Materials/Remove Duplicate Mateials", "dump" });
				string output = host.Run(script.ToArray());
				Assert.True(host.ExitCode == 0, output);
				// Carriage returns are stripped so the "materials shared\n" check below matches on
				// any platform.
				string[] dumps = output.Replace("\r", "").Split("> dump");
				Assert.Contains("submeshes 2 bounds", dumps[1]);
				Assert.Contains("materials shared, shared", dumps[1]);
				Assert.Contains("mesh 'p' vertices 24 triangles 12 submeshes 1", dumps[2]);
				// Ending the match at the newline shows that only one material is left.
				Assert.Contains("materials shared\n", dumps[2]);
			}
		}

		[Fact]
		public void BatchingAndCombining()
		{
			var host = new HostRun();
			var script = new List<string>();
			// Cubes at x = 0 (two materials but s1 and r) and single-material cubes at x = -2 (the loader mirrors x).
			foreach (string n in new[] { "p", "u", "w", "c1", "s1", "a1", "r" })
			{
				host.Write("Assets/" + n + ".obj", n == "r" || n == "s1" ? HostRun.CubeObj(1f, n) : TwoMaterialCube(n));
				script.Add("load Assets/" + n + ".obj");
			}
			foreach (string n in new[] { "q", "c2", "s2", "a2" })
			{
				// Only "v" lines start with these strings, so only x moves to 1.5..2.5. After the
				// mirroring these cubes sit at x -2.5..-1.5.
				host.Write("Assets/" + n + ".obj", HostRun.CubeObj(1f, n).Replace("v -0.5", "v 1.5").Replace("v 0.5", "v 2.5"));
				script.Add("load Assets/" + n + ".obj");
			}
			script.AddRange(new[] { "select p q", "menu GameDraw/Optimization/Batching/Batch selection",
				"select u", "menu GameDraw/Optimization/Batching/Batch selection(Deep)",
				"select w", "menu GameDraw/Optimization/Batching/Batch current GameObject",
				"select c1 c2", "menu GameDraw/Optimization/Combine/Selection (Multiple Materials)",
				"select s1 s2", "menu GameDraw/Optimization/Combine/Selection (Same Material)",
				"select a1 a2", "answer no", "menu GameDraw/Optimization/Combine/Advanced/Selection (Combine Materials)",
				"select r", "menu GameDraw/Optimization/Batching/Batch current GameObject" });
			script.AddRange(Overlay);
			script.AddRange(new[] { "press Optimize your mesh", "frame", "press Combine Children", "frame", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			// Batching leaves the scene as it is; the log names the root and the objects batched.
			Assert.Contains("Static batch (root: p): p, q", output);
			Assert.Contains("Static batch (root: u): u", output);
			Assert.Contains("Static batch (root: w): w", output);
			Assert.Contains("mesh 'p' vertices 24 triangles 12 submeshes 2", output);
			Assert.Contains("mesh 'q' vertices 24 triangles 12 submeshes 1", output);
			Assert.DoesNotContain("Combined Mesh", output);
			// Combining: the sources are deactivated, the target keeps the result.
			Assert.Contains("mesh 'c1_c2_Combined' vertices 48 triangles 24 submeshes 3 bounds (-2.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output);
			Assert.Contains("materials m1, m2, Default", output);
			Assert.Contains("  c2 (inactive) pos", output);
			// The same-material combine gives one submesh, and its bounds span three units in x,
			// the extent of both cubes together.
			Assert.Contains("mesh 'Combined' vertices 48 triangles 24 submeshes 1 bounds (-1.5, -0.5, -0.5)..(1.5, 0.5, 0.5)", output);
			Assert.Contains("  s2 (inactive) pos", output);
			Assert.Contains("mesh 'a1_a2_Combined' vertices 48 triangles 24 submeshes 1", output);
			Assert.Contains("  a2 (inactive) pos", output);
			// Combine Children is pressed with r selected, which gives r_Combined.
			Assert.Contains("mesh 'r_Combined' vertices 24 triangles 12 submeshes 1", output);
		}

		[Fact]
		public void DecimationFollowsTheVertexSlider()
		{
			var host = new HostRun();
			host.Write("Assets/ball.obj", SphereObj("ball"));
			var script = new List<string> { "load Assets/ball.obj", "select ball" };
			script.AddRange(Overlay);
			script.AddRange(new[] { "press Optimize your mesh", "frame", "press Initialize", "frame", "dump",
				"set \"Vertex %\" 0.2", "frame", "dump", "set \"Vertex %\" 1", "frame", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			// The three dumps come after Initialize, after the slider is set to 0.2, and after it
			// is set to 1.
			string[] dumps = output.Split("> dump");
			// 12 x 16 sphere: 221 vertices, 219 of them used; 50 % on Initialize, then 20 % and 100 %.
			Assert.Contains("mesh 'ball_0.5' vertices 10", dumps[1]);
			Assert.Contains("mesh 'ball_0.5' vertices 4", dumps[2]);
			// At 1 every used vertex returns: the 221 written minus the two unused pole-seam
			// corners, and all 352 triangles.
			Assert.Contains("mesh 'ball_0.5' vertices 219 triangles 352 submeshes 1 bounds (-1, -1, -1)..(1, 1, 1)", dumps[3]);
		}

		[Fact]
		public void DecimationOfMultiMaterialMeshFollowsTheDialog()
		{
			var host = new HostRun();
			host.Write("Assets/p.obj", TwoMaterialCube("p"));
			var script = new List<string> { "load Assets/p.obj", "select p" };
			script.AddRange(Overlay);
			script.AddRange(new[] { "press Optimize your mesh", "frame", "answer no", "press Initialize", "frame", "dump",
				"answer yes", "answer no", "press Initialize", "frame", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			string[] dumps = output.Split("> dump");
			Assert.Contains("mesh 'p' vertices 24 triangles 12 submeshes 2", dumps[1]);
			Assert.Contains("mesh 'p_0.5' vertices 11 triangles 4 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", dumps[2]);
		}

		static Mesh PeakGrid(int n)
		{
			var v = new List<Vector3>();
			var t = new List<int>();
			for (int z = 0; z < n; z++)
				for (int x = 0; x < n; x++)
					v.Add(new Vector3(x, x == n / 2 && z == n / 2 ? 3f : 0f, z));
			for (int z = 0; z + 1 < n; z++)
				for (int x = 0; x + 1 < n; x++)
				{
					int a = z * n + x;
					t.AddRange(new[] { a, a + n, a + 1, a + 1, a + n, a + n + 1 });
				}
			var mesh = new Mesh();
			mesh.vertices = v.ToArray();
			mesh.triangles = t.ToArray();
			mesh.RecalculateNormals();
			return mesh;
		}

		[Fact]
		public void DecimatorKeepsBoundsAndValidMesh()
		{
			Mesh mesh = PeakGrid(9);
			Vector3[] before = mesh.vertices;
			int[] beforeTris = mesh.triangles;
			var d = new DecimateEditor { smoothAngle = 60f };
			// PreCalculate is called before the first Calculate, and Calculate then runs again for
			// each ratio.
			d.PreCalculate(mesh);
			d.ratio = 1f;
			// At ratio 1 the output must keep all 81 vertices and 384 indices.
			d.Calculate(mesh);
			Assert.Equal(before.Length, d.finalVertices.Length);
			Assert.Equal(beforeTris.Length, d.finalTriangles.Length);
			d.ratio = 0.2f;
			d.Calculate(mesh);
			// At 0.2 the count must lie between 0.15 * 81 = 12.15 and (int)(0.2 * 81) = 16, so 13
			// to 16 vertices.
			Assert.InRange(d.finalVertices.Length, 1, (int)(0.2f * before.Length));
			Assert.True(d.finalVertices.Length >= 0.15f * before.Length);
			Assert.All(d.finalTriangles, i => Assert.InRange(i, 0, d.finalVertices.Length - 1));
			for (int t = 0; t < d.finalTriangles.Length; t += 3)
				Assert.Equal(3, d.finalTriangles.Skip(t).Take(3).Select(i => d.finalVertices[i]).Distinct().Count());
			for (int t = 0; t < d.finalTriangles.Length; t += 3)
				Assert.True(Vector3.Cross(d.finalVertices[d.finalTriangles[t + 1]] - d.finalVertices[d.finalTriangles[t]], d.finalVertices[d.finalTriangles[t + 2]] - d.finalVertices[d.finalTriangles[t]]).y > 0f, "face " + t / 3 + " turned over");
			Assert.Equal(d.finalVertices.Length, d.finalNormals.Length);
			Assert.Equal(d.finalVertices.Length, d.finalUVs.Length);
			// The corners and the peak stay, so the bounds do too; the source mesh is untouched.
			Vector3 min = d.finalVertices[0];
			Vector3 max = min;
			foreach (Vector3 p in d.finalVertices)
			{
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
			Assert.Equal(new Vector3(0, 0, 0), min);
			// The corners (0,0,0) and (8,0,8) and the peak at y = 3 must survive.
			Assert.Equal(new Vector3(8, 3, 8), max);
			Assert.Equal(before, mesh.vertices);
			Assert.Equal(beforeTris, mesh.triangles);
		}

		[Fact]
		public void LightmapUVsForEverySelectedMesh()
		{
			var host = new HostRun();
			host.Write("Assets/ball.obj", SphereObj("ball"));
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			// One menu command generates lightmap UVs for both selected meshes; each mesh is then
			// saved to its own asset.
			var script = new List<string> { "load Assets/ball.obj", "load Assets/cube.obj", "select cube ball", "menu GameDraw/Lightmap/Generate Lightmap UVs", "dump" };
			foreach (string n in new[] { "cube", "ball" })
			{
				script.Add("select " + n);
				// The overlay steps run only for the first object; the second gets just a frame
				// before its save.
				if (n == "cube") script.AddRange(Overlay);
				else script.Add("frame");
				script.AddRange(new[] { "file Assets/" + n + ".asset", "press Save Mesh", "frame" });
			}
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			foreach (string n in new[] { "cube", "ball" })
			{
				JsonElement doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Folder, "Assets/" + n + ".asset"))).RootElement;
				JsonElement[] uv2 = doc.GetProperty("m_UV2").GetProperty("$items").EnumerateArray().ToArray();
				// m_UV2 must have one entry per vertex, and every coordinate must lie in 0..1.
				Assert.Equal(doc.GetProperty("m_Vertices").GetProperty("$items").GetArrayLength(), uv2.Length);
				Assert.All(uv2, u => { Assert.InRange(u.GetProperty("x").GetSingle(), 0f, 1f); Assert.InRange(u.GetProperty("y").GetSingle(), 0f, 1f); });
			}
		}
	}
}
