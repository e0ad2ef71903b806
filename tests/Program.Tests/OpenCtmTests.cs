using System;
using System.IO;
using System.Linq;
using RenleDex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class OpenCtmTests
	{
		[Fact]
		public void SaveCtmFromTheGeneralWindowAndImportItOntoAnotherObject()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			host.Write("Assets/other.obj", HostRun.CubeObj(2f, "other"));
			string ctm = Path.Combine(host.Folder, "out.ctm");
			string output = host.Run("load Assets/cube.obj", "load Assets/other.obj", "select cube", "frame", "press Enable/Disable GameDraw", "frame",
				"press General information about your mesh", "frame", "file " + ctm, "press Save as .ctm file (OpenCTM)", "frame",
				"select other", "frame", "file " + ctm, "press Import .ctm file (OpenCTM)", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Equal("OCTM", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(ctm), 0, 4));
			string other = output.Substring(output.IndexOf("  other pos"));
			Assert.Contains("vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", other);
		}

		static ExporterMesh Cube(out float[] uvs)
		{
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(0.3f, 0.7f, 2.25f) };
			uvs = new float[] { 0, 0, 1, 0, 1, 1, 0, 1, 0.25f, 0.75f };
			int[] tris = { 0, 1, 2, 0, 2, 3, 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0 };
			float[] v = mesh.vertices.SelectMany(p => new[] { p.x, p.y, p.z }).ToArray();
			return new ExporterMesh(v, null, tris, new[] { new AttributeData("uv", "tex.png", AttributeData.STANDARD_PRECISION, uvs) }, new AttributeData[0]);
		}

		static byte[] Write(ExporterMesh mesh)
		{
			var stream = new MemoryStream();
			new CtmFileWriter(stream, new MG2Encoder()).encode(mesh, "test");
			return stream.ToArray();
		}

		static CtmMesh Read(byte[] bytes)
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, bytes);
			var mesh = new CtmMesh();
			mesh.Load(path);
			return mesh;
		}

		[Fact]
		public void Mg2RoundTripKeepsTrianglesPositionsAndUvs()
		{
			float[] uvs;
			ExporterMesh source = Cube(out uvs);
			CtmMesh back = Read(Write(source));
			Assert.Equal(6u, back.TriangleCount);
			Assert.Equal(5u, back.VertexCount);
			for (int i = 0; i < 5; i++)
			{
				// Vertices may come back reordered: find each original within half the precision, with its UV.
				int j = Enumerable.Range(0, 5).Single(k => Enumerable.Range(0, 3).All(c => Math.Abs(back.Vertices[k * 3 + c] - source.vertices[i * 3 + c]) <= back.VertexPresition / 2 + 1e-6f));
				Assert.InRange(Math.Abs(back.CtmUvMaps[0].Values[j * 2] - uvs[i * 2]), 0, AttributeData.STANDARD_PRECISION / 2 + 1e-6f);
				Assert.InRange(Math.Abs(back.CtmUvMaps[0].Values[j * 2 + 1] - uvs[i * 2 + 1]), 0, AttributeData.STANDARD_PRECISION / 2 + 1e-6f);
			}
		}

		[Fact]
		public void ReaderRefusesCutShortWrongVersionAndWrongMethod()
		{
			float[] uvs;
			byte[] bytes = Write(Cube(out uvs));
			Assert.ThrowsAny<Exception>(() => Read(bytes.Take(bytes.Length - 7).ToArray()));
			byte[] version = (byte[])bytes.Clone();
			version[4] = 6;
			Assert.ThrowsAny<Exception>(() => Read(version));
			byte[] method = (byte[])bytes.Clone();
			method[8] = (byte)'X';
			Assert.ThrowsAny<Exception>(() => Read(method));
		}

		[Fact]
		public void CheckIntegrityRejectsEmptyRaggedOutOfRangeAndNonFiniteMeshes()
		{
			var none = new AttributeData[0];
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[0], null, new int[0], none, none).checkIntegrity());
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[] { 0, 0, 0, 1, 0 }, null, new[] { 0, 0, 0 }, none, none).checkIntegrity());
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, null, new[] { 0, 1, 3 }, none, none).checkIntegrity());
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[] { 0, 0, 0, 1, float.NaN, 0, 0, 1, 0 }, null, new[] { 0, 1, 2 }, none, none).checkIntegrity());
			new ExporterMesh(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, null, new[] { 0, 1, 2 }, none, none).checkIntegrity();
		}

		[Fact]
		public void SceneCompressionSavesEachSharedMeshOnceAndLoadsThemBack()
		{
			// The scene is shared with other tests that run the host in this process: start from an empty one.
			foreach (GameObject left in HostScene.All.Where(g => g.hideFlags == HideFlags.None).ToArray()) UnityEngine.Object.DestroyImmediate(left);
			string folder = Directory.CreateTempSubdirectory("ctmscene").FullName;
			var shared = new Mesh();
			shared.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
			shared.triangles = new[] { 0, 1, 2 };
			var objects = Enumerable.Range(0, 3).Select(i => new GameObject("s" + i)).ToArray();
			foreach (GameObject go in objects) go.AddComponent<MeshFilter>().sharedMesh = shared;
			foreach (GameObject go in objects) go.AddComponent<MeshRenderer>();
			var scene = new SceneCompression(folder);
			scene.SaveScene();
			Assert.Single(Directory.GetFiles(folder, "*.ctm"));
			Assert.All(objects, go => Assert.Null(go.GetComponent<MeshFilter>().sharedMesh));
			scene.Load();
			Mesh back = objects[0].GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(1, back.triangles.Length / 3);
			Assert.All(objects, go => Assert.Same(back, go.GetComponent<MeshFilter>().sharedMesh));
			foreach (GameObject go in objects) UnityEngine.Object.DestroyImmediate(go);
		}
	}
}
