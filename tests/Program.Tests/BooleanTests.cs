/*
 * Checks the boolean mesh operations in two ways. End to end, it scripts an editor run through
 * HostRun that loads OBJ cubes, drives the Boolean Window and matches lines of its dump. Directly,
 * it tests BSP solids, the CSGBoolean node and CSGPolygon.Split. The fixture throughout is a unit
 * cube and a copy shifted by 0.5 on each axis, so the two overlap in a 0.5 cube whose volumes and
 * areas are easy to work out. Measure turns a BSP back into triangles and checks that the surface
 * is closed before the volume, area and bounds are compared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameDrawEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class BooleanTests
	{
		// The cube OBJ moved by 0.5 on every axis (the importer negates x, so it lies at x -1..0).
		static string MovedCube(string name)
		{
			// Only lines starting with "v " (with the space, so not vn or vt) are rewritten, each
			// coordinate parsed and printed in the invariant culture. A line "v -0.5 0.5 -0.5"
			// would become "v 0 1 0", and the mirrored import gives the bounds (-1, 0, 0)..(0, 1,
			// 1) checked for b.
			return string.Join("\n", HostRun.CubeObj(1f, name).Split('\n').Select(l => !l.StartsWith("v ") ? l :
				"v " + string.Join(" ", l.Substring(2).Split(' ').Select(s => (float.Parse(s, CultureInfo.InvariantCulture) + 0.5f).ToString(CultureInfo.InvariantCulture)))));
		}

		// A material of its own (NAME0 to NAME5) for each face.
		static string SixMaterials(string obj, string name)
		{
			// The counter is captured by the lambda and goes up once per face line as string.Join
			// walks the lines in order, so each face line is preceded by its own usemtl line.
			int face = 0;
			return string.Join("\n", obj.Split('\n').Select(l => l.StartsWith("f ") ? "usemtl " + name + face++ + "\n" + l : l));
		}

		/// <summary>
		/// a and b are the overlapping plain cubes. c and d have the same shapes but one material
		/// per face, and are used to check that materials survive a union.
		/// </summary>
		static HostRun TwoCubes()
		{
			var host = new HostRun();
			host.Write("Assets/a.obj", HostRun.CubeObj(1f, "a"));
			host.Write("Assets/b.obj", MovedCube("b"));
			host.Write("Assets/c.obj", SixMaterials(HostRun.CubeObj(1f, "c"), "c"));
			host.Write("Assets/d.obj", SixMaterials(MovedCube("d"), "d"));
			return host;
		}

		/// <summary>
		/// Gives seven script lines. They fill both operand fields with object names, choose the
		/// operation and the result's name, run a frame, press Execute, then run another frame
		/// before the next step.
		/// </summary>
		static string[] Operation(string op, string name, string first = "a", string second = "b")
		{
			return new[] { "set \"operand (0)\" " + first, "set \"operand (1)\" " + second, "set Operation " + op, "set Name " + name, "frame", "press Execute", "frame" };
		}

		[Fact]
		public void WindowUnionIntersectionSubtract()
		{
			var host = TwoCubes();
			var script = new List<string> { "load Assets/a.obj", "load Assets/b.obj", "menu GameDraw/Boolean Window", "frame" };
			script.AddRange(Operation("Union", "U"));
			script.AddRange(Operation("Intersection", "I"));
			script.AddRange(Operation("Subtract", "S"));
			// Twelve materials between the operands: every one keeps its faces.
			script.AddRange(new[] { "load Assets/c.obj", "load Assets/d.obj" });
			script.AddRange(Operation("Union", "M", "c", "d"));
			script.Add("dump");
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			// Each triangle has its own three vertices (60 × 3 = 180). The result is centred on
			// its object: pos (-0.25, 0.25, 0.25) plus local bounds of ±0.75 gives x -1..0.5 and
			// y, z -0.5..1, the box around a and the mirrored b.
			Assert.Contains("mesh 'U' vertices 180 triangles 60 submeshes 2 bounds (-0.75, -0.75, -0.75)..(0.75, 0.75, 0.75)", output);
			Assert.Contains("U pos (-0.25, 0.25, 0.25)", output);
			// The intersection is the overlap, x -0.5..0 and y, z 0..0.5: a half-size of 0.25
			// around the same centre as the union.
			Assert.Contains("submeshes 2 bounds (-0.25, -0.25, -0.25)..(0.25, 0.25, 0.25)", output);
			Assert.Contains("I pos (-0.25, 0.25, 0.25)", output);
			// The subtraction only removes a corner, so a's full box remains as the bounds; 36
			// triangles with unshared vertices give 108.
			Assert.Contains("mesh 'S' vertices 108 triangles 36 submeshes 2 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output);
			Assert.Contains("mesh 'a' vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output);
			Assert.Contains("mesh 'b' vertices 24 triangles 12 submeshes 1 bounds (-1, 0, 0)..(0, 1, 1)", output);
			// Twelve submeshes, with the material names listed in order, c's six before d's six.
			Assert.Contains("mesh 'M' vertices 180 triangles 60 submeshes 12", output);
			Assert.Contains("materials c0, c1, c2, c3, c4, c5, d0, d1, d2, d3, d4, d5", output);
		}

		[Fact]
		public void CountBelowTwoAndEmptySlotMakeNothing()
		{
			var host = TwoCubes();
			string output = host.Run("load Assets/a.obj", "menu GameDraw/Boolean Window", "frame", "set Count 1", "set \"operand (0)\" a", "set Name R", "frame", "press Execute", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// Count 1 leaves a single operand, so pressing Execute must add no object called R to
			// the dump.
			Assert.DoesNotContain("  R pos", output);
		}

		// Rule tests on BSP itself.

		static BSP Cube(Vector3 position)
		{
			// The mesh is built around the origin and the GameObject's position places it. The
			// shifted-cube results below, with union bounds reaching 1, depend on fromMesh
			// applying that transform.
			var go = new GameObject("c");
			go.transform.position = position;
			return BSP.fromMesh(CubeMesh(Vector3.zero), go.transform, 0, 0);
		}

		static Mesh CubeMesh(Vector3 offset)
		{
			var mesh = new Mesh();
			var v = new List<Vector3>();
			var t = new List<int>();
			// For each outward axis n, u is another axis (up for the x faces, right for the rest)
			// and w = n × u is the third. The corners (n ± u ± w) × 0.5 then form the face square
			// half a unit out; for n = right, u = up and w = forward, giving corners at x = 0.5
			// with y and z at ±0.5.
			foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
			{
				Vector3 u = n.x != 0 ? Vector3.up : Vector3.right, w = Vector3.Cross(n, u);
				int s = v.Count;
				v.AddRange(new[] { (n - u - w) * 0.5f + offset, (n + u - w) * 0.5f + offset, (n + u + w) * 0.5f + offset, (n - u + w) * 0.5f + offset });
				// Each face gets four fresh vertices and two triangles, (s, s+1, s+2) and (s, s+2,
				// s+3), which split the quad along one diagonal; faces share no vertices.
				t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
			}
			mesh.vertices = v.ToArray();
			mesh.triangles = t.ToArray();
			return mesh;
		}

		// Volume and area of the triangles, after checking that every edge is shared by exactly one
		// opposite edge (a closed surface).
		static void Measure(BSP bsp, out float volume, out float area, out Bounds bounds)
		{
			var pts = new List<Vector3>();
			var tris = new List<int>();
			// The second callback appends every vertex and returns its new index without merging
			// duplicates, so corners are matched later by position rounded to three decimals, not
			// by index.
			bsp.ToTriangleList((p, uv, o, m) => new PostionUVPair(p, uv, o, m), v => { pts.Add(v.position); return pts.Count - 1; }, (a, b, c, info) => tris.AddRange(new[] { a, b, c }));
			Func<int, string> key = i => string.Format(CultureInfo.InvariantCulture, "{0:0.000},{1:0.000},{2:0.000}", pts[i].x, pts[i].y, pts[i].z);
			var edges = new Dictionary<string, int>();
			volume = area = 0f;
			// Starts the bounds at the first point; an empty result has no pts[0] and throws here
			// instead of measuring zero.
			Vector3 min = pts[0];
			Vector3 max = min;
			for (int i = 0; i < tris.Count; i += 3)
			{
				Vector3 a = pts[tris[i]], b = pts[tris[i + 1]], c = pts[tris[i + 2]];
				// Adds the signed volume of the tetrahedron from the origin to the triangle.
				// Summed over a closed, consistently wound surface, this gives the enclosed volume
				// wherever the origin lies.
				volume += Vector3.Dot(a, Vector3.Cross(b, c)) / 6f;
				area += Vector3.Cross(b - a, c - a).magnitude / 2f;
				for (int k = 0; k < 3; k++)
				{
					// A directed edge from corner k to the next one, keyed by rounded positions,
					// such as "0.000,0.000,0.000>0.500,0.000,0.000".
					string e = key(tris[i + k]) + ">" + key(tris[i + (k + 1) % 3]);
					edges[e] = edges.TryGetValue(e, out int n) ? n + 1 : 1;
					min = Vector3.Min(min, pts[tris[i + k]]);
					max = Vector3.Max(max, pts[tris[i + k]]);
				}
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
			foreach (var e in edges)
			{
				string[] ab = e.Key.Split('>');
				// Each directed edge must occur once and its reverse once, so the surface is
				// closed and consistently wound. An edge that meets two shorter edges (a
				// T-junction) fails, because their keys differ.
				Assert.True(e.Value == 1 && edges.TryGetValue(ab[1] + ">" + ab[0], out int back) && back == 1, "open edge " + e.Key);
			}
		}

		[Theory]
		[InlineData("union", 1.875f, 10.5f, -0.5f, 1f)]
		[InlineData("intersect", 0.125f, 1.5f, 0f, 0.5f)]
		[InlineData("subtract", 0.875f, 6f, -0.5f, 0.5f)]
		public void OperationsGiveClosedSolids(string op, float volume, float area, float min, float max)
		{
			// The cubes overlap in a 0.5 cube of volume 0.125, with three 0.25 faces inside each
			// cube. Union: 1 + 1 − 0.125 = 1.875, area 12 − 2 × 0.75 = 10.5. Intersection: 0.125,
			// area 6 × 0.25 = 1.5. Subtraction: 1 − 0.125 = 0.875, area 6 − 0.75 + 0.75 = 6, since
			// b's faces inside a replace the removed ones. The operation changes a in place, and a
			// is what gets measured.
			BSP a = Cube(Vector3.zero), b = Cube(new Vector3(0.5f, 0.5f, 0.5f));
			if (op == "union") a.Union(b); else if (op == "intersect") a.Intersect(b); else a.Subtract(b);
			Measure(a, out float v, out float s, out Bounds bounds);
			Assert.Equal(volume, v, 3);
			Assert.Equal(area, s, 3);
			Assert.Equal(new Vector3(min, min, min), bounds.min);
			Assert.Equal(new Vector3(max, max, max), bounds.max);
		}

		[Fact]
		public void BooleanNodeOutputsTheResult()
		{
			var a = new CSGMeshInput();
			var b = new CSGMeshInput();
			a.vars[0].value = CubeMesh(Vector3.zero);
			b.vars[0].value = CubeMesh(new Vector3(0.5f, 0.5f, 0.5f));
			var node = new CSGBoolean();
			node.inputs[0].linkTo(a, NodePort.PortType.output, 0);
			node.inputs[1].linkTo(b, NodePort.PortType.output, 0);
			// No operation is set on the node, and the output spans 0..0.5 with 12 triangles, the
			// overlap cube as six two-triangle faces. This pins the node's default result to the
			// intersection.
			node.Execute(Node.CallerNode.Front);
			var mesh = (Mesh)node.outputs[0].value;
			Assert.Equal(12, mesh.triangles.Length / 3);
			Assert.Equal(Vector3.zero, mesh.vertices.Aggregate(Vector3.Min));
			Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), mesh.vertices.Aggregate(Vector3.Max));
		}

		[Fact]
		public void SpanningPolygonIsCutAlongThePlane()
		{
			var verts = new List<CSGVertex>();
			foreach (Vector3 p in new[] { new Vector3(-1, 0, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) })
				verts.Add(new CSGVertex(p, Vector3.back, new Vector2(p.x, p.y)));
			var poly = new CSGPolygon(verts, 0, 0);
			var front = new List<CSGPolygon>();
			var back = new List<CSGPolygon>();
			var coplanar = new List<CSGPolygon>();
			// The plane x = 0.5 (normal right, distance 0.5) crosses the quad, which spans x
			// -1..1. The same list takes both coplanar outputs and must stay empty.
			poly.Split(Vector3.right, 0.5f, coplanar, coplanar, front, back);
			Assert.Empty(coplanar);
			Assert.True(front.Count == 1 && back.Count == 1);
			Assert.All(front[0].Vertices, v => Assert.True(v.Position.x >= 0.5f));
			Assert.All(back[0].Vertices, v => Assert.True(v.Position.x <= 0.5f));
			// The cut on the top edge from (-1, 1) to (1, 1) lies at t = 0.75, so its UV x is
			// interpolated like the position: -1 + 0.75 × 2 = 0.5.
			Assert.Contains(front[0].Vertices, v => v.Position == new Vector3(0.5f, 1, 0) && Mathf.Abs(v.UV.x - 0.5f) < 1e-6f);
			Assert.Equal(poly.Normal, front[0].Normal);
		}

		[Fact]
		public void CoplanarFacesAreKeptOnce()
		{
			// Side by side: top, bottom, front and back faces lie in one plane each.
			BSP a = Cube(Vector3.zero);
			// A shift of 0.5 in x makes a 1.5 × 1 × 1 box: volume 1.5, area 2 × (1.5 + 1.5 + 1) =
			// 8. Keeping both copies of the shared top, bottom, front and back pieces would add
			// area and fail the edge check.
			a.Union(Cube(new Vector3(0.5f, 0f, 0f)));
			Measure(a, out float v, out float s, out Bounds bounds);
			Assert.Equal(1.5f, v, 3);
			Assert.Equal(8f, s, 3);
			// Touching: the two faces at x = 0.5 face each other and both go.
			BSP c = Cube(Vector3.zero);
			// The result is a 2 × 1 × 1 box: volume 2 and area 2 × (2 + 2 + 1) = 10, which is the
			// two cubes' 12 less the two unit faces where they meet.
			c.Union(Cube(new Vector3(1f, 0f, 0f)));
			Measure(c, out v, out s, out bounds);
			Assert.Equal(2f, v, 3);
			Assert.Equal(10f, s, 3);
		}
	}
}
