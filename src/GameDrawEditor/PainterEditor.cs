/*
 * A static Unity editor texture painter that draws its whole interface and applies mouse edits to
 * one shared texture, editedTexture. Draw lays out the left panel (undo and redo, new-texture
 * size, save, mode, background), then the tool column, then the zoomable canvas.
 * CanvasEventHandling turns each mouse event into pixel writes through the single CanvasPainter
 * instance. Shape tools are multi-click state machines kept in painter.count and painter flags,
 * which DrawGL reads to draw previews. Every pixel change first calls RegistedTextureUndo, so
 * CanvasEventHandling must have created the undo and redo stacks before Undo, Redo, Clear or
 * ColorPaint edit a texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace GameDrawEditor
{
    public class PainterEditor
    {
		/// <summary>
		/// Fixed project-relative root, "Assets/".
		/// </summary>
		private static string GameDrawPath
		{
			get
			{
				return "Assets/";
			}
		}

        /// <summary>
        /// Chooses the branch Draw takes: Canvas paints a loose texture, Object paints the main
        /// textures of the selected object's materials.
        /// </summary>
        public static PaintMode mode = PaintMode.Canvas;
        /// <summary>
        /// Main textures of the selected object's materials, rebuilt on every Object-mode Draw.
        /// </summary>
        public static TextureList texList;
        /// <summary>
        /// Index into texList.textures; while it is 0, Draw keeps resetting editedTexture to the
        /// first texture.
        /// </summary>
        public static int selected = 0;

        public static Toolset selectedTool = Toolset.Brush;
        /// <summary>
        /// Drawn behind the edited texture, or over it when drawOnTop is set, only while showBG is
        /// true.
        /// </summary>
        public static Texture2D bgTexture = EditorGUIUtility.whiteTexture;
        public static bool drawOnTop = false;

        // Editor
        public static int newTextureSizeX = 512;
        /// <summary>
        /// Width and height used by the Create button for a new white texture.
        /// </summary>
        public static int newTextureSizeY = 512;

        /// <summary>
        /// Rect given to the last Draw call; the scroll view, tool column, zoom label and slider
        /// are all sized from its width and height.
        /// </summary>
        public static Rect container;
        /// <summary>
        /// Maps the current mouse position from window space to texture pixels: add the scroll
        /// offset, subtract the scroll view origin, divide by zoom. Example: mouse (320, 110),
        /// scroll (0, 50), origin (120, 10), zoom 2 gives (200, 150) / 2 = (100, 75). The y axis
        /// still grows downward, as in GUI space.
        /// </summary>
        public static Vector2 ClickPosition
        {
            get 
            {
                var pos = Event.current.mousePosition;
                pos.x = pos.x + scrollViewPos.x;
                pos.y = pos.y + scrollViewPos.y;
                 
                pos.x = pos.x - scrollViewRect.x;
                pos.y = pos.y - scrollViewRect.y;

                pos = pos / zoom;

                return pos;
            }
        }
        /// <summary>
        /// Same mapping as ClickPosition, but for a stored point. The tool handlers keep clicks in
        /// window space and convert them with the scroll and zoom in effect when the shape is
        /// committed.
        /// </summary>
        public static Vector2 getRelativePoint(Vector2 orginal)
        {
            var pos = orginal;
            pos.x = pos.x + scrollViewPos.x;
            pos.y = pos.y + scrollViewPos.y;

            pos.x = pos.x - scrollViewRect.x;
            pos.y = pos.y - scrollViewRect.y;

            pos = pos / zoom;

            return pos;
        }

        /// <summary>
        /// Object selected in the editor, captured in Object mode; while it is set, ColorPaint
        /// consumes every event it sees.
        /// </summary>
        public static GameObject activeGO;
		/// <summary>
		/// The texture every tool writes to; set by Create, the object field, the texture list,
		/// Object-mode selection, or the default 256x256 white texture made by CanvasEventHandling.
		/// </summary>
		public static Texture2D editedTexture;
		public static Texture2D selectionTex;
        public static List<bool> selection; //on and off selection toggle

        /// <summary>
        /// Canvas scale factor, set by the slider between 0.01 and 10; used both to size the canvas
        /// and to map mouse positions back to pixels.
        /// </summary>
        public static float zoom = 1f;
		/// <summary>
		/// Painter window, fetched once and reused to show the readability notification.
		/// </summary>
		private static SOLRABEXTexturePainterWindow window;
		/// <summary>
		/// Full pixel copies taken before each edit, newest on top, capped at 20; created in
		/// CanvasEventHandling.
		/// </summary>
		private static Stack<Texture2D> undoList;
		/// <summary>
		/// Copies pushed by Undo so Redo can restore them; emptied by every new edit.
		/// </summary>
		private static Stack<Texture2D> redoList;
		/// <summary>
		/// The texture the undo and redo snapshots were taken from.
		/// </summary>
		private static Texture2D historyTexture;
        /// <summary>
        /// Scroll offset returned by BeginScrollView and added back when mapping mouse positions.
        /// </summary>
        public static Vector2 scrollViewPos;
        /// <summary>
        /// Canvas viewport; its origin (120, 10) stays fixed, while DrawCanvas recomputes its width
        /// and height from container on every pass.
        /// </summary>
        public static Rect scrollViewRect = new Rect(120, 10, 500f, 500f);
        /// <summary>
        /// Toggles drawing of bgTexture with the canvas.
        /// </summary>
        public static bool showBG = true;
        /// <summary>
        /// Shared drawing state (tool name, colour, size, click count, stored points, preview
        /// flags), created lazily by CanvasEventHandling or HandleCanvasDrawing.
        /// </summary>
        private static CanvasPainter painter;

        /// <summary>
        /// Window callback: draws with an empty rect, so every size taken from container is zero,
        /// and then makes the whole window draggable.
        /// </summary>
        private static void DrawAsWindow(int windowID)
		{
			Draw(new Rect());
			GUI.DragWindow();
		}

		/// <summary>
		/// Builds the whole editor for one GUI pass. It stores parentRect first because DrawToolset
		/// and DrawCanvas size themselves from container. Canvas mode ends with DrawCanvas and
		/// HandleCanvasDrawing. Object mode rebuilds texList from the current selection and then
		/// draws the canvas. The panel lists texList before that rebuild, so the list on screen is
		/// the one built in the previous pass.
		/// </summary>
		public static void Draw(Rect parentRect)
		{
			container = parentRect;

            GUILayout.BeginArea(new Rect(5, 5, 100, 400));
            GUILayout.BeginHorizontal();
            UndoButtons();
            GUILayout.EndHorizontal();

            GUILayout.Label("Create New:");
            GUILayout.BeginHorizontal();
            GUILayout.Label("w",GUILayout.Width(25));
            newTextureSizeX = EditorGUILayout.IntField(newTextureSizeX);
            EditorGUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("h", GUILayout.Width(25));
            newTextureSizeY = EditorGUILayout.IntField(newTextureSizeY);
            EditorGUILayout.EndHorizontal();
            
            // Replaces editedTexture with a new white texture of the entered size. The next
            // RegistedTextureUndo sees a different texture and drops the old history.
            if (GUILayout.Button("Create"))
            {
                editedTexture = new Texture2D(newTextureSizeX, newTextureSizeY);
                var colors = editedTexture.GetPixels();
                for(int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Color.white;
                }
                editedTexture.SetPixels(colors);
                editedTexture.Apply();
            }
            // The button is drawn even without a texture; clicking it then does nothing. A
            // cancelled save panel returns an empty string, and nothing is written.
            if (GUILayout.Button("Save") && editedTexture != null)
            {
                var path = EditorUtility.SaveFilePanelInProject("Save Texture", editedTexture.name, "png", "Please selected the location you want to save your file to.");
                if (path != string.Empty)
                {
                    // Writes the pixels as PNG bytes to the project-relative path the panel
                    // returned.
                    byte[] bytes = editedTexture.EncodeToPNG();
                    File.WriteAllBytes(path, bytes);
                }
            }

			EditorGUIUtility.LookLikeControls();

            // Mode and background pickers are drawn on every pass; a change takes effect further
            // down this same pass.
            mode = ((PaintMode)EditorGUILayout.EnumPopup(mode));
            bgTexture = EditorGUILayout.ObjectField(bgTexture, typeof(Texture2D), GUILayout.Width(100), GUILayout.Height(100)) as Texture2D;

            showBG = GUILayout.Toggle(showBG, "Background");

			// Object mode lists the material textures, while Canvas mode lets any Texture2D asset
			// be dropped in as the edited texture.
			if (mode == PaintMode.Object)
			{
                if (texList != null)
                {
                    selected = DrawTextureList(selected);
                }
			}
			else
			{
				editedTexture = EditorGUILayout.ObjectField(editedTexture, typeof(Texture2D), GUILayout.Width(100), GUILayout.Height(100)) as Texture2D;
			}
            GUILayout.EndArea();

            DrawToolset();

			if (mode == PaintMode.Canvas)
			{
				DrawCanvas();
				HandleCanvasDrawing();
				return;
			}
			else
			{
				// Object mode reads the editor selection on every pass. Only renderers with at
				// least one shared material are considered, and null materials or main textures
				// that are not Texture2D are skipped.
				activeGO = Selection.activeGameObject;
                if (activeGO != null && activeGO.GetComponent<Renderer>() != null && activeGO.GetComponent<Renderer>().sharedMaterials.Length > 0)
                {
                    texList = new TextureList();
                    foreach (var mat in activeGO.GetComponent<Renderer>().sharedMaterials)
                    {
                        if (mat != null && mat.mainTexture is Texture2D)
                        {
                            texList.textures.Add(mat.mainTexture as Texture2D);
                        }
                    }

                    // With no explicit choice (selected 0), the first material texture becomes the
                    // edited one; a later index keeps whatever DrawTextureList set.
                    if (texList.textures.Count > 0 && selected == 0)
                    {
                        editedTexture = texList.textures[0];
                    }
                }
			}
            DrawCanvas();
        }

        /// <summary>
        /// Draws one toggle and thumbnail per texture, acting like radio buttons. Ticking an
        /// unselected row makes it selected and edited; unticking the selected row falls back to
        /// index 0. The parameter shadows the field, so the caller must store the returned index.
        /// </summary>
        public static int DrawTextureList(int selected)
        {
            int count = 0;
            foreach (var tex in texList.textures)
            {
                GUILayout.BeginHorizontal();
                bool b = false;
                // Example: with selected 2, ticking row 0 sets selected to 0. Row 2 is then
                // compared against 0 and drawn unticked in the same pass.
                if (count == selected)
                {
                    b = GUILayout.Toggle(true, "");
                    if (!b)
                    {
                        selected = 0;
                        editedTexture = texList.textures[0];
                    }
                }
                else
                {
                    b = GUILayout.Toggle(false, "");
                    if (b)
                    {
                        selected = count;
                        editedTexture = texList.textures[selected];
                    }
                }

                GUILayout.Box(tex, GUILayout.Width(75), GUILayout.Height(75));
                GUILayout.EndHorizontal();
                count++;
            }
            return selected;
        }
		/// <summary>
		/// Draws the edited texture inside a scroll view whose content is the texture size times
		/// zoom, so scroll bars appear once the zoomed texture outgrows the viewport. Example: a
		/// container of 800x600 gives a 600x560 viewport at (120, 10).
		/// </summary>
		public static void DrawCanvas()
		{
            if (editedTexture != null)
			{
                scrollViewRect.width = container.width - 200 ;
                scrollViewRect.height = container.height - 40;
				scrollViewPos = GUI.BeginScrollView(scrollViewRect,
											   scrollViewPos, new Rect(0, 0, editedTexture.width * zoom, editedTexture.height * zoom));

                // Draw order decides the layering: with drawOnTop off the background is drawn
                // first and the texture covers it, otherwise the background is drawn last.
                if (showBG && !drawOnTop)
                {
                    GUI.DrawTexture(new Rect(0, 0, editedTexture.width * zoom, editedTexture.height * zoom), bgTexture);
                }
                    
                GUI.DrawTexture(new Rect(0, 0, editedTexture.width * zoom, editedTexture.height * zoom), editedTexture);
                if (showBG && drawOnTop)
                {
                    GUI.DrawTexture(new Rect(0, 0, editedTexture.width * zoom, editedTexture.height * zoom), bgTexture);
                }

				GUI.EndScrollView();
                GUI.Label(new Rect(100, container.height - 30, 100, 20), "Zoom (" + Mathf.RoundToInt(zoom * 100) + "%)");

                // Previews are drawn after EndScrollView, in window space, matching the raw mouse
                // positions the shape tools store.
                if (painter != null && painter.OnTexture())
                {
                    DrawGL();
                }

                // Slider across the bottom, right of the zoom label; it changes the scale used on
                // the next pass.
                zoom = GUI.HorizontalSlider(new Rect(200, container.height - 30, container.width - 270, 20f), zoom, 0.01f, 10f);
			}
		}

		public static void DrawObjectMode()
		{

		}
		/// <summary>
		/// Builds one icon per Toolset name, loaded from the TexturePainter/Icons folder under
		/// GUIHelper's path as "&lt;Name&gt;.png". A missing file leaves a GUIContent without an
		/// image. Icons are reloaded on every call, that is, on every Draw.
		/// </summary>
		private static GUIContent[] GetToolNames()
		{
			string[] names = Enum.GetNames(typeof(Toolset));
			GUIContent[] toolnames = new GUIContent[names.Length];

			Texture2D[] texList = new Texture2D[names.Length];
			if (texList[0] == null)
			{

				for (int i = 0; i < names.Length; i++)
				{
					texList[i] = AssetDatabase.LoadAssetAtPath(GUIHelper.GetGameDrawPath() + "/TexturePainter/Icons/" + names[i] + ".png", typeof(Texture2D)) as Texture2D;
				}
			}

			// Entries follow Enum.GetNames order, which for these contiguous values 0 to 7 matches
			// the numeric values, so a grid index can be cast straight back to Toolset.
			for (int i = 0; i < toolnames.Length; i++)
			{
				toolnames[i] = new GUIContent(texList[i]);
			}

			return toolnames;
		}
		/// <summary>
		/// Lays out the tool column at the right edge, with its width derived from the container
		/// height and the tool count. Example: height 600 and 8 tools give 600 / 9 + 10 ≈ 76.7
		/// pixels. The column holds the colour field, brush size, tool grid and Clear button.
		/// </summary>
		public static void DrawToolset()
		{
			GUIContent[] toolnames = GetToolNames();
            GUILayout.BeginArea(new Rect(container.width - (container.height / (toolnames.Length+1) + 10), 10, container.height / (toolnames.Length + 1) + 10, container.height - 10));
            if (painter != null)
            {
                // Colour and size fields appear only once a painter exists.
                painter.color = EditorGUILayout.ColorField(painter.color, GUILayout.Width(container.height / (toolnames.Length + 1)));

                EditorGUIUtility.LookLikeInspector();
                GUILayout.Label("Size(px):");
                int size = EditorGUILayout.IntField(painter.size);
                // A new size is accepted only while a texture is edited, when it is positive and
                // smaller than both texture dimensions. Other values are silently ignored.
                if (size != painter.size)
                {
                    if (editedTexture != null && size > 0 && size < editedTexture.width && size < editedTexture.height)
                    {
                        painter.size = size;
                    }
                }
            }

			// The grid index is cast to Toolset, which relies on the icon order equalling the enum
			// values.
			Toolset t = (Toolset)GUILayout.SelectionGrid((int)selectedTool, toolnames, 1, GUILayout.Height(container.height - container.height / 4), GUILayout.Width(container.height / (toolnames.Length + 1)));
            if (GUILayout.Button("Clear", GUILayout.Height(container.height / (toolnames.Length + 1)), GUILayout.Width(container.height / (toolnames.Length + 1))) && editedTexture != null)
            {
				// Takes the snapshot before the pixels are overwritten, so Clear can be undone.
				RegistedTextureUndo();
				
                var cols = editedTexture.GetPixels();
                for (int c = cols.Length - 1; c >= 0; c--)
                {
                    // Clear makes every pixel fully transparent rather than white.
                    cols[c] = Color.clear;
                }
                editedTexture.SetPixels(cols);
                editedTexture.Apply();
            }

			// A tool change needs an existing painter. It drops any half-finished shape by
			// resetting every preview flag and the click count, then stores the tool name that
			// CanvasEventHandling compares against.
			if (t != selectedTool)
            {
                selectedTool = t;
                painter.lines = false;
                painter.poly = false;
                painter.circle = false;
                painter.rect = false;
                painter.triangle = false;
                // The polygon tool leaves drag set, which would make the next shape commit on its
                // first click.
                painter.drag = false;
                painter.count = 0;
				// The strings must match the ones tested in CanvasEventHandling exactly, including
				// case, as with "FloodFill", or the tool does nothing.
				switch (selectedTool)
				{
					case Toolset.Brush:
						painter.func = "brush";
						break;
					case Toolset.Circle:
                        painter.func = "circle";
						break;
					case Toolset.Eraser:
						painter.func = "eraser";
						break;
					case Toolset.Line:
                        painter.func = "line";
                        painter.count = 0;
						break;
					case Toolset.Polygon:
                        painter.func = "polygon";
						break;
					case Toolset.Rect:
                        painter.func = "rectangle";
                        painter.count = 0;
						break;
					case Toolset.Triangle:
                        painter.func = "triangle";
                        painter.count = 0;
						break;
					case Toolset.FloodFill:
                        painter.func = "FloodFill";
                        painter.count = 0;
						break;
					default:
						Debug.Log("none");
						break;
				}
			}

            GUILayout.EndArea();
		}
        public static void ObjectHandling()
		{
			
		}
		/// <summary>
		/// Draws previews of unfinished shapes from the stored window-space clicks to the current
		/// mouse position. Each flag set by the shape handlers selects its own rubber-band outline.
		/// </summary>
		private static void DrawGL()
		{
            // Polygon preview: after a first edge (count 2) it runs from the last clicked vertex,
            // otherwise from previous.
            if (painter.poly)
            {
                Vector3 p4 = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                if (painter.count == 2)
                {
                    painter.DrawLines(new Vector3[] { new Vector3(painter.current.x, painter.current.y), new Vector3(p4.x, p4.y ) });
                }
                else
                {
                    painter.DrawLines(new Vector3[] { new Vector3(painter.previous.x, painter.previous.y), new Vector3(p4.x, p4.y ) });
                }
            }
            // Triangle preview: the two fixed vertices joined to each other and to the pointer.
            if (painter.triangle)
            {
                Vector3 v = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawLines(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(painter.point3.x, painter.point3.y) });
                painter.DrawLines(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(v.x, v.y) });
                painter.DrawLines(new Vector3[] { new Vector3(v.x, v.y), new Vector3(painter.point3.x, painter.point3.y) });
            }
            if (painter.circle)
            {
                Vector3 v = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawCircle(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(v.x, v.y) });
            }
            // Brush and eraser show a cursor outline from the pointer to a point offset by size
            // times zoom on both axes, so it scales with the canvas.
            if (painter.func == "brush" || painter.func == "eraser")
            {
                Vector3 v = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawCircle(new Vector3[] { new Vector3(v.x, v.y), new Vector3(v.x + painter.size * zoom, v.y + painter.size * zoom) });
            }

            if (painter.circle)
            {
                Vector3 p4 = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawCircle(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(p4.x, p4.y) });
            }
            // Rectangle preview: four edges between the first corner and the pointer.
            if (painter.rect)
            {
                Vector3 v = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawLines(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(v.x, painter.point1.y) });
                painter.DrawLines(new Vector3[] { new Vector3(v.x, painter.point1.y), new Vector3(v.x, v.y) });
                painter.DrawLines(new Vector3[] { new Vector3(v.x, v.y), new Vector3(painter.point1.x, v.y) });
                painter.DrawLines(new Vector3[] { new Vector3(painter.point1.x, v.y), new Vector3(painter.point1.x, painter.point1.y) });
            }
            if (painter.lines)
            {
                Vector3 v = new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y);
                painter.DrawLines(new Vector3[] { new Vector3(painter.point1.x, painter.point1.y), new Vector3(v.x, v.y) });
            }
		}

		/// <summary>
		/// Undos the last drawing done on the current editedTexture
		/// </summary>
		public static void UndoButtons()
		{
			if (GUILayout.Button("Undo"))
			{
				// Both buttons act only while the history belongs to the texture now being edited.
				// The current pixels are copied before the stored ones are restored, which keeps
				// the sizes equal for SetPixels. Example: after edits A and B the undo stack holds
				// the states before A and before B. Undo pushes the current state to redo and
				// restores the state before B.
				if (undoList.Count > 0 && historyTexture == editedTexture)
				{
					// The current pixels go on the redo stack, so Redo brings back the undone edit.
					redoList.Push(Snapshot());
					var tex = undoList.Pop();
					editedTexture.SetPixels(tex.GetPixels());
					editedTexture.Apply();
				}
			}
			if (GUILayout.Button("Redo"))
			{
				// Mirror of Undo: the current pixels go back on the undo stack before the redo
				// copy is applied.
				if (redoList.Count > 0 && historyTexture == editedTexture)
				{
					undoList.Push(Snapshot());
					var tex = redoList.Pop();
					editedTexture.SetPixels(tex.GetPixels());
					editedTexture.Apply();
				}
			}
		}
		#region Painter
		/// <summary>
		/// Independent copy of editedTexture's pixels, so later edits leave the stored history
		/// untouched.
		/// </summary>
		private static Texture2D Snapshot()
		{
			var copy = new Texture2D(editedTexture.width, editedTexture.height);
			copy.SetPixels(editedTexture.GetPixels());
			copy.Apply();
			return copy;
		}
		/// <summary>
		/// Pushes a pixel copy of editedTexture taken before an edit and empties the redo stack.
		/// Call it before changing pixels, or the change cannot be undone.
		/// </summary>
		private static void RegistedTextureUndo()
		{
			if (editedTexture != null)
			{
				var undoTexture = Snapshot();
				// A new edit starts a new branch, so the undone states can no longer be redone.
				redoList.Clear();
				// Snapshots of another texture are dropped, so Undo never writes them into this one.
				if (historyTexture != editedTexture)
				{
					undoList.Clear();
					historyTexture = editedTexture;
				}
				// Caps history at 20. ToArray lists the newest first, so pushing elements Length-2
				// down to 0 restores the order without the oldest. Example: with 20 entries,
				// alist[19] (the oldest) is dropped, alist[18]..alist[0] are re-pushed, and the
				// new snapshot makes 20 again.
				if (undoList.Count == 20)
				{
					var alist = undoList.ToArray();
					undoList.Clear();

					for (int i = alist.Length - 2; i >= 0; i--)
					{
						undoList.Push(alist[i]);
					}
					undoList.Push(undoTexture);
				}
				else
				{
					undoList.Push(undoTexture);
				}
			}
		}
		/// <summary>
		/// Handles one GUI event on the canvas. It lazily creates the painter, and a 256x256 white
		/// texture if none is set. It then lets the active tool react to MouseDown or MouseDrag
		/// while the pointer is over the texture. texRect is set here only at creation;
		/// HandleCanvasDrawing keeps it current afterwards.
		/// </summary>
		public static void CanvasEventHandling()
		{
			
			if (painter == null)
			{
				painter = new CanvasPainter();
				painter.func = "brush";
				if (editedTexture == null)
				{
					editedTexture = new Texture2D(256, 256);
					var colors = editedTexture.GetPixels();
					for (int i = 0; i < colors.Length; i++)
					{
						colors[i] = Color.white;
					}
					editedTexture.SetPixels(colors);
					editedTexture.Apply();
				}
                painter.texRect = new Rect(0, 0, editedTexture.width, editedTexture.height);
			}

            if (editedTexture != null)
            {
                
                TextureImporter imp = AssetImporter.GetAtPath(AssetDatabase.GetAssetPath(editedTexture)) as TextureImporter;
                // Editing is allowed when the asset importer marks the texture readable in one of
                // the four uncompressed formats. It is also allowed when there is no importer, as
                // for a texture created in memory. The && terms bind before the final ||.
                if (imp != null && imp.isReadable && (imp.textureFormat == TextureImporterFormat.ARGB32 || imp.textureFormat == TextureImporterFormat.RGBA32 || imp.textureFormat == TextureImporterFormat.RGB24 || imp.textureFormat == TextureImporterFormat.Alpha8)|| imp == null)
                {
                    if (undoList == null)
                    {
                        undoList = new Stack<Texture2D>();

                    }
                    if (redoList == null)
                    {
                        redoList = new Stack<Texture2D>();

                    }
                    if (painter != null)
                    {
                        var e = Event.current;
                        // The painter gets the mapped pointer, viewport and texture on every
                        // event, so its OnTexture check uses current values.
                        painter.currentPosition = getRelativePoint(Event.current.mousePosition);
                        painter.container = scrollViewRect;
                        painter.texture = editedTexture;

                        //BRUSH
                        if (e.type == EventType.MouseDown && painter.func == "brush" && painter.OnTexture())
                        {
                            RegistedTextureUndo();
                            painter.previous = getRelativePoint(Event.current.mousePosition);
                            Vector2 newCurPos = getRelativePoint(Event.current.mousePosition);
                            painter.DrawBrush((int)newCurPos.x, (int)newCurPos.y, (int)painter.previous.x, (int)painter.previous.y, painter.color, painter.texture, painter.size);
                        }

                        if (e.type == EventType.MouseDrag && painter.func == "brush" && painter.OnTexture())
                        {
                            Vector2 newCurPos = getRelativePoint(Event.current.mousePosition);
                            painter.DrawBrush((int)newCurPos.x, (int)newCurPos.y, (int)painter.previous.x, (int)painter.previous.y, painter.color, painter.texture, painter.size);
                            painter.previous = newCurPos;
                        }
                        //TRIANGLE
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "triangle" && painter.OnTexture())
                        {
                            switch (painter.count)
                            {
                                case 0:
                                    painter.count++;
                                    painter.x1 = (int)e.mousePosition.x;
                                    painter.y1 = (int)e.mousePosition.y;
                                    painter.point1.x = painter.x1;
                                    painter.point1.y = painter.y1;
                                    painter.lines = true;
                                    break;
                                case 1:
                                    painter.count++;
                                    painter.x2 = (int)e.mousePosition.x;
                                    painter.y2 = (int)e.mousePosition.y;
                                    painter.point3.x = painter.x2;
                                    painter.point3.y = painter.y2;
                                    painter.lines = false;
                                    painter.triangle = true;
                                    break;
                                case 2:
                                    painter.count++;
                                    painter.drag = true;
                                    painter.x3 = (int)e.mousePosition.x;
                                    painter.y3 = (int)e.mousePosition.y;
                                    break;
                            }
                            if (painter.drag == true)
                            {
                                Vector2 newCurPos = getRelativePoint(new Vector2(painter.x1, painter.y1));
                                Vector2 newCurPos2 = getRelativePoint(new Vector2(painter.x2, painter.y2));
                                Vector2 newCurPos3 = getRelativePoint(new Vector2(painter.x3, painter.y3));
                                RegistedTextureUndo();
                                // DrawTriangle is given the texture but no colour argument.
                                painter.DrawTriangle((int)newCurPos.x, (int)newCurPos.y, (int)newCurPos2.x, (int)newCurPos2.y, (int)newCurPos3.x, (int)newCurPos3.y, painter.texture);
                                painter.drag = false;
                                painter.triangle = false;
                                painter.count = 0;
                            }
                        }
                        //LINE
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "line" && painter.OnTexture())
                        {
                            switch (painter.count)
                            {
                                case 0:
                                    painter.count += 1;
                                    painter.x1 = (int)e.mousePosition.x;
                                    painter.y1 = (int)e.mousePosition.y;
                                    painter.point1.x = painter.x1;
                                    painter.point1.y = painter.y1;
                                    painter.lines = true;
                                    break;
                                case 1:
                                    painter.count += 1;
                                    painter.drag = true;
                                    painter.x2 = (int)e.mousePosition.x;
                                    painter.y2 = (int)e.mousePosition.y;
                                    break;
                            }
                            if (painter.drag == true)
                            {
                                Vector2 newCurPos = getRelativePoint(new Vector2(painter.x1, painter.y1));
                                Vector2 newCurPos2 = getRelativePoint(new Vector2(painter.x2, painter.y2));
                                RegistedTextureUndo();
                                painter.DrawLine((int)newCurPos.x, (int)newCurPos.y, (int)newCurPos2.x, (int)newCurPos2.y, painter.color, painter.texture);
                                painter.drag = false;
                                painter.lines = false;
                                painter.count = 0;
                            }
                        }
                        //CIRCLE
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "circle" && painter.OnTexture())
                        {
                            switch (painter.count)
                            {
                                case 0:
                                    painter.count++;
                                    painter.x1 = (int)e.mousePosition.x;
                                    painter.y1 = (int)e.mousePosition.y;
                                    painter.point1.x = painter.x1;
                                    painter.point1.y = painter.y1;
                                    painter.circle = true;
                                    break;
                                case 1:
                                    painter.count += 1;
                                    painter.drag = true;
                                    painter.x2 = (int)e.mousePosition.x;
                                    painter.y2 = (int)e.mousePosition.y;
                                    break;
                            }
                            if (painter.drag == true)
                            {
                                RegistedTextureUndo();
                                float clickDistance = Mathf.Sqrt(Mathf.Pow(painter.x2 - painter.x1, 2) + Mathf.Pow(painter.y2 - painter.y1, 2));
                                // The centre's y is flipped against texRect.yMax - 1 because these
                                // methods take rows from the bottom, while GUI y grows downward.
                                // Example: on a 256-high texture, mapped y 10 becomes row 245.
                                Vector2 newCurPos = getRelativePoint(new Vector2(painter.x1, painter.y1));
                                if (painter.filled == false)
                                    painter.Circle(painter.texture, (int)newCurPos.x - (int)painter.texRect.xMin, (int)painter.texRect.yMax - 1 - (int)newCurPos.y, (int)(clickDistance/zoom), painter.color);
                                else
                                    painter.FilledCircle(painter.texture, (int)newCurPos.x - (int)painter.texRect.xMin, (int)painter.texRect.yMax - 1 - (int)newCurPos.y, (int)(clickDistance / zoom), painter.color, painter.color);
                                painter.circle = false;
                                painter.drag = false;
                                painter.count = 0;
                            }
                        }
                        //RECT
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "rectangle" && painter.OnTexture())
                        {
                            switch (painter.count)
                            {
                                case 0:
                                    painter.count++;
                                    painter.x1 = (int)e.mousePosition.x;
                                    painter.y1 = (int)e.mousePosition.y;
                                    painter.point1.x = painter.x1;
                                    painter.point1.y = painter.y1;
                                    painter.rect = true;
                                    break;
                                case 1:
                                    painter.count++;
                                    painter.x2 = (int)e.mousePosition.x;
                                    painter.y2 = (int)e.mousePosition.y;
                                    painter.drag = true;
                                    break;
                            }
                            if (painter.drag == true)
                            {
                                Vector2 newCurPos = getRelativePoint(new Vector2(painter.x1, painter.y1));
                                Vector2 newCurPos2 = getRelativePoint(new Vector2(painter.x2, painter.y2));
                                RegistedTextureUndo();
                                painter.DrawRectangle((int)newCurPos.x, (int)newCurPos.y, (int)newCurPos2.x, (int)newCurPos2.y, painter.color);
                                painter.drag = false;
                                painter.rect = false;
                                painter.count = 0;
                            }
                        }
                        //POLYGON
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "polygon" && painter.OnTexture())
                        {
                            // Polygon tool: the first click sets the start vertex. Each later
                            // click draws an edge from the last vertex and makes the new point the
                            // last vertex. Case 2 drops count back to 1, so clicks alternate
                            // between cases 1 and 2. Every edge takes its own undo snapshot.
                            // A right click only ends the polygon, below.
                            if (e.button != 1)
                            switch (painter.count)
                            {
                                case 0:
                                    painter.count++;
                                    painter.x1 = (int)e.mousePosition.x;
                                    painter.y1 = (int)e.mousePosition.y;
                                    painter.point1.x = painter.x1;
                                    painter.point1.y = painter.y1;
                                    painter.previous.x = painter.point1.x;
                                    painter.previous.y = painter.point1.y;
                                    painter.poly = true;
                                    break;
                                case 1:
                                    painter.count++;
                                    painter.x2 = (int)e.mousePosition.x;
                                    painter.y2 = (int)e.mousePosition.y;
                                    painter.current.x = painter.x2;
                                    painter.current.y = painter.y2;
                                    Vector3 newprvious = getRelativePoint(painter.previous);
                                    Vector3 newCurrent = getRelativePoint(painter.current);
                                    RegistedTextureUndo();
                                    painter.DrawLine((int)newprvious.x, (int)newprvious.y, (int)newCurrent.x, (int)newCurrent.y, painter.color, painter.texture);
                                    painter.drag = true;
                                    break;
                                case 2:
                                    painter.count -= 1;
                                    painter.x3 = (int)e.mousePosition.x;
                                    painter.y3 = (int)e.mousePosition.y;
                                    painter.previous.x = painter.current.x;
                                    painter.previous.y = painter.current.y;

                                    painter.current.x = painter.x3;
                                    painter.current.y = painter.y3;
                                    newprvious = getRelativePoint(painter.previous);
                                    newCurrent = getRelativePoint(painter.current);

                                    RegistedTextureUndo();
                                    painter.DrawLine((int)newprvious.x, (int)newprvious.y, (int)newCurrent.x, (int)newCurrent.y, painter.color, painter.texture);
                                    painter.previous.x = painter.current.x;
                                    painter.previous.y = painter.current.y; break;
                            }
                            // A right click skips the switch above and only abandons the polygon,
                            // leaving the edges already drawn.
                            if (e.type == EventType.MouseDown && Event.current.button == 1 && painter.func == "polygon" && painter.OnTexture())
                            {
                                painter.count = 0;
                                painter.poly = false;
                            }

                            // The MouseDown that carries a double click first goes through the
                            // switch as an ordinary click. It then draws a closing edge from
                            // previous back to the start vertex, with its own snapshot, and ends
                            // the polygon.
                            if (e.type == EventType.MouseDown && Event.current.clickCount == 2 && painter.func == "polygon" && painter.OnTexture())
                            {
                                Vector2 newprvious = getRelativePoint(painter.previous);
                                Vector2 newpoint1 = getRelativePoint(painter.point1);
                                RegistedTextureUndo();
                                painter.DrawLine((int)newprvious.x, (int)newprvious.y, (int)newpoint1.x, (int)newpoint1.y, painter.color, painter.texture);
                                painter.count = 0;
                                painter.poly = false;
                            }
                        }
                        //FLOODFILL
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "FloodFill" && painter.OnTexture())
                        {
                            // Fills from the clicked pixel, with x taken from texRect's left and y
                            // flipped the same way as the circle centre.
                            RegistedTextureUndo();
                            var newPos = getRelativePoint(Event.current.mousePosition);
                            painter.FloodFillArea(editedTexture, (int)(newPos.x - painter.texRect.xMin) , (int)painter.texRect.yMax - 1 - (int)newPos.y , painter.color);
                        }
                        //FREEHAND PAINTING WITH TEXTURE
                        //mouse down
                        if (e.type == EventType.MouseDown && painter.func == "TexturePaint" && painter.OnTexture())
                        {
                            // Stamps painter.myTexture at the mapped pointer, with 1 as the last
                            // argument.
                            RegistedTextureUndo();
                            Vector2 newPos = getRelativePoint(Event.current.mousePosition);
                            painter.PaintTexture(painter.myTexture, painter.texture, newPos, 1f);
                        }

                        //ERASER
                        if (e.type == EventType.MouseDown && painter.func == "eraser" && painter.OnTexture())
                        {
                            RegistedTextureUndo();
                            painter.previous = getRelativePoint(Event.current.mousePosition);
                        }
                        if (e.type == EventType.MouseDrag && painter.func == "eraser" && painter.OnTexture())
                        {
                            var newPos = getRelativePoint(Event.current.mousePosition);
                            painter.DrawBrush((int)newPos.x , (int)newPos.y , (int)painter.previous.x, (int)painter.previous.y, Color.clear, painter.texture, painter.size);
                            painter.previous = newPos;
                        }
                    }
                }
                else
                {
                    // For an unreadable or compressed texture no edit happens; the window shows
                    // how to change the import settings instead.
                    if (window == null)
                    {
                        window = EditorWindow.GetWindow<SOLRABEXTexturePainterWindow>();
                    }
                    window.ShowNotification(new GUIContent("Please set the texture as readable and as (ARGB32, RGBA32, RGB24 or Alpha8) from the import settings to enable editing."));
                }
            }
		}
		/// <summary>
		/// Runs on every Canvas-mode Draw. It keeps painter.texture and texRect in step with the
		/// current texture, so bounds checks and y flips use its real size after Create or a new
		/// asset is picked.
		/// </summary>
		public static void HandleCanvasDrawing()
		{
			if (painter == null)
			{
				painter = new CanvasPainter();
			}
            if (editedTexture != null )
            {
                painter.texture = editedTexture;
                painter.texRect = new Rect(0, 0, editedTexture.width, editedTexture.height);
            }
		}
		#endregion
		#region ObjectEditing

		/// <summary>
		/// Texel of the previous event in an Object-mode stroke; reset to zero on MouseUp.
		/// </summary>
		public static Vector2 LastPosition = Vector2.zero;
		public static Vector2 NextPosition = Vector2.zero;
		public static float DelayCounter = 0;
		public static float Radius = 0;
		public static int TextureSize = 0;
		public static bool IsBrushFill = false;
		public static bool IsBrushWithBorder = false;
		public static Color BorderColor = Color.black;
		public static Color FillColor = Color.white;

		/// <summary>
		/// Object-mode entry point; all the work happens in ColorPaint.
		/// </summary>
		public static void HandleObjectDrawing()
		{
			ColorPaint();
		}

		/// <summary>
		/// Painting at the given location
		/// </summary>
		public static void ColorPaint()
		{
			NextPosition = Event.current.mousePosition;
			RaycastHit hit;

			Ray ray = HandleUtility.GUIPointToWorldRay(new Vector3(Event.current.mousePosition.x, Event.current.mousePosition.y, 0));
			if (Physics.Raycast(ray, out hit))
			{
				// Uses painter and editedTexture without null checks, so both must already exist.
				if ((Event.current.type == EventType.MouseDown) && painter.func == "brush")
				{
					RegistedTextureUndo();
					LastPosition = new Vector2(editedTexture.width * hit.textureCoord.x, editedTexture.height - (editedTexture.height * hit.textureCoord.y));
				}
				if ((Event.current.type == EventType.MouseDrag) && painter.func == "brush")
				{
					Vector2 temp = new Vector2(editedTexture.width * hit.textureCoord.x, editedTexture.height - (editedTexture.height * hit.textureCoord.y));
					painter.DrawBrush((int)(temp.x), (int)temp.y, (int)LastPosition.x, (int)LastPosition.y, painter.color, editedTexture, painter.size);
					LastPosition = temp;
				}
				if (Event.current.type == EventType.MouseDown && painter.func == "eraser")
				{
					RegistedTextureUndo();

					LastPosition = new Vector2(editedTexture.width * hit.textureCoord.x, editedTexture.height - (editedTexture.height * hit.textureCoord.y));
				}

				if (Event.current.type == EventType.MouseDrag && painter.func == "eraser")
				{

					Vector2 temp = new Vector2(editedTexture.width * hit.textureCoord.x, editedTexture.height - (editedTexture.height * hit.textureCoord.y));
					painter.DrawBrush((int)(temp.x), (int)temp.y, (int)LastPosition.x, (int)LastPosition.y, Color.clear, editedTexture, painter.size);
					LastPosition = temp;
				}

			}
   
			// Marking the event used while an object is selected keeps other editor handlers from
			// acting on the same click.
			if (activeGO != null)
			{
				Event.current.Use();
			}
			// MouseUp ends the stroke, so the next drag does not join to the old point.
			if (Event.current.type == EventType.MouseUp)
			{
				LastPosition = Vector2.zero;
				NextPosition = Vector2.zero;
			}
		}

		#endregion

        /// <summary>
        /// Values picked in the mode popup; Draw compares against them to choose its branch.
        /// </summary>
        public enum PaintMode
        {
            Object = 0,
            Canvas = 1,
        }

        /// <summary>
        /// Declaration order must match the icon order and the SelectionGrid index that DrawToolset
        /// casts back to Toolset.
        /// </summary>
        public enum Toolset
        {
            Brush = 0,
            Line = 1,
            Circle = 2,
            Rect = 3,
            Triangle = 4,
            Polygon = 5,
            Eraser = 6,
            FloodFill = 7,
        }
	}
}
