/*
 * Four editor pieces are tested in this process: a transform graph node run twice, a node drawing
 * a Vector4 variable, the decimator's Initialize and End pair, and the scene-view hierarchy panel.
 * The tests build their own objects and set Event.current wherever drawing code runs. The two
 * tests that change static state (editor update callbacks, the active controller, scene GUI
 * delegates and host presses) put it back in finally blocks, so later tests find the host as it
 * was.
 */
using System;
using System.Linq;
using GameDraw;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// No window of the host draws the graph nodes, the decimator's End or the hierarchy panel, so they run here, in this process.
	public class NodesAndHierarchyTests
	{
		/// <summary>
		/// The node runs twice to show that each run starts again from the input. If the move were
		/// applied to the last output, the first vertex would end at (2,0,0) instead of (1,0,0).
		/// </summary>
		[Fact]
		public void TransformNodeMovesACopyOfItsInputAndRunsAgainFromIt()
		{
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
			mesh.triangles = new[] { 0, 1, 2 };
			var input = new CSGMeshInput();
			input.vars[0].value = mesh;
			var transform = new CSGTransform();
			// The transform's first input is linked to output port 0 of the input node, whose
			// first variable holds the mesh.
			transform.inputs[0].linkTo(input, NodePort.PortType.output, 0);
			transform.vars[0].value = new Vector3(1, 0, 0);
			transform.Execute(Node.CallerNode.Front);
			transform.Execute(Node.CallerNode.Front);
			// The default scale keeps the size; the move is made once, and the input mesh keeps its vertices.
			Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(1, 1, 0) }, ((Mesh)transform.outputs[0].value).vertices);
			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, mesh.vertices);
		}

		[Fact]
		public void NodeDrawKeepsAllFourComponentsOfAVector4()
		{
			var node = new Node();
			// The Vector4 must come back with w still 4 after drawing, not cut down to a Vector3.
			node.vars.Add(new NodeVar { name = "Tint", type = typeof(Vector4), value = new Vector4(1, 2, 3, 4) });
			// A Layout event is set first so that the GUI code called by DrawNode has a current
			// event.
			Event.current = new Event { type = EventType.Layout };
			node.DrawNode();
			Assert.Equal(new Vector4(1, 2, 3, 4), node.vars[0].value);
		}

		[Fact]
		public void LeavingTheDecimatorKeepsOtherToolsCallbacksAndNeedsNoBuffer()
		{
			var go = new GameObject("decimated", typeof(MeshFilter), typeof(MeshRenderer));
			Mesh mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
			mesh.triangles = new[] { 0, 1, 2 };
			go.GetComponent<MeshFilter>().sharedMesh = mesh;
			// This no-op callback stands for another tool's update handler, which End must leave
			// registered.
			EditorApplication.CallbackFunction other = () => { };
			// The shared active controller is saved here so the finally block can restore it for
			// later tests.
			GDController before = GDManager.activeController;
			GDManager.activeController = new GDController(go, go.AddComponent<GDManager>());
			EditorApplication.update += other;
			try
			{
				var decimator = new GDDecimator();
				decimator.Initialize();
				decimator.End();
				Assert.Contains(other, EditorApplication.update.GetInvocationList());
				// A controller without a buffer: End puts the mesh back without one.
				decimator = new GDDecimator();
				decimator.Initialize();
				// Initialize runs again after the buffer is cleared, so End then works against a
				// controller that has no decimatedMesh. The filter must still end up holding the
				// very mesh object assigned above.
				GDManager.activeController.decimatedMesh = null;
				decimator.Initialize();
				decimator.End();
				Assert.Same(mesh, go.GetComponent<MeshFilter>().sharedMesh);
			}
			finally
			{
				EditorApplication.update -= other;
				GDManager.activeController = before;
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		[Fact]
		public void HierarchyPanelKeepsOtherSceneHandlersAndExpandsOverInactiveChildren()
		{
			// This no-op stands for another tool's scene handler, which opening the panel must not
			// remove.
			SceneView.OnSceneFunc other = v => { };
			SceneView.onSceneGUIDelegate += other;
			var parent = new GameObject("HierarchyParent", typeof(MeshFilter), typeof(MeshRenderer));
			var child = new GameObject("HierarchyChild", typeof(MeshFilter), typeof(MeshRenderer));
			child.transform.parent = parent.transform;
			// The child is made inactive so the press on the parent's name has to expand over a
			// child that is not active.
			child.SetActive(false);
			try
			{
				GDHierarchyWindow.ShowSceneViewHierarchy();
				Assert.Contains(other, SceneView.onSceneGUIDelegate.GetInvocationList());
				Event.current = new Event { type = EventType.Layout };
				HostScript.Presses.Add("HierarchyParent");
				GDHierarchyWindow.DrawHierarchy();
				// The queued press must be used up by a button drawn for the parent during this
				// draw.
				Assert.Empty(HostScript.Presses);
			}
			finally
			{
				// These steps run even if an assert fails, because the frame state and the
				// delegate lists are shared with later tests.
				HostScript.EndFrame();
				SceneView.onSceneGUIDelegate -= other;
				// This removes the panel's own OnSceneGUI handler, in case the call above added
				// it.
				SceneView.onSceneGUIDelegate -= GDHierarchyWindow.OnSceneGUI;
				UnityEngine.Object.DestroyImmediate(child);
				UnityEngine.Object.DestroyImmediate(parent);
			}
		}
	}
}
