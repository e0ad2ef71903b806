/*
 * Checks the mesh editing tools in two ways. The first tests drive the host with menu commands,
 * clicks and drags on small OBJ meshes, then match vertex and triangle counts, bounds and
 * selections in the dump text. The tests after the rules marker call GDController, GDMesh and the
 * editor statics directly in this process. The static host field keeps the last run, so a test can
 * read the files that run wrote. The in-process tests share static editor state such as
 * GDEditor.Controller and GDUndo.states, so they set it and reset it around each call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameDraw;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class ModellingTests
	{
		/// <summary>
		/// Loads the OBJ, selects it, turns the tools on and opens the Edit tab; every host run
		/// here begins with these steps.
		/// </summary>
		static string[] Enable(string name)
		{
			return new[] { "load Assets/" + name + ".obj", "select " + name, "frame", "press Enable/Disable GameDraw", "frame", "press Edit your mesh", "frame" };
		}

		// A flat fan in z = 0 seen from the camera: corners (-1,-1), (1,-1), (1,1), (-1,1) around (0,0), with the
		// left quarter (corners (-1,1), (-1,-1) and the middle) left open.
		const string Fan = "o fan\nv 1 -1 0\nv -1 -1 0\nv -1 1 0\nv 1 1 0\nv 0 0 0\nf 2 5 1\nf 3 5 2\nf 4 5 3\n";
		// A tetrahedron with corners at the origin, (-2,0,0), (0,1,0) and (0,0,1) (after the importer's x flip).
		const string Wedge = "o wedge\nv 0 0 0\nv 2 0 0\nv 0 1 0\nv 0 0 1\nf 1 3 2\nf 1 2 4\nf 1 4 3\nf 2 3 4\n";
		// A wall in x = 0 from z 0 to 2.
		const string Wall = "o wall\nv 0 -1 0\nv 0 1 0\nv 0 1 2\nv 0 -1 2\nf 3 2 1\nf 4 3 1\n";

		/// <summary>
		/// Set by Run and by the tests that build their own host, so the saved files can then be
		/// read from host.Folder.
		/// </summary>
		static HostRun host;

		/// <summary>
		/// Writes obj as Assets/name.obj in a fresh project and fails the test with the whole
		/// output if the host exits non-zero.
		/// </summary>
		static string Run(string name, string obj, params string[] script)
		{
			host = new HostRun();
			host.Write("Assets/" + name + ".obj", obj);
			string output = host.Run(Enable(name).Concat(script).ToArray());
			Assert.True(host.ExitCode == 0, output);
			return output;
		}

		static string Cube(params string[] script) { return Run("cube", HostRun.CubeObj(), script); }

		[Fact]
		public void DeleteSelectionInEachMode()
		{
			// Deleting one triangle of a quad leaves its one vertex that is not shared with the
			// other half unused, so 24 becomes 23 and 12 becomes 11.
			Assert.Contains("vertices 23 triangles 11", Cube("menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "menu GameDraw/Modelling/Delete Selection", "frame", "dump"));
			// The corner (0.5, 0.5, -0.5) is on 5 triangles.
			Assert.Contains("vertices 15 triangles 7", Cube("menu GameDraw/Modelling/Selection/Vertex", "click 426 274", "menu GameDraw/Modelling/Delete Selection", "frame", "dump"));
			// The edge joins two faces and lies on one triangle of each; both triangles go, each
			// losing its unshared vertex: 22 vertices, 10 triangles.
			Assert.Contains("vertices 22 triangles 10", Cube("menu GameDraw/Modelling/Selection/Edge", "click 400 274", "menu GameDraw/Modelling/Delete Selection", "frame", "dump"));
			// Element mode selects the whole cube, so nothing is left.
			Assert.Contains("vertices 0 triangles 0", Cube("menu GameDraw/Modelling/Selection/Element", "click 400 300", "menu GameDraw/Modelling/Delete Selection", "frame", "dump"));
		}

		// Two triangles, each its own submesh (element): one right of the origin and one left (after the importer's x flip).
		const string Two = "o two\nv 1 0 0\nv 2 0 0\nv 1 1 0\nv -1 0 0\nv -2 0 0\nv -1 1 0\nusemtl a\nf 1 3 2\nusemtl b\nf 4 5 6\n";

		[Fact]
		public void ClickingASelectedElementAgainKeepsItSelected()
		{
			// Element 1 is submesh b, which the x flip moves to the right. A second click on the
			// selected element must not toggle it off.
			Assert.Contains("element vertices [] edges [] triangles [] elements [1]", Run("two", Two, "menu GameDraw/Modelling/Selection/Element", "click 468 284", "click 468 284", "dump"));
		}

		[Fact]
		public void UndoStateRegisteredAfterAnUndoTakesTheUndoneOnesPlace()
		{
			// GDUndo keeps its states in statics, so they are cleared and UndoState.path is
			// pointed at a fresh temporary folder first.
			GameDrawEditor.GDUndo.states.Clear();
			GameDrawEditor.GDUndo.current = 0;
			GameDrawEditor.UndoState.path = Directory.CreateTempSubdirectory("gdundo").FullName + "/Assets";
			GameDrawEditor.GDUndo.RegisterUndo("move");
			GameDrawEditor.GDUndo.RegisterUndo("extrude");
			GameDrawEditor.GDUndo.PerformUndo();
			GameDrawEditor.GDUndo.RegisterUndo("weld");
			// Undo steps back past "extrude"; the next registration drops it, so "weld" takes
			// index 1 after "move".
			Assert.Equal(new[] { "move", "weld" }, GameDrawEditor.GDUndo.states.Select(s => s.name));
			Assert.Equal(1, GameDrawEditor.GDUndo.states[1].index);
		}

		[Fact]
		public void EditUndoAndRedoPutTheMeshBack()
		{
			// The clicked corner ends at x 1 and y 1, so only those two axes of the bounds grow.
			// Dumps 1 to 3 check undo, redo, and the undo of a deletion.
			string[] dumps = Cube("menu GameDraw/Modelling/Selection/Vertex", "click 426 274", "set Translate 1,1,-0.5", "frame 3", "dump",
				"menu Edit/Undo", "frame", "dump", "menu Edit/Redo", "frame", "dump",
				"menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "menu GameDraw/Modelling/Delete Selection", "frame", "menu Edit/Undo", "frame", "dump")
				.Split("> dump").Skip(1).ToArray();
			Assert.Contains("bounds (-0.5, -0.5, -0.5)..(1, 1, 0.5)", dumps[0]);
			Assert.Contains("vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", dumps[1]);
			Assert.Contains("bounds (-0.5, -0.5, -0.5)..(1, 1, 0.5)", dumps[2]);
			Assert.Contains("vertices 24 triangles 12", dumps[3]);
		}

		[Fact]
		public void ExtrudeFrontQuadMakesABoxOneUnitOut()
		{
			string output = Cube("menu GameDraw/Modelling/Selection/Triangle", "press \"Detect Quads (Alpha)\"", "frame", "click 380 322",
				"menu GameDraw/Modelling/Extrude Selection", "frame", "dump");
			// 4 moved corners and 4 walls of 4 vertices replace the face's 4; 4 wall triangles are added.
			Assert.Contains("vertices 40 triangles 20 submeshes 1 bounds (-0.5, -0.5, -1.5)..(0.5, 0.5, 0.5)", output);
			// With quad detection on, the click selects both halves of the front face.
			Assert.Contains("triangles [1,0]", output);
		}

		[Fact]
		public void SubdivideAtCentresAndAtEdges()
		{
			// Each of the 12 triangles gets a centre vertex and splits into three: 24 + 12 = 36
			// vertices and 12 x 3 = 36 triangles.
			Assert.Contains("vertices 36 triangles 36", Cube("menu GameDraw/Modelling/Subdivide/Center", "frame", "dump"));
			// Each face gets 5 edge middles (4 sides and the diagonal).
			Assert.Contains("vertices 54 triangles 48", Cube("menu GameDraw/Modelling/Subdivide/Edge", "frame", "dump"));
		}

		[Fact]
		public void CapClosesTheOpenQuarterFacingTheCamera()
		{
			// The first click finds no triangle in the open quarter. The drag picks its corners
			// and the middle, and Cap fills it.
			string output = Run("fan", Fan, "menu GameDraw/Modelling/Selection/Triangle", "click 365 300", "dump",
				"menu GameDraw/Modelling/Selection/Vertex", "drag 340 240 406 360", "menu GameDraw/Modelling/Cap", "frame",
				"menu GameDraw/Modelling/Selection/Triangle", "click 365 300", "dump");
			Assert.Contains("triangle vertices [] edges [] triangles [] elements []", output);
			// The fan's 5 vertices and 3 triangles gain one triangle with its own 3 vertices.
			Assert.Contains("mesh 'fan' vertices 8 triangles 4", output);
			// The new triangle has index 3, after the three originals, and being hit by the click
			// shows that it faces the camera.
			Assert.Contains("triangle vertices [0,1,4] edges [] triangles [3]", output);
		}

		[Fact]
		public void WeldJoinsTwoCornersAtTheirMiddle()
		{
			// The two corners lie on the front face's diagonal, √2 ≈ 1.41 apart, which is inside
			// the weld threshold of 1.5.
			string output = Cube("menu GameDraw/Modelling/Selection/Vertex", "click 380 322", "click 423 280 shift",
				"set \"Weld Threshold\" 1.5", "frame", "menu GameDraw/Modelling/Weld", "frame", "dump");
			// The front face's two triangles collapse on the welded diagonal.
			Assert.Contains("vertices 20 triangles 10", output);
			// The weld places the joined vertex at the middle of the two corners, on the front
			// face.
			Assert.Contains("(0, 0, -0.5)", output);
			Assert.Matches(@"vertex vertices \[\d+\] edges", output);
		}

		[Fact]
		public void FlipFaceTurnsItAwayFromTheCamera()
		{
			string output = Cube("menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "dump", "menu GameDraw/Modelling/Flip Face", "frame",
				"menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "dump");
			// Before the flip the click hits triangle 1; after it the same click hits nothing.
			Assert.Contains("triangles [1] elements", output);
			Assert.Contains("triangle vertices [] edges [] triangles [] elements []", output);
		}

		[Fact]
		public void CloneAndDetachMakeNewObjects()
		{
			string output = Cube("menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "menu GameDraw/Modelling/Clone", "frame",
				"menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "menu GameDraw/Modelling/Detach", "frame", "dump");
			// Clone leaves the cube whole; the later Detach removes the triangle from it, so 24/12
			// becomes 23/11.
			Assert.Contains("mesh 'cube' vertices 23 triangles 11", output);
			Assert.Contains("mesh 'cube (clone)' vertices 3 triangles 1 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, -0.5)", output);
			Assert.Contains("mesh 'cube (detached)' vertices 3 triangles 1 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, -0.5)", output);
		}

		[Fact]
		public void MirrorFlipsZAndSmoothShrinksTheCube()
		{
			// After the importer's x flip the wedge spans x −2..0 and z 0..1; mirroring puts it at
			// z −1..0.
			Assert.Contains("bounds (-2, 0, -1)..(0, 1, 0)", Run("wedge", Wedge, "menu GameDraw/Modelling/Mirror", "frame", "dump"));
			Assert.Contains("bounds (-0.333, -0.333, -0.333)..(0.333, 0.333, 0.333)", Cube("menu GameDraw/Modelling/Smooth", "frame", "dump"));
		}

		[Fact]
		public void SmoothNormalsAveragesTheCornerNormals()
		{
			// The normals panel recalculates normals on every pass until its toggle is turned off.
			Cube("press \"Auto Recal. normals\"", "frame", "menu GameDraw/Modelling/SmoothNormals", "frame", "press \"General information about your mesh\"", "frame",
				"file Assets/smooth.asset", "press \"Save Mesh\"", "frame");
			string saved = File.ReadAllText(Path.Combine(host.Folder, "Assets/smooth.asset"));
			// This is the slice of the saved JSON between the m_Normals and m_Tangents keys, which
			// holds only the normals.
			string normals = saved.Substring(saved.IndexOf("m_Normals"), saved.IndexOf("m_Tangents") - saved.IndexOf("m_Normals"));
			// A flat front face would keep (0, 0, −1) at its corners; averaged corners point away
			// from the axis.
			Assert.DoesNotContain("\"x\":0,\"y\":0,\"z\":-1", normals);
		}

		[Fact]
		public void AssignMaterialMovesTheFaceToThatSubmesh()
		{
			// The edits put face 1 in submesh "red" and faces 2 to 6 in "grey", so red holds
			// triangles 0 and 1 and grey holds the other 10.
			string obj = HostRun.CubeObj().Replace("f 1/4/1", "usemtl red\nf 1/4/1").Replace("f 5/4/2", "usemtl grey\nf 5/4/2");
			string output = Run("cube", obj, "menu GameDraw/Modelling/Selection/Triangle", "click 380 322",
				"set \"Use Material ID\" true", "frame", "set \"Material ID\" 1", "frame", "dump", "menu GameDraw/Modelling/Material/Assign", "frame", "dump");
			Assert.Contains("materials red, grey", output);
			// Face 1 was the red submesh's last; it is now the last face of the grey one.
			Assert.Contains("triangles [1] elements", output);
			Assert.Contains("triangles [11] elements", output);
		}

		[Fact]
		public void SplitEdgeSplitsBothFacesOnIt()
		{
			string output = Cube("menu GameDraw/Modelling/Selection/Edge", "click 400 274", "frame", "press \"Split Edge\"", "frame", "dump");
			// Each of the two faces on the edge gains a midpoint vertex and one triangle: 26
			// vertices, 14 triangles.
			Assert.Contains("vertices 26 triangles 14", output);
		}

		[Fact]
		public void SliceCutsAlongAPlaneAwayFromTheOrigin()
		{
			// The wall's two triangles share the diagonal from (0, −1, 0) to (0, 1, 2), and the
			// plane at z = 1.5 crosses that diagonal at y = 0.5.
			string output = Run("wall", Wall, "press Slice", "frame", "set PositionHandle 0,0,1.5", "frame", "press Slice#2", "frame", "dump");
			// The 3 cut points join the 4 corners, and each triangle splits into three: 7
			// vertices, 6 triangles.
			Assert.Contains("vertices 7 triangles 6", output);
			Assert.Contains("(0, 1, 1.5) (0, 0.5, 1.5) (0, -1, 1.5)", output);
		}

		[Fact]
		public void MovePivotAndCenterPivotKeepTheMeshInPlace()
		{
			string output = Cube("press \"Move pivot\"", "frame", "set PositionHandle 0.5,0.5,0", "frame", "frame", "dump",
				"press \"Move pivot\"", "frame", "press \"Optimize your mesh\"", "frame", "press \"Center Pivot\"", "frame", "frame", "dump");
			// With the pivot at (0.5, 0.5, 0) the object moves there, and the mesh shifts by the
			// opposite amount, so its world position stays the same. The carriage returns are
			// removed so the multi-line match holds on either kind of line ending.
			Assert.Contains("cube pos (0.5, 0.5, 0) rot (-0, 0, 0) scale (1, 1, 1) [Transform, MeshFilter, MeshRenderer]\n    mesh 'cube' vertices 24 triangles 12 submeshes 1 bounds (-1, -1, -0.5)..(0, 0, 0.5)", output.Replace("\r", ""));
			Assert.Contains("cube pos (0, 0, 0) rot (-0, 0, 0) scale (1, 1, 1) [Transform, MeshFilter, MeshRenderer]\n    mesh 'cube' vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output.Replace("\r", "").Split("press \"Center Pivot\"")[1]);
		}

		[Fact]
		public void QuadsToggleSelectsBothHalvesOfAFace()
		{
			Assert.Contains("triangles [1,0]", Cube("menu GameDraw/Modelling/Selection/Triangle", "frame", "press \"Detect Quads (Alpha)\"", "frame", "click 380 322", "dump"));
		}

		[Fact]
		public void SnapToMeshDropsAVertexOntoAPlane()
		{
			host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			// The Plane primitive is made before the cube is loaded, so a surface lies below the
			// clicked vertex.
			string output = host.Run(new[] { "menu GameDraw/Primitives", "frame", "press Plane", "frame" }.Concat(Enable("cube"))
				.Concat(new[] { "menu GameDraw/Modelling/Selection/Vertex", "click 423 280", "frame", "press \"Down (-Y)\"", "frame", "dump" }).ToArray());
			Assert.True(host.ExitCode == 0, output);
			// Down (−Y) moves the vertex to y 0, the plane's height, while x and z stay as they
			// were.
			Assert.Contains("(0.5, 0, -0.5)", output);
		}

		[Fact]
		public void GeneralPageSavesExportsAndRecalculates()
		{
			string output = Cube("press \"General information about your mesh\"", "frame", "press \"Recalculate Tangents\"", "frame",
				"file Assets/saved.asset", "press \"Save Mesh\"", "frame", "file Assets/out.obj", "press \"Export .OBJ\"", "frame",
				"load Assets/out.obj", "dump");
			Assert.Contains("mesh 'saved' vertices 24 triangles 12", output);
			Assert.Contains("mesh 'out' vertices 24 triangles 12 submeshes 1 bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output);
			string saved = File.ReadAllText(Path.Combine(host.Folder, "Assets/saved.asset"));
			// After Recalculate Tangents the saved asset has a tangent array rather than null.
			Assert.DoesNotContain("\"m_Tangents\":null", saved);
		}

		[Fact]
		public void SavingAfterRemovingDuplicatesShowsTheSavedCopy()
		{
			// The variant saved as Assets/v.mesh belongs to an asset that is not a .asset, so the save after removing duplicates makes a copy.
			string output = Run("two", Two, "press \"Add to List\"", "frame", "press two", "frame", "press \"General information about your mesh\"", "frame",
				"file Assets/v.mesh", "press \"Save Mesh\"", "frame", "press \"Optimize your mesh\"", "frame",
				"answer yes", "file Assets/copy.asset", "press \"Remove duplicate materials\"", "frame", "frame", "dump");
			Assert.Contains("mesh 'copy' vertices 6 triangles 2", output);
		}

		[Fact]
		public void VariantsKeepTheOriginalAndRemoveShowsItAgain()
		{
			string output = Cube("press \"Add to List\"", "frame", "press cube", "frame",
				"menu GameDraw/Modelling/Selection/Triangle", "click 380 322", "menu GameDraw/Modelling/Delete Selection", "frame", "dump",
				"press \"Original Mesh\"", "frame", "dump", "press cube", "frame", "dump", "answer yes", "press \"Remove from List\"", "frame", "frame", "dump");
			// The dumps show the mesh after the deletion, the original, the variant again, and the
			// mesh after the variant is removed from the list.
			string[] dumps = output.Split("> dump").Skip(1).ToArray();
			Assert.Contains("vertices 23 triangles 11", dumps[0]);
			Assert.Contains("vertices 24 triangles 12", dumps[1]);
			Assert.Contains("vertices 23 triangles 11", dumps[2]);
			Assert.Contains("vertices 24 triangles 12", dumps[3]);
		}

		[Fact]
		public void SmoothingAngleSplitsTheWedgeAtItsSharpEdges()
		{
			// At 90 degrees the three square corners stay soft at the origin; the slanted face (109 degrees off) splits the other three.
			Assert.Contains("mesh 'wedge' vertices 7 triangles 4", Run("wedge", Wedge, "press \"Use Smoothing Angles\"", "frame", "press \"Recalculate Normals\"", "frame", "dump"));
		}

		[Fact]
		public void ImportingAPrefabSavesTheSelectionsUnsavedMeshes()
		{
			host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			host.Write("Assets/thing.prefab", "prefab");
			string output = host.Run(Enable("cube").Concat(new[] { "load Assets/thing.prefab", "dump" }).ToArray());
			Assert.True(host.ExitCode == 0, output);
			// Loading a prefab writes the selected cube's unsaved mesh to a numbered asset under
			// Assets/cube.
			Assert.Matches(@"Assets/cube/cube-\d+\.asset", output);
		}

		// ---- rules ----

		static GDController Controller(Mesh mesh)
		{
			// Wraps mesh in a new GameObject with a renderer and one material, builds a
			// GDController on it, and has CheckAndBuild(true) build its GDMesh data before the
			// rules tests use it.
			GameObject go = new GameObject("m");
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Diffuse")) };
			GDController c = new GDController(go, GDManager.forceGetManager());
			c.CheckAndBuild(true);
			return c;
		}

		static Mesh Make(Vector3[] v, int[] t)
		{
			// Normals are recalculated because the meshes here are built from bare positions and
			// indices.
			Mesh m = new Mesh();
			m.vertices = v;
			m.triangles = t;
			m.RecalculateNormals();
			return m;
		}

		// Two triangles whose near corners are gap apart along x.
		static Mesh TwoTriangles(float gap)
		{
			// Vertices 2 and 3 are the near corners: (1, 0, 0) and (1 + gap, 0, 0).
			return Make(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(1 + gap, 0, 0), new Vector3(1 + gap, 1, 0), new Vector3(2, 0, 0) },
				new[] { 0, 1, 2, 3, 4, 5 });
		}

		[Fact]
		public void WeldJoinsWithinTheThreshold()
		{
			GDController c = Controller(TwoTriangles(0.005f));
			c.selection.selectedVertices.AddRange(new[] { 2, 3 });
			// The 0.005 gap is inside the 0.01 threshold, so the 6 vertices become 5 and the
			// centre weld places the result midway, at 1.0025.
			GDMesh.GDMeshUtils.Weld(c, 0.01f, Vector3.zero, GDMesh.GDMeshUtils.WeldType.center, false);
			Assert.Equal(5, c.GDMesh.vertices.Count);
			Assert.Contains(c.mesh.vertices, p => p == new Vector3(1.0025f, 0, 0));
		}

		[Fact]
		public void BrushWeightIsReadAtTheBrushPixelUnderTheVertex()
		{
			// A 4 x 4 white brush, black at (2, 2); at radius 10 it covers 40 x 40 screen pixels, and the vertex at the origin falls on (2, 2).
			GDController c = Controller(TwoTriangles(0.5f));
			// SelectionByBrush reads its controller from the static GDEditor.Controller, so it is
			// set for the call and cleared after it.
			GameDrawEditor.GDEditor.Controller = c;
			Texture2D brush = new Texture2D(4, 4);
			brush.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
			brush.SetPixel(2, 2, Color.black);
			float[] weights = GameDrawEditor.GDEditor.SelectionByBrush(brush, new Vector3(400, 300, 0), new[] { 0 }, 10f, c.transform);
			GameDrawEditor.GDEditor.Controller = null;
			Assert.Equal(1f, weights[0]);
		}

		[Fact]
		public void HighlightingAnEdgePastStaleEdgeDataRebuildsFirst()
		{
			GDController c = Controller(TwoTriangles(0.5f));
			// The count is taken before the mesh gains triangle (1, 4, 2), so index stale lies
			// past the old edge list.
			int stale = c.GDMesh.edges.Count;
			c.mesh.triangles = new[] { 0, 1, 2, 3, 4, 5, 1, 4, 2 };
			GameDrawEditor.GDEditor.Controller = c;
			GameDrawEditor.GDEditor.HighlightEdge(stale);
			GameDrawEditor.GDEditor.Controller = null;
			// The new triangle brings edges 1-4 and 4-2, while 2-1 already exists, so the rebuilt
			// list has two more edges.
			Assert.Equal(stale + 2, c.GDMesh.edges.Count);
		}

		[Fact]
		public void DeletingFacesLeavesTheHoleOpenAndDropsLooseVertices()
		{
			// Unity's cube primitive has 24 vertices and 12 triangles, and its closed surface has
			// no boundary edges.
			GDController c = Controller(MeshUtil.CloneMesh(PrimitiveMeshForCube()));
			Assert.DoesNotContain(c.GDMesh.edges, e => e.isBoundary);
			GDMesh g = GDMesh.GDMeshUtils.DeleteFaces(c, new List<int> { 0, 1 });
			// Faces 0 and 1 are the two halves of one side, so removing them opens a square hole
			// with 4 boundary edges.
			Assert.Equal(4, g.edges.Count(e => e.isBoundary));
			Assert.Equal(10, g.faces.Count);
			// The GDMesh counts 8 vertices, one per corner position, while the mesh loses the 4
			// vertices of the removed side: 24 − 4 = 20.
			Assert.Equal(8, g.vertices.Count);
			Assert.Equal(20, c.mesh.vertexCount);
		}

		static Mesh PrimitiveMeshForCube()
		{
			GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
			return cube.GetComponent<MeshFilter>().sharedMesh;
		}

		[Fact]
		public void MirrorKeepsTheFacesOutward()
		{
			GDController c = Controller(MeshUtil.CloneMesh(PrimitiveMeshForCube()));
			float before = Volume(c.mesh);
			GDMesh.GDMeshUtils.MirrorMesh(c, new Vector3(1, 1, -1));
			Assert.Equal(1f, Mathf.Abs(before), 3);
			// Mirroring z reverses the winding unless the faces are turned as well, so the signed
			// volume of the unit cube must keep its value.
			Assert.Equal(before, Volume(c.mesh), 3);
		}

		// The signed volume: its sign tells which way the faces wind.
		static float Volume(Mesh m)
		{
			Vector3[] v = m.vertices;
			int[] t = m.triangles;
			float sum = 0f;
			// The cross product takes the third corner before the second, so reversing a mesh's
			// winding flips the sign of the sum.
			for (int i = 0; i < t.Length; i += 3) sum += Vector3.Dot(v[t[i]], Vector3.Cross(v[t[i + 2]], v[t[i + 1]])) / 6f;
			return sum;
		}

		[Fact]
		public void ChildPathRunsFromTheRootDown()
		{
			GameObject root = new GameObject("root"), child = new GameObject("child"), leaf = new GameObject("leaf");
			child.transform.parent = root.transform;
			leaf.transform.parent = child.transform;
			Assert.Equal("root/child/leaf", GameDrawEditor.PostProcessAll.getChildPath(leaf.transform, ""));
			// A root without a parent gives just its own name.
			Assert.Equal("root", GameDrawEditor.PostProcessAll.getChildPath(root.transform, ""));
			Object.DestroyImmediate(root);
		}

		[Fact]
		public void ObjTextUsesPointsWhateverTheLocale()
		{
			System.Globalization.CultureInfo was = System.Globalization.CultureInfo.CurrentCulture;
			// The German culture writes decimals with a comma, so the OBJ text must still come out
			// with points.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Mesh m = Make(new[] { new Vector3(0.5f, 0, 0), new Vector3(0, 1.5f, 0), new Vector3(0, 0, 2.5f) }, new[] { 0, 1, 2 });
				m.uv = new[] { new Vector2(0.25f, 0), Vector2.zero, Vector2.one };
				string text = GameDrawEditor.ObjExporter.MeshToString(m, new[] { new Material(Shader.Find("Diffuse")) });
				// The exporter negates x, so 0.5 is written as −0.5.
				Assert.Contains("v -0.5 0 0", text);
				Assert.Contains("vt 0.25 0", text);
			}
			finally { System.Globalization.CultureInfo.CurrentCulture = was; }
		}

		[Fact]
		public void MergeMakesOneSubmeshPerMaterialInTheRootsSpace()
		{
			Material red = new Material(Shader.Find("Diffuse")), grey = new Material(Shader.Find("Diffuse"));
			GameObject root = GameObject.CreatePrimitive(PrimitiveType.Cube);
			root.GetComponent<Renderer>().sharedMaterial = red;
			root.transform.position = new Vector3(5, 0, 0);
			GameObject a = GameObject.CreatePrimitive(PrimitiveType.Cube), b = GameObject.CreatePrimitive(PrimitiveType.Cube);
			a.GetComponent<Renderer>().sharedMaterial = grey;
			b.GetComponent<Renderer>().sharedMaterial = red;
			a.transform.parent = root.transform;
			b.transform.parent = root.transform;
			a.transform.localPosition = new Vector3(0, 2, 0);
			b.transform.localPosition = new Vector3(0, -2, 0);
			Material[] mats;
			// The root cube (red) and child b (red) share submesh 0, giving 24 triangles; child a
			// (grey) forms submesh 1, giving 12 triangles.
			Mesh merged = MeshUtil.Merge(root.transform, out mats);
			Assert.Equal(new[] { red, grey }, mats);
			Assert.Equal(2, merged.subMeshCount);
			Assert.Equal(24, merged.GetTriangles(0).Length / 3);
			Assert.Equal(12, merged.GetTriangles(1).Length / 3);
			Assert.Equal(new Vector3(0, 0, 0), merged.bounds.center);
			// In the root's space the cubes sit at y −2, 0 and 2, so the merged bounds run from
			// −2.5 to 2.5 on y around the origin, ignoring the root's position of x = 5.
			Assert.Equal(new Vector3(1, 5, 1), merged.bounds.size);
		}
	}
}
