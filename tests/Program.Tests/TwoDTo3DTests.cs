using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameDraw;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class TwoDTo3DTests
	{
		// A 48 x 48 PNG with an opaque blue shape on transparent pixels: "L", "ring", "square" or "two" (two rectangles).
		static byte[] Png(string shape)
		{
			var t = new Texture2D(48, 48);
			for (int y = 0; y < 48; y++)
				for (int x = 0; x < 48; x++)
				{
					bool on = shape == "L" ? (x >= 8 && x < 20 && y >= 8 && y < 42) || (x >= 8 && x < 40 && y >= 8 && y < 18)
						: shape == "two" ? (x >= 8 && x < 20 || x >= 28 && x < 40) && y >= 8 && y < 40
						: x >= 8 && x < 40 && y >= 8 && y < 40 && !(shape == "ring" && x >= 18 && x < 30 && y >= 18 && y < 30);
					t.SetPixel(x, y, on ? new Color(0.1f, 0.2f, 0.8f, 1f) : new Color(0, 0, 0, 0));
				}
			return t.EncodeToPNG();
		}

		static HostRun Host(string shape)
		{
			var host = new HostRun();
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/shape.png"), Png(shape));
			return host;
		}

		static int Count(string text, string part) { return text.Split(part).Length - 1; }

		[Fact]
		public void PaintModeTurnsAStrokeIntoAnExtrudedObject()
		{
			var host = Host("square");
			string output = host.Run("menu GameDraw/GameDraw 2D/Enable-Disable Paint", "frame", "press \"Not Rigid\"", "set Width 12", "frame",
				"drag 300 300 450 320", "dump", "press \"Exit Paint Mode\"", "frame", "drag 300 300 450 320", "dump",
				"menu GameDraw/GameDraw 2D/Enable-Disable Paint", "frame", "dump", "menu GameDraw/GameDraw 2D/Enable-Disable Paint", "dump");
			Assert.True(host.ExitCode == 0, output);
			string[] dumps = output.Split("scene:");
			// A stroke 150 px long with a brush of radius 10: cap, back 12 deep and walls, with collider and rigidbody.
			Assert.Contains("Layer_0 pos", dumps[1]);
			Assert.Contains("MeshCollider, Rigidbody]", dumps[1]);
			Assert.Contains("..(168.5, 12, 41.5)", dumps[1]);
			Assert.Contains("windows: PainterWindow", dumps[1]);
			Assert.Equal(1, Count(dumps[2], "Parent pos"));
			Assert.Contains("windows: \n", dumps[2].Replace("\r", ""));
			Assert.Contains("windows: PainterWindow", dumps[3]);
			Assert.Contains("windows: \n", dumps[4].Replace("\r", ""));
		}

		// From the menu no scene view is being drawn, and the host always has one, so the menu item runs here
		// with none; the statics it sets are put back after.
		[Fact]
		public void PaintModeStartsWithoutADrawnViewAndKeepsOtherHandlers()
		{
			SceneView current = SceneView.currentDrawingSceneView;
			Color col = DrawPad.col;
			SceneView.OnSceneFunc other = v => { };
			MethodInfo toggle = typeof(DrawPad).GetMethod("EnablePaint", BindingFlags.Static | BindingFlags.NonPublic);
			try
			{
				SceneView.onSceneGUIDelegate += other;
				SceneView.currentDrawingSceneView = null;
				toggle.Invoke(null, null);
				Assert.Equal(new Vector2(800, 600), DrawPad.originalSize);
				toggle.Invoke(null, null);
				Assert.True(GeneralUtilities.IsEventHandlerRegistered(other, SceneView.onSceneGUIDelegate));
			}
			finally
			{
				SceneView.currentDrawingSceneView = current;
				if (GeneralUtilities.IsEventHandlerRegistered((SceneView.OnSceneFunc)DrawPad.OnSceneGUI, SceneView.onSceneGUIDelegate)) toggle.Invoke(null, null);
				SceneView.onSceneGUIDelegate -= other;
				DrawPad.col = col;
			}
		}

		// The dump shows neither the material nor the static and convex flags, so the options are handed to
		// GenerateMesh here, as DrawPad hands them on (its statics are put back after).
		[Fact]
		public void PaintOptionsAndUprightShape()
		{
			Color col = DrawPad.col; Texture2D texture = DrawPad.texture; float width = DrawPad.extrudeWidth;
			bool isStatic = DrawPad.isStaticObject, collider = DrawPad.hasCollider, convex = DrawPad.isConvex, rigid = DrawPad.hasRigid;
			GameObject parent = null;
			try
			{
				var tex = new Texture2D(200, 200);
				tex.SetPixels(new Color[200 * 200]);
				// A stroke rising to the right, painted as DrawPad paints it (pixel rows count up).
				MeshDrawing.PaintLine(new Vector2(40, 40), new Vector2(150, 150), 10, Color.red, 10, tex, null);
				var image = new Texture2D(4, 4);
				DrawPad.col = Color.red; DrawPad.texture = image; DrawPad.isStaticObject = false; DrawPad.hasCollider = true;
				DrawPad.isConvex = true; DrawPad.hasRigid = false; DrawPad.extrudeWidth = 5;
				Rect bounds;
				parent = GenerateMesh.generateObject(tex, out bounds);
				GameObject layer = parent.transform.GetChild(0).gameObject;
				Material mat = layer.GetComponent<MeshRenderer>().sharedMaterial;
				Assert.Equal(Color.red, mat.color);
				Assert.Same(image, mat.mainTexture);
				Assert.False(layer.isStatic);
				Assert.True(layer.GetComponent<MeshCollider>().convex);
				Assert.Null(layer.GetComponent<Rigidbody>());
				// Laid flat and turned 90 degrees about x as DrawPad does, the right end is the high end.
				parent.transform.Rotate(90, 0, 0, Space.World);
				Vector3[] world = layer.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => layer.transform.TransformPoint(v)).ToArray();
				Vector3 left = world.OrderBy(v => v.x).First(), right = world.OrderBy(v => v.x).Last();
				Assert.True(right.y > left.y + 80, left + " " + right);
			}
			finally
			{
				DrawPad.col = col; DrawPad.texture = texture; DrawPad.extrudeWidth = width;
				DrawPad.isStaticObject = isStatic; DrawPad.hasCollider = collider; DrawPad.isConvex = convex; DrawPad.hasRigid = rigid;
				if (parent != null) UnityEngine.Object.DestroyImmediate(parent);
			}
		}

		[Fact]
		public void DragModeDropsATextureAsASprite()
		{
			var host = Host("L");
			host.Write("Assets/unit.asset", SquareAsset(SOLRABEXDetailData.ConstructionType.Plane3D, 1, 0));
			// An asset that is no texture, dropped with the texture, is passed over.
			string output = host.Run("load Assets/shape.png", "menu GameDraw/GameDraw 2D/Enable-Disable Drag", "drop Assets/unit.asset Assets/shape.png", "dump",
				"menu GameDraw/GameDraw 2D/Enable-Disable Drag", "drop Assets/shape.png", "dump");
			Assert.True(host.ExitCode == 0, output);
			string[] dumps = output.Split("scene:");
			// The L has 6 corners: 4 cap and 4 back triangles, two-sided, and 6 two-sided wall quads; 32 x 34 units, 1 deep.
			Assert.Contains("mesh 'Layer_0' vertices 120 triangles 40 submeshes 1 bounds (-1.5, 0, 1.5)..(30.5, 1, 35.5)", dumps[1]);
			Assert.Equal(1, Count(dumps[2], "Parent pos"));
		}

		// The host's drop always ends in DragPerform, so a drag that leaves the view is played here; the statics are put back after.
		[Fact]
		public void DragModeClaimsATextureDragAndIgnoresOneThatLeaves()
		{
			Event oldEvent = Event.current;
			bool enabled = GameDrawStartup.dragEnabled;
			Texture2D texture = DrawPad.texture;
			try
			{
				GameDrawStartup.dragEnabled = true;
				DragAndDrop.objectReferences = new UnityEngine.Object[] { new Texture2D(4, 4) };
				DragAndDrop.paths = new[] { "Assets/shape.png" };
				Event.current = new Event { type = EventType.DragUpdated };
				GameDrawStartup.HandleSceneGUI(SceneView.lastActiveSceneView);
				Assert.Equal(DragAndDropVisualMode.Copy, DragAndDrop.visualMode);
				Event.current = new Event { type = EventType.DragExited };
				GameDrawStartup.HandleSceneGUI(SceneView.lastActiveSceneView);
				Assert.Same(texture, DrawPad.texture);
			}
			finally
			{
				Event.current = oldEvent;
				GameDrawStartup.dragEnabled = enabled;
				DrawPad.texture = texture;
				DragAndDrop.objectReferences = new UnityEngine.Object[0];
				DragAndDrop.paths = new string[0];
				DragAndDrop.visualMode = DragAndDropVisualMode.None;
			}
		}

		[Fact]
		public void DragModeGivesEachOfSeveralOutlinesItsChild()
		{
			var host = Host("two");
			string output = host.Run("load Assets/shape.png", "menu GameDraw/GameDraw 2D/Enable-Disable Drag", "drop Assets/shape.png", "dump");
			Assert.True(host.ExitCode == 0, output);
			// Each rectangle has four corners; both get their child, 12 x 32 units.
			Assert.Contains("mesh 'layer_0' vertices 72 triangles 24 submeshes 1 bounds (-1.5, 0, 1.5)..(10.5, 1, 33.5)", output);
			Assert.Contains("mesh 'layer_1' vertices 72 triangles 24 submeshes 1 bounds (18.5, 0, 1.5)..(30.5, 1, 33.5)", output);
		}

		[Fact]
		public void CreateTwoDObjectTracesMovesAPointAndBuildsTheMesh()
		{
			var host = Host("ring");
			File.WriteAllBytes(Path.Combine(host.Folder, "Assets/square.png"), Png("square"));
			string output = host.Run("load Assets/shape.png", "file Assets/Element.asset", "menu GameDraw/GameDraw 2D/Trace 2D to 3D/Create 2D Object", "frame",
				"set Texture2D Assets/shape.png", "press Trace", "frame",
				"set \"Window 0\" 5,5", "frame", "press \"Create Mesh\"", "frame", "dump",
				"load Assets/square.png", "set Texture2D Assets/square.png", "press Trace", "frame", "press \"Create Mesh\"", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Assets/Element.asset", output);
			// The ring gives two layers: its outline (32 px, one corner dragged out to 5,5) and its hole (12 px), at scale 0.01.
			Assert.Contains("mesh 'Layer_0' vertices 72 triangles 24 submeshes 1 bounds (-0.168, -0.5, -0.183)..(0.168, 0.5, 0.183)", output);
			Assert.Contains("mesh 'Layer_1' vertices 72 triangles 24 submeshes 1 bounds (-0.06, -0.5, -0.06)..(0.06, 0.5, 0.06)", output);
			// The square gives one layer, built as a solid 1 deep as well.
			Assert.Contains("mesh 'Layer_0' vertices 72 triangles 24 submeshes 1 bounds (-0.16, -0.5, -0.16)..(0.16, 0.5, 0.16)", output.Split("scene:")[2]);
		}

		static SOLRABEXDetailData Square(float size, params float[] heights)
		{
			var data = ScriptableObject.CreateInstance<SOLRABEXDetailData>();
			data.name = "square";
			foreach (float h in heights)
			{
				var layer = new DetailDataLayer();
				layer.points = new List<Vector2> { new Vector2(0, 0), new Vector2(size, 0), new Vector2(size, size), new Vector2(0, size) };
				layer.height = h;
				data.layers.Add(layer);
			}
			return data;
		}

		// The same 2D element as an asset file (the stand-in's asset format): square layers of side size at the heights.
		static string SquareAsset(SOLRABEXDetailData.ConstructionType type, float size, params float[] heights)
		{
			string s = size.ToString(CultureInfo.InvariantCulture);
			string points = "{\"$items\":[{\"x\":0,\"y\":0},{\"x\":" + s + ",\"y\":0},{\"x\":" + s + ",\"y\":" + s + "},{\"x\":0,\"y\":" + s + "}]}";
			return "{\"$t\":\"SOLRABEXDetailData, Program\",\"$name\":\"square\",\"constructionType\":" + (int)type + ",\"layers\":{\"$items\":["
				+ string.Join(",", heights.Select(h => "{\"height\":" + h.ToString(CultureInfo.InvariantCulture) + ",\"points\":" + points + "}")) + "]}}";
		}

		[Fact]
		public void UpdateElementRebuildsEachConstructionType()
		{
			var host = new HostRun();
			host.Write("Assets/element.obj", HostRun.CubeObj(1, "element"));
			host.Write("Assets/square.asset", SquareAsset(SOLRABEXDetailData.ConstructionType.Layers2D, 2, 0, 3, 5));
			var script = new List<string> { "load Assets/element.obj", "select element", "add SOLRABEXUpdateElement", "set \"Detail Obj\" Assets/square.asset",
				"press Update", "frame 2", "dump" };
			foreach (string type in new[] { "Layers3D", "LayersMultiple2D3D", "Layers3D" })
				script.AddRange(new[] { "select Assets/square.asset", "set \"Construction Type\" " + type, "frame", "select element", "press Update", "frame 2", "dump" });
			string output = host.Run(script.ToArray());
			Assert.True(host.ExitCode == 0, output);
			string[] dumps = output.Split("scene:");
			// Three flat layers combined; the first as a solid 1 deep; three layers at heights 0, 3 and 5, each
			// two-sided (4 triangles) and the upper two joined to the first by two-sided walls (16 triangles each).
			Assert.Contains("mesh 'square' vertices 12 triangles 6 submeshes 3 bounds (0, 0, 0)..(2, 0, 2)", dumps[1]);
			Assert.Contains("mesh 'square' vertices 8 triangles 24 submeshes 1 bounds (0, 0, 0)..(2, 1, 2)", dumps[2]);
			Assert.Contains("mesh 'square' vertices 12 triangles 44 submeshes 1 bounds (0, 0, 0)..(2, 5, 2)", dumps[3]);
			// Rebuilt with fewer vertices than the stacked mesh, the solid comes out whole.
			Assert.Contains("mesh 'square' vertices 8 triangles 24 submeshes 1 bounds (0, 0, 0)..(2, 1, 2)", dumps[4]);
		}

		[Fact]
		public void UpdateElementKeepsLayersInItsOwnSpace()
		{
			var go = new GameObject("element", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			try
			{
				go.transform.position = new Vector3(10, 0, 5);
				go.transform.rotation = Quaternion.Euler(0, 90, 0);
				var element = go.AddComponent<SOLRABEXUpdateElement>();
				Mesh m = new Mesh();
				SOLRABEXDetailData data = Square(2, 0, 3, 5);
				data.constructionType = SOLRABEXDetailData.ConstructionType.Layers2D;
				element.CreateMesh(data, ref m);
				Assert.Equal(new Vector3(1, 0, 1), m.bounds.center);
				// A stacked layer with a triangle outline cannot be walled to the square, yet both layers are built.
				data = Square(2, 0, 3);
				data.constructionType = SOLRABEXDetailData.ConstructionType.LayersMultiple2D3D;
				data.layers[1].points.RemoveAt(3);
				element.CreateMesh(data, ref m);
				Assert.Equal(7, m.vertexCount);
				Assert.Equal(4 + 2, m.triangles.Length / 3);
			}
			finally { UnityEngine.Object.DestroyImmediate(go); }
		}

		[Fact]
		public void BooleanOfDisjointLayersIsEmpty()
		{
			SOLRABEXDetailData a = Square(2, 0), b = Square(2, 0);
			for (int i = 0; i < 4; i++) b.layers[0].points[i] += new Vector2(10, 10);
			Assert.Empty(Boolean2D.ApplyBoolean(a.layers[0], b.layers[0], ClipperLib.ClipType.ctIntersection));
		}

		// A rule of the mesh building on plain data (the dump does not show edges).
		[Fact]
		public void WallsJoinEveryOutlineCornerToItsCopy()
		{
			// Plane3D: every corner of the cap has a wall edge to the same corner of the back.
			var go = new GameObject("adder");
			try
			{
				var adder = go.AddComponent<SOLRABEXAdd2DElement>();
				Mesh m = new Mesh();
				SOLRABEXDetailData data = Square(2, 0);
				data.constructionType = SOLRABEXDetailData.ConstructionType.Plane3D;
				adder.CreateMesh(data, ref m);
				Vector3[] v = m.vertices;
				int[] t = m.triangles;
				var edges = new HashSet<string>();
				for (int i = 0; i < t.Length; i += 3)
					for (int k = 0; k < 3; k++)
					{
						Vector3 a = v[t[i + k]], b = v[t[i + (k + 1) % 3]];
						edges.Add(a + "-" + b);
						edges.Add(b + "-" + a);
					}
				foreach (Vector2 p in data.layers[0].points)
					Assert.Contains(new Vector3(p.x, 0, p.y) + "-" + new Vector3(p.x, 1, p.y), edges);
				// The edge key is unique: (1,23) and (12,3) are two edges.
				Assert.NotEqual(BoundingEdge.GetHashCode(1, 23), BoundingEdge.GetHashCode(12, 3));
			}
			finally { UnityEngine.Object.DestroyImmediate(go); }
		}

		[Fact]
		public void Add2DElementPlacesANewObjectWhereTheClickHits()
		{
			var host = new HostRun();
			// A 10 x 10 wall facing the camera through (0, 0, -5), leaning back (z = y - 5), and a cube (behind it)
			// that holds the element adder.
			host.Write("Assets/ground.obj", "o ground\nv 5 -5 -10\nv -5 -5 -10\nv -5 5 0\nv 5 5 0\nf 1 2 3 4\n");
			host.Write("Assets/adder.obj", HostRun.CubeObj(1, "adder"));
			host.Write("Assets/unit.asset", SquareAsset(SOLRABEXDetailData.ConstructionType.Plane3D, 1, 0));
			string output = host.Run("load Assets/ground.obj", "select ground", "add MeshCollider", "load Assets/adder.obj", "select adder",
				"add SOLRABEXAdd2DElement", "set \"Detail Obj\" Assets/unit.asset", "frame", "click 400 300", "click 452 248", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("  New pos (0, 0, -5)", output);
			// The second click lands on the front of the first new object, which stands out of the wall.
			Assert.Contains("  New pos (0.5, 0.5, -5)", output);
			Assert.Contains("vertices 8 triangles 24 submeshes 1 bounds (0, 0, 0)..(1, 1, 1)", output.Split("  New pos")[1]);
		}

		// The spline's curves come only from serialized data that no script command can give, so its editor's
		// OnSceneGUI runs here on a spline made in code, with a fresh event; the statics it uses are put back after.
		[Fact]
		public void SpriteSplineHandlesMoveCurvePoints()
		{
			Event oldEvent = Event.current;
			bool oldEnabled = GUI.enabled;
			var go = new GameObject("spline");
			try
			{
				Event.current = new Event { type = EventType.Repaint };
				GUI.enabled = true;
				go.transform.position = new Vector3(10, 0, 5);
				var spline = go.AddComponent<SOLRABEXSpriteSpline>();
				var curve = new SOLRABEX_Curve(CurveKind.Line, new SOLRABEX_dPoint(0, 0), new SOLRABEX_dPoint(0, 0), new SOLRABEX_dPoint(1, 0), new SOLRABEX_dPoint(1, 0));
				spline.curves = new List<CurveContainer> { new CurveContainer { curveList = new List<CurveContainerList> { new CurveContainerList { curves = new[] { curve } } } } };
				var editor = ScriptableObject.CreateInstance<SpriteSplineEditor>();
				editor.target = spline;
				HostScript.Sets["FreeMoveHandle"] = "12,0,8";
				typeof(SpriteSplineEditor).GetMethod("OnSceneGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
				Assert.Equal(2f, curve.A.x);
				Assert.Equal(3f, curve.A.y);
				Assert.Equal(2f, curve.B.x);
			}
			finally
			{
				HostScript.Sets.Remove("FreeMoveHandle");
				HostScript.EndFrame();
				Event.current = oldEvent;
				GUI.enabled = oldEnabled;
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		static ArrayList Trace(bool[,] bitmap)
		{
			var groups = new ArrayList();
			int turdsize = UnityTrace.turdsize;
			bool optimizing = UnityTrace.curveoptimizing;
			try
			{
				UnityTrace.turdsize = 2;
				UnityTrace.curveoptimizing = false;
				UnityTrace.UnityTrace_trace(bitmap, groups);
			}
			finally { UnityTrace.turdsize = turdsize; UnityTrace.curveoptimizing = optimizing; }
			return groups;
		}

		static bool[,] Bitmap(int size, Func<int, int, bool> on)
		{
			var b = new bool[size, size];
			for (int x = 0; x < size; x++) for (int y = 0; y < size; y++) b[x, y] = on(x, y);
			return b;
		}

		[Fact]
		public void TracerFindsOutlinesHolesAndDropsSpecks()
		{
			ArrayList square = Trace(Bitmap(10, (x, y) => x >= 2 && x < 7 && y >= 3 && y < 9));
			Assert.Single(square);
			Curve[] outline = (Curve[])((ArrayList)square[0])[0];
			Assert.Equal(4, outline.Length);
			Assert.Contains(outline, c => c.A.x == 2 && c.A.y == 3);
			Assert.Contains(outline, c => c.A.x == 7 && c.A.y == 9);

			ArrayList ring = Trace(Bitmap(12, (x, y) => x >= 1 && x < 11 && y >= 1 && y < 11 && !(x >= 4 && x < 8 && y >= 4 && y < 8)));
			Assert.Single(ring);
			Assert.Equal(2, ((ArrayList)ring[0]).Count);

			ArrayList speck = Trace(Bitmap(12, (x, y) => (x >= 1 && x < 6 && y >= 1 && y < 6) || (x == 9 && y == 9)));
			Assert.Single(speck);
			Assert.Equal(4, ((Curve[])((ArrayList)speck[0])[0]).Length);
		}

		[Fact]
		public void TriangulationOfAPolygonWithAHole()
		{
			var outer = new ArrayList { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };
			var hole = new ArrayList { new Vector2(3, 3), new Vector2(7, 3), new Vector2(7, 7), new Vector2(3, 7) };
			Mesh m = new Mesh();
			MeshUtil.TriangulateWithHoles(outer, new List<ArrayList> { hole }, ref m, false, false);
			Vector3[] v = m.vertices;
			int[] t = m.triangles;
			float area = 0;
			for (int i = 0; i < t.Length; i += 3)
			{
				Vector3 n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
				Assert.True(n.y > 0);
				area += n.magnitude / 2;
			}
			Assert.Equal(8, t.Length / 3);
			Assert.Equal(84f, area, 3);
		}
	}
}
