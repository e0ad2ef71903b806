/*
 * Tests the modelling core in two ways. Most tests start from a shared script prefix that loads
 * the cube, enables GameDraw and enters mesh editing, then drive clicks, drags, keys and settings
 * and read the dumped selection, bounds and positions. Two tests build a GDMesh directly from
 * hand-made meshes to check position merging, edges, quad pairing and elements. A separate
 * non-parallel collection checks that the mesh filter inspector adds and removes its own undo
 * listener.
 */
using System;
using System.Linq;
using System.Reflection;
using GameDraw;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class RuntimeCoreTests
	{
		/// <summary>
		/// Each step is followed by a frame so the scene view draws before the next command.
		/// </summary>
		static readonly string[] Enable = { "load Assets/cube.obj", "select cube", "frame", "press Enable/Disable GameDraw", "frame", "press Edit your mesh", "frame" };

		static string Run(params string[] script)
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			// The prefix runs before the test's own commands, so every test script starts in edit
			// mode.
			string output = host.Run(Enable.Concat(script).ToArray());
			Assert.True(host.ExitCode == 0, output);
			return output;
		}

		[Fact]
		public void EnablingTheToolsBuildsTheControllerAndRebuildKeepsIt()
		{
			string output = Run("menu GameDraw/Modelling/Selection/Triangle", "click 400 300", "press B", "frame", "dump");
			// The pick of triangle 0 and the mesh counts are both still there after B and another
			// frame.
			Assert.Contains("sub-selection of cube: triangle vertices [] edges [] triangles [0]", output);
			Assert.Contains("mesh 'cube' vertices 24 triangles 12", output);
		}

		[Fact]
		public void ClicksSelectInEachModeWithShiftAddingAndABoxDrag()
		{
			string output = Run("menu GameDraw/Modelling/Selection/Vertex", "click 426 274", "dump",
				"menu GameDraw/Modelling/Selection/Triangle", "click 400 300", "click 390 310 shift", "dump",
				"menu GameDraw/Modelling/Selection/Edge", "click 400 273", "dump",
				"menu GameDraw/Modelling/Selection/Element", "click 400 300", "dump",
				"menu GameDraw/Modelling/Selection/Vertex", "drag 350 250 450 350", "dump",
				"menu GameDraw/Modelling/Selection/Modify/Shrink", "frame", "dump");
			Assert.Contains("vertex vertices [2] edges []", output);
			// A shift-click adds triangle 1 to triangle 0 rather than replacing it.
			Assert.Contains("triangle vertices [2] edges [] triangles [0,1]", output);
			Assert.Contains("edge vertices [2] edges [1] triangles [0,1]", output);
			Assert.Contains("elements [0]", output);
			Assert.Contains("vertex vertices [0,1,2,3,4,5,6,7]", output);
			// On a closed cube no selected vertex has an unselected neighbour, so Shrink keeps all eight.
			Assert.Equal(2, output.Split("vertex vertices [0,1,2,3,4,5,6,7]").Length - 1);
		}

		[Fact]
		public void BoxDraggedLeftOrUpSelectsWhatItCovers()
		{
			// Drags from bottom-right to top-left and from bottom-left to top-right must each
			// select all eight vertices, counted the same way.
			string output = Run("menu GameDraw/Modelling/Selection/Vertex", "drag 450 350 350 250", "dump", "drag 350 350 450 250", "dump");
			Assert.Equal(2, output.Split("vertex vertices [0,1,2,3,4,5,6,7]").Length - 1);
		}

		[Fact]
		public void EditAfterChoosingTheOriginalEditsTheCopy()
		{
			string output = Run("menu GameDraw/Modelling/Selection/Vertex", "click 426 274", "set Translate 0.5,1.5,-0.5", "frame 2",
				"press Original Mesh", "frame", "press Edit your mesh", "frame", "click 374 326", "set Translate -0.5,-1.5,-0.5", "frame 2", "dump",
				"press Original Mesh", "frame", "dump");
			// This bounds line holds both edits (y up to 1.5 and down to -1.5), so the second edit
			// landed on the same copy as the first.
			Assert.Contains("bounds (-0.5, -1.5, -0.5)..(0.5, 1.5, 0.5)", output);
			// Only the text after the last Original Mesh press is searched, and there the
			// unit-cube bounds show the original was not touched.
			Assert.Contains("bounds (-0.5, -0.5, -0.5)..(0.5, 0.5, 0.5)", output.Split("> press Original Mesh").Last());
		}

		[Fact]
		public void MoveScaleRotateAndHandlesChangeEverySplitCopy()
		{
			string output = Run("menu GameDraw/Modelling/Selection/Triangle", "click 400 300", "click 390 310 shift",
				"key R", "set Scale 2,2,1", "frame 2", "dump",
				"key E", "set Rotation 0,0,45", "frame 2", "dump",
				"key W", "set PositionHandle 0,0,-1.5", "frame 2", "dump");
			Assert.Contains("bounds (-1, -1, -0.5)..(1, 1, 0.5)", output);
			// Rotating 45° about z moves the scaled corner (1, 1) to (0, 1.414), which widens both
			// x and y to ±1.414.
			Assert.Contains("bounds (-1.414, -1.414, -0.5)..(1.414, 1.414, 0.5)", output);
			Assert.Contains("bounds (-1.414, -1.414, -1.5)..(1.414, 1.414, 0.5)", output);
			// The face's corners were split with the side faces, yet the cube stays closed: 8 distinct positions.
			string positions = output.Split('\n').Last(l => l.Contains("positions"));
			// The last positions line is the final dump. Its tuples are joined by ") (", so 8
			// pieces means 8 tuples.
			Assert.Equal(8, positions.Split(") (").Length);
		}

		[Fact]
		public void SoftSelectionMovesGrownNeighboursByTheirWeight()
		{
			string output = Run("menu GameDraw/Modelling/Selection/Vertex", "click 426 274", "press Use Soft Selection", "frame",
				"menu GameDraw/Modelling/Selection/Modify/Grow", "set Translate 0.5,1.5,-0.5", "frame 2", "dump");
			// Grow adds vertex 2's neighbours 1, 0, 3, 4 and 7 after it, in that order.
			Assert.Contains("vertex vertices [2,1,0,3,4,7]", output);
			Assert.Contains("(0.5, 1.5, -0.5)", output);
			// This neighbour rose from 0.5 to 1.25, three quarters of the picked vertex's rise
			// from 0.5 to 1.5.
			Assert.Contains("(-0.5, 1.25, -0.5)", output);
			Assert.Contains("(-0.5, 0.5, 0.5)", output);
		}

		[Fact]
		public void UndoOfABatchBeforeAnyModellingEditLeavesTheMeshAsItWas()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			// The first undo comes before the scene view has drawn (no controller yet), the second before any edit.
			string output = host.Run("load Assets/cube.obj", "select cube", "menu GameDraw/Optimization/Batching/Batch current GameObject", "menu Edit/Undo",
				"frame", "menu GameDraw/Optimization/Batching/Batch current GameObject", "menu Edit/Undo", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// After two batch-and-undo pairs the cube's counts are unchanged.
			Assert.Contains("mesh 'cube' vertices 24 triangles 12", output);
		}

		internal static GDMesh Topology(Mesh mesh)
		{
			var gd = new GDMesh();
			gd.Build(mesh);
			return gd;
		}

		static Mesh Quad(int submeshes)
		{
			var mesh = new Mesh();
			// Index 4 repeats the position of index 2, so merging by position leaves four
			// vertices. With one submesh both triangles share it; with two, each gets its own.
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) };
			mesh.subMeshCount = submeshes;
			if (submeshes == 1) mesh.SetTriangles(new[] { 0, 1, 2, 0, 4, 3 }, 0);
			else { mesh.SetTriangles(new[] { 0, 1, 2 }, 0); mesh.SetTriangles(new[] { 0, 4, 3 }, 1); }
			return mesh;
		}

		[Fact]
		public void TopologyMergesSharedPositionsAndPairsQuads()
		{
			var gd = Topology(Quad(1));
			Assert.Equal(4, gd.vertices.Count);
			Assert.Equal(5, gd.edges.Count);
			// The third corner of face 0 is index 2, and its position key lists both indices that
			// share that position.
			Assert.Equal(new[] { 2, 4 }, gd.relatedVertices[gd.faces[0].Vertices[2].Traits.hashCode].ToArray());
			Assert.Equal(1, gd.faces[0].quadMatch);
			Assert.Equal(0, gd.faces[1].quadMatch);
			// Five edges: the four outer sides, each on one face, and the diagonal from 0 to the
			// merged 2/4 corner, shared by both faces.
			GDMesh.Edge diagonal = gd.edges.Single(e => e.Faces.Count == 2);
			Assert.False(diagonal.isBoundary);
			Assert.Equal(4, gd.edges.Count(e => e.isBoundary));
			Assert.True(gd.vertices.All(v => v.OnBoundary));
			Assert.Equal(Enumerable.Range(0, gd.edges.Count), gd.edges.Select(e => e.Index));
		}

		[Fact]
		public void TrianglesOfTwoSubmeshesAreTwoElementsAndNoQuad()
		{
			var gd = Topology(Quad(2));
			// Even though the diagonal is shared, the two submeshes make two elements, and a
			// quadMatch of -1 means face 0 has no pair.
			Assert.Equal(2, gd.elements.Count);
			Assert.Equal(1, gd.faces[1].Element.Index);
			Assert.Equal(1, gd.faces[1].Traits.ID);
			Assert.Equal(-1, gd.faces[0].quadMatch);
		}
	}

	/// <summary>
	/// With parallelization disabled, this collection never runs alongside other test classes.
	/// </summary>
	[CollectionDefinition("FilterInspector", DisableParallelization = true)]
	public class FilterInspectorCollection { }

	// The undo listeners and the manager are shared by everything in this process, so this runs alone.
	[Collection("FilterInspector")]
	public class FilterInspectorTests
	{
		[Fact]
		public void TheInspectorJoinsAndLeavesTheUndoListenersAndTheManagerFollowsAMove()
		{
			FieldInfo undo = typeof(EditorApplication).GetField("undoRedoPerformed", BindingFlags.NonPublic | BindingFlags.Static);
			EditorApplication.CallbackFunction other = () => { };
			// Seeding the private static field with one known delegate makes the listener count
			// predictable.
			undo.SetValue(null, other);
			var go = new GameObject("moved");
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			var editor = (MeshFilterEditor)HostEditors.OpenEditor(typeof(MeshFilterEditor), go.GetComponent<MeshFilter>());
			try
			{
				// Opening the inspector adds exactly one listener to the known one.
				Assert.Equal(2, ((Delegate)undo.GetValue(null)).GetInvocationList().Length);
				editor.filter = go.GetComponent<MeshFilter>();
				editor.manager = GDManager.forceGetManager();
				go.transform.position = new Vector3(1, 2, 3);
				// The manager's position must equal the object's new position (1, 2, 3).
				editor.UpdateManagerTransform();
				Assert.Equal(new Vector3(1, 2, 3), editor.manager.transform.position);
			}
			finally
			{
				// The manager is set and no controller was fetched.
				HostEditors.CloseEditors();
				UnityEngine.Object.DestroyImmediate(go);
			}
			object left = undo.GetValue(null);
			undo.SetValue(null, null);
			// Once the editor is closed the field again holds only the known delegate, so the
			// editor removed its own listener and nothing else.
			Assert.Same(other, left);
		}
	}
}
