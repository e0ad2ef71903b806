/*
 * Tests for the OpenCTM code: a scripted host run that saves a .ctm from the general window and
 * imports it onto another object, MG2 round trips of sphere normals, a NORM block built by hand,
 * rejection of damaged files, ExporterMesh.checkIntegrity, and SceneCompression. The helpers form
 * a chain. Cube builds an ExporterMesh with one uv attribute, Write encodes it to bytes in memory
 * with CtmFileWriter and MG2Encoder, and Read passes the bytes through a temporary file because
 * CtmMesh.Load takes a path.
 */
using System;
using System.Collections.Generic;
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
			// The cube is saved to out.ctm, then other is selected and the same file is imported
			// onto it. The final dump shows what other holds.
			string output = host.Run("load Assets/cube.obj", "load Assets/other.obj", "select cube", "frame", "press Enable/Disable GameDraw", "frame",
				"press General information about your mesh", "frame", "file " + ctm, "press Save as .ctm file (OpenCTM)", "frame",
				"select other", "frame", "file " + ctm, "press Import .ctm file (OpenCTM)", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// An OpenCTM file starts with the four ASCII bytes "OCTM".
			Assert.Equal("OCTM", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(ctm), 0, 4));
			// Only the dump text from other's entry onward is checked. Other was built with 2f, so
			// the ±0.5 bounds and 12 triangles are expected to come from the imported cube.
			string other = output.Substring(output.IndexOf("  other pos"));
			Assert.Contains("vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", other);
		}

		/// <summary>
		/// The shape is a unit square with an apex at z = 2.25: two base triangles and four side
		/// triangles to the apex, with two uv floats per vertex (10 for 5 vertices).
		/// </summary>
		static ExporterMesh Cube(out float[] uvs)
		{
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(0.3f, 0.7f, 2.25f) };
			uvs = new float[] { 0, 0, 1, 0, 1, 1, 0, 1, 0.25f, 0.75f };
			int[] tris = { 0, 1, 2, 0, 2, 3, 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0 };
			// Positions are flattened to x, y, z triples, as ExporterMesh takes them.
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
		public void Mg2NormalsOfASphereRoundTripAndABlockWrittenByTheFormatsRulesDecodes()
		{
			// A unit sphere (open at the poles, so that every vertex has a smooth normal) whose normals are its positions.
			var v = new List<float>();
			var tris = new List<int>();
			// There are 13 rings at polar angle pi(r+0.5)/13, which never reaches 0 or pi, and 17
			// columns at azimuth pi*s/8, where s = 16 repeats s = 0 at 2pi. That gives 221
			// vertices on a unit sphere, so the same array serves as both positions and normals.
			for (int r = 0; r <= 12; r++)
				for (int s = 0; s <= 16; s++)
					v.AddRange(new[] { (float)(Math.Sin(Math.PI * (r + 0.5) / 13) * Math.Cos(Math.PI * s / 8)), (float)Math.Cos(Math.PI * (r + 0.5) / 13), (float)(Math.Sin(Math.PI * (r + 0.5) / 13) * Math.Sin(Math.PI * s / 8)) });
			// Quad i joins i, i+1 on one ring with i+17, i+18 on the next. Twelve rows of 16 quads
			// give 384 triangles.
			for (int r = 0; r < 12; r++)
				for (int i = r * 17; i < r * 17 + 16; i++)
					tris.AddRange(new[] { i, i + 1, i + 18, i, i + 18, i + 17 });
			byte[] bytes = Write(new ExporterMesh(v.ToArray(), v.ToArray(), tris.ToArray(), new AttributeData[0], new AttributeData[0]));
			CtmMesh back = Read(bytes);
			float precision = back.NormalPresition;
			Func<CtmMesh, int, Vector3> at = (m, k) => new Vector3(m.Vertices[k * 3], m.Vertices[k * 3 + 1], m.Vertices[k * 3 + 2]);
			// Half a magnitude step, half a polar step and half an azimuth step (at most pi^2/2 steps of arc), and the position's error.
			Action<CtmMesh> check = m => Assert.All(Enumerable.Range(0, (int)m.VertexCount), k => Assert.InRange((new Vector3(m.Normals[k * 3], m.Normals[k * 3 + 1], m.Normals[k * 3 + 2]) - at(m, k).normalized).magnitude,
				0, precision * (0.5 + Math.PI / 4 + Math.PI * Math.PI / 2) + back.VertexPresition));
			check(back);

			// NORM by the format's rules: a frame on the smooth normal of the mesh as read, then magnitude, polar and azimuth steps.
			var smooth = new Vector3[back.VertexCount];
			for (int t = 0; t < back.Indices.Length; t += 3)
				for (int k = 0; k < 3; k++)
					smooth[back.Indices[t + k]] += Vector3.Cross(at(back, (int)back.Indices[t + 1]) - at(back, (int)back.Indices[t]), at(back, (int)back.Indices[t + 2]) - at(back, (int)back.Indices[t])).normalized;
			int[] norm = new int[back.VertexCount * 3];
			for (int k = 0; k < back.VertexCount; k++)
			{
				// x is perpendicular to n, since n·(-n.y, n.x - n.z, n.y) = 0. Together with y = n
				// × x it forms the frame for the azimuth, and q is the target direction.
				Vector3 n = smooth[k].normalized, x = new Vector3(-n.y, n.x - n.z, n.y).normalized, y = Vector3.Cross(n, x), q = at(back, k).normalized;
				// The polar step count is the angle from the smooth normal in steps of p*pi/2. Min
				// keeps Acos inside its domain when rounding pushes the dot product just above 1.
				int polar = (int)Math.Round(Math.Acos(Math.Min(1f, Vector3.Dot(q, n))) / (precision * Math.PI / 2));
				int steps = polar <= 4 ? 4 : polar;
				// The magnitude in steps of p is round(1/p). For example, p = 1/256 would give
				// 256.
				norm[k * 3] = (int)Math.Round(1 / precision);
				norm[k * 3 + 1] = polar;
				// Atan2 plus pi puts the angle in 0..2pi, and % steps wraps a full turn back to 0.
				// For example, polar 3 uses 4 steps, and an angle of 0 maps to pi*4/(2pi) = 2. A
				// zero polar step has no direction, so it gets 0.
				norm[k * 3 + 2] = polar == 0 ? 0 : (int)Math.Round((Math.Atan2(Vector3.Dot(q, y), Vector3.Dot(q, x)) + Math.PI) * steps / (2 * Math.PI)) % steps;
			}
			var block = new MemoryStream();
			new CtmOutputStream(block).writePackedInts(norm, (int)back.VertexCount, 3, false);
			// ASCII decoding gives one char per byte, so the string index is a byte offset. tag
			// then points just past the four-letter name.
			int tag = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("NORM", StringComparison.Ordinal) + 4;
			// The old block holds a four-byte packed length, five further header bytes and that
			// many packed bytes.
			int end = tag + 9 + BitConverter.ToInt32(bytes, tag);
			// The hand-built block replaces the encoder's NORM data, and the reader must decode it
			// within the same bound.
			check(Read(bytes.Take(tag).Concat(block.ToArray()).Concat(bytes.Skip(end)).ToArray()));
		}

		[Fact]
		public void ReaderRefusesCutShortWrongVersionAndWrongMethod()
		{
			float[] uvs;
			byte[] bytes = Write(Cube(out uvs));
			// Dropping the last 7 bytes must fail with end of stream rather than return a partial
			// mesh.
			Assert.Throws<EndOfStreamException>(() => Read(bytes.Take(bytes.Length - 7).ToArray()));
			byte[] version = (byte[])bytes.Clone();
			// After the four magic bytes comes the version field, and version 6 must be refused
			// with the message "error2".
			version[4] = 6;
			Assert.Equal("error2", Assert.Throws<Exception>(() => Read(version)).Message);
			byte[] method = (byte[])bytes.Clone();
			// Byte 8 begins the compression method name, and an unknown one must give "error3".
			method[8] = (byte)'X';
			Assert.Equal("error3", Assert.Throws<Exception>(() => Read(method)).Message);
		}

		[Fact]
		public void CheckIntegrityRejectsRaggedAndOutOfRangeMeshes()
		{
			var none = new AttributeData[0];
			// Five floats cannot be whole x, y, z triples.
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[] { 0, 0, 0, 1, 0 }, null, new[] { 0, 0, 0 }, none, none).checkIntegrity());
			// Index 3 points past the three vertices given.
			Assert.Throws<RenleDex.InvalidDataException>(() => new ExporterMesh(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, null, new[] { 0, 1, 3 }, none, none).checkIntegrity());
			// A well-formed mesh must pass without throwing.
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
			// All three objects share one Mesh instance, so saving should write it only once.
			foreach (GameObject go in objects) go.AddComponent<MeshFilter>().sharedMesh = shared;
			foreach (GameObject go in objects) go.AddComponent<MeshRenderer>();
			var scene = new SceneCompression(folder);
			scene.SaveScene();
			Assert.Single(Directory.GetFiles(folder, "*.ctm"));
			// Saving takes the meshes off the filters, so each filter must be empty until Load.
			Assert.All(objects, go => Assert.Null(go.GetComponent<MeshFilter>().sharedMesh));
			scene.Load();
			Mesh back = objects[0].GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(1, back.triangles.Length / 3);
			// After loading, one mesh object is shared again by every filter, not one copy per
			// object.
			Assert.All(objects, go => Assert.Same(back, go.GetComponent<MeshFilter>().sharedMesh));
			foreach (GameObject go in objects) UnityEngine.Object.DestroyImmediate(go);
		}
	}
}
