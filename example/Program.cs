// The start: a small console host that plays the Unity editor's part for the project's editor code.
// It loads models and textures, sets the selection, opens custom editors, runs menu items and editor
// frames, scripts GUI input and scene-view events, and dumps the scene. Everything else is the project's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Every script command and frame goes through these static members. The fields and toWindow carry
/// state from one command to the next, so commands run strictly in script order.
/// </summary>
public static class EditorHost
{
	/// <summary>
	/// This one assembly, the one that holds MeshFilterEditor, is searched for InitializeOnLoad
	/// types, asset postprocessors, custom editors, menu items and addable components.
	/// </summary>
	static readonly Assembly[] editorAssemblies = { typeof(MeshFilterEditor).Assembly };
	/// <summary>
	/// Dump lists only files under Assets written at or after this moment. It is set one second
	/// before startup, so files touched in that second are listed too.
	/// </summary>
	static readonly DateTime started = DateTime.Now.AddSeconds(-1);
	/// <summary>
	/// Guard adds one for each caught exception, and Run turns any nonzero count into exit code 1.
	/// </summary>
	static int failures;

	public static int Main(string[] args)
	{
		// Exit code 2 marks a missing argument. Run itself only returns 0 or 1.
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: EditorHost SCRIPT   (the current directory holds Assets/)");
			return 2;
		}
		return Run(File.ReadAllLines(args[0]), Console.Out);
	}

	/// <summary>
	/// Static constructors of InitializeOnLoad types run before any script line, so whatever they
	/// set up is in place for the first command. A failing line is reported and counted, and the
	/// remaining lines still run.
	/// </summary>
	public static int Run(IEnumerable<string> script, TextWriter output)
	{
		// Output written by the project's own code through Console also goes to the given writer.
		Console.SetOut(output);
		// Dump's directory scan throws if Assets is missing, so it is created up front. If it
		// already exists, nothing changes.
		Directory.CreateDirectory("Assets");
		foreach (Type type in EditorTypes().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
			Guard("InitializeOnLoad " + type.Name, () => RuntimeHelpers.RunClassConstructor(type.TypeHandle));
		foreach (string raw in script)
		{
			string line = raw.Trim();
			// The line is trimmed first, so blank lines and indented "#" lines are skipped, and
			// the executed line has no outer spaces.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			Guard(line, () => Execute(line));
		}
		return failures == 0 ? 0 : 1;
	}

	/// <summary>
	/// Exceptions are printed and counted, never rethrown. Methods called by reflection wrap their
	/// exceptions in TargetInvocationException, so the inner one is shown instead.
	/// </summary>
	static void Guard(string what, Action action)
	{
		try { action(); }
		catch (Exception e)
		{
			failures++;
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Console.WriteLine("Exception in '" + what + "': " + e);
		}
	}

	static IEnumerable<Type> EditorTypes()
	{
		return editorAssemblies.SelectMany(a => a.GetTypes());
	}

	/// <summary>
	/// Tokens split on whitespace outside double quotes, and the quote marks themselves are
	/// dropped. The any flag lets "" become an empty token. For example, set k "a b" gives [set, k,
	/// a b], and ab"c d" gives [abc d].
	/// </summary>
	static List<string> Tokens(string line)
	{
		var tokens = new List<string>();
		var current = new StringBuilder();
		bool quoted = false, any = false;
		foreach (char c in line)
		{
			if (c == '"') { quoted = !quoted; any = true; }
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (any) tokens.Add(current.ToString());
				current.Clear();
				any = false;
			}
			else { current.Append(c); any = true; }
		}
		if (any) tokens.Add(current.ToString());
		return tokens;
	}

	static void Execute(string line)
	{
		List<string> t = Tokens(line);
		// rest is the raw text after the command word, with any quotes still in it; load and menu
		// take it whole.
		string rest = line.Substring(t[0].Length).Trim();
		switch (t[0])
		{
			case "load": Load(rest); break;
			case "select": Select(t.Skip(1)); break;
			case "add": AddComponent(t[1]); break;
			case "menu": Menu(rest); break;
			// With no count, one frame runs; a count of 0 or less runs none. Frame(null) gives the
			// scene view a Repaint event.
			case "frame": for (int n = t.Count > 1 ? int.Parse(t[1]) : 1; n > 0; n--) Frame(null); break;
			// press, set, answer and file only record values in HostScript's collections; they run
			// no frame themselves.
			case "press": HostScript.Presses.Add(rest.Trim('"')); break;
			// Tokens from the third on are joined with single spaces, so set k a   "b c" stores "a
			// b c".
			case "set": HostScript.Sets[t[1]] = string.Join(" ", t.Skip(2)); break;
			// The words window, shift and ctrl are found anywhere among the tokens, but the
			// coordinates must be tokens 1 and 2. toWindow holds only for this one command.
			case "click": toWindow = t.Contains("window"); Click(F(t[1]), F(t[2]), t.Contains("shift"), t.Contains("ctrl")); toWindow = false; break;
			case "drag": toWindow = t.Contains("window"); Drag(F(t[1]), F(t[2]), F(t[3]), F(t[4])); toWindow = false; break;
			// The key name is parsed case-insensitively, so "w" gives KeyCode.W.
			case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), t[1], true)); break;
			case "drop": Drop(t.Skip(1).ToArray()); break;
			case "answer": HostScript.Answers.Enqueue(t[1]); break;
			case "file": HostScript.Files.Enqueue(rest.Trim('"')); break;
			case "dump": Dump(); break;
			default: throw new ArgumentException("unknown command " + t[0]);
		}
	}

	/// <summary>
	/// The invariant culture makes "1.5" parse the same under any locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// ---- assets ----------------------------------------------------------------------------

	static void Load(string path)
	{
		// An .obj file is built into a scene object by LoadObj. Any other path must import and
		// load as an asset, or the command fails.
		if (path.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
		{
			LoadObj(path);
		}
		else
		{
			AssetDatabase.ImportAsset(path);
			if (AssetDatabase.LoadAssetAtPath(path, typeof(Object)) == null)
				throw new FileNotFoundException("no asset at " + path);
		}
		// Each postprocessor's static OnPostprocessAllAssets sees this path as the only imported
		// asset, with empty deleted, moved and moved-from lists. This happens for .obj files too.
		foreach (Type post in EditorTypes().Where(ty => typeof(AssetPostprocessor).IsAssignableFrom(ty)))
		{
			MethodInfo m = post.GetMethod("OnPostprocessAllAssets", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(null, new object[] { new[] { path }, new string[0], new string[0], new string[0] });
		}
	}

	// A Wavefront OBJ: v, vt, vn, f (polygons fanned into triangles) and usemtl (one submesh each).
	// As Unity's importer does, x is negated and each face's corners are taken in reverse order, to turn
	// the right-handed file (counter-clockwise faces) into Unity's left-handed space (clockwise faces).
	static GameObject LoadObj(string path)
	{
		var positions = new List<Vector3>(); var uvs = new List<Vector2>(); var normals = new List<Vector3>();
		var verts = new List<Vector3>(); var vuv = new List<Vector2>(); var vnorm = new List<Vector3>();
		// Keys are the exact corner texts, such as "3/1/2". A repeated corner reuses its vertex,
		// while the same position with another UV or normal gets a vertex of its own.
		var corners = new Dictionary<string, int>();
		var submeshes = new List<List<int>>(); var materials = new List<string>();
		foreach (string raw in File.ReadAllLines(path))
		{
			string[] p = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0) continue;
			switch (p[0])
			{
				case "v": positions.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3]))); break;
				case "vt": uvs.Add(new Vector2(F(p[1]), F(p[2]))); break;
				case "vn": normals.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3]))); break;
				case "usemtl": materials.Add(p[1]); submeshes.Add(new List<int>()); break;
				case "f":
					// Faces that come before any usemtl go into a submesh named "Default".
					if (submeshes.Count == 0) { materials.Add("Default"); submeshes.Add(new List<int>()); }
					var face = new List<int>();
					for (int i = p.Length - 1; i >= 1; i--)
					{
						if (!corners.TryGetValue(p[i], out int index))
						{
							string[] c = p[i].Split('/');
							index = verts.Count;
							// OBJ indices start at 1, hence the -1.
							verts.Add(positions[int.Parse(c[0]) - 1]);
							// A corner with no vt, or an empty slot as in "1//3", gets a zero UV.
							// Missing normals become zero vectors in the same way.
							vuv.Add(c.Length > 1 && c[1].Length > 0 ? uvs[int.Parse(c[1]) - 1] : Vector2.zero);
							vnorm.Add(c.Length > 2 && c[2].Length > 0 ? normals[int.Parse(c[2]) - 1] : Vector3.zero);
							corners[p[i]] = index;
						}
						face.Add(index);
					}
					// The face is fanned from its first corner: corners a,b,c,d give triangles
					// (a,b,c) and (a,c,d). A face with fewer than three corners adds nothing.
					for (int i = 1; i + 1 < face.Count; i++)
						submeshes[submeshes.Count - 1].AddRange(new[] { face[0], face[i], face[i + 1] });
					break;
			}
		}
		string name = Path.GetFileNameWithoutExtension(path);
		var mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = verts.ToArray();
		mesh.uv = vuv.ToArray();
		mesh.subMeshCount = submeshes.Count;
		for (int i = 0; i < submeshes.Count; i++) mesh.SetTriangles(submeshes[i].ToArray(), i);
		// File normals are used only if the file has vn lines; otherwise they are computed from
		// the triangles.
		if (normals.Count > 0) mesh.normals = vnorm.ToArray(); else mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		var go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		// There is one Diffuse material per submesh, named after its usemtl, so the material slots
		// line up with the submeshes.
		go.AddComponent<MeshRenderer>().sharedMaterials = materials.Select(m => new Material(Shader.Find("Diffuse")) { name = m }).ToArray();
		return go;
	}

	// ---- selection, editors and menus -------------------------------------------------------

	static Object Find(string name)
	{
		// Scene objects are tried first, by exact name, and the first match wins. The g && test
		// skips destroyed objects through Unity's bool conversion. Only then is the name tried as
		// an asset path.
		Object found = HostScene.All.FirstOrDefault(g => g && g.name == name);
		if (found == null) found = AssetDatabase.LoadAssetAtPath(name, typeof(Object));
		if (found == null) throw new ArgumentException("nothing named " + name);
		return found;
	}

	static void Select(IEnumerable<string> names)
	{
		// Editors are closed and opened again, so a Select with no names clears the selection and
		// leaves no inspectors open.
		Selection.objects = names.Select(Find).ToArray();
		HostEditors.CloseEditors();
		// Component editors need an exact type match, so an editor for a base class is not opened
		// for a subclass. An editor opens once per matching component.
		foreach (GameObject go in Selection.gameObjects)
			foreach (Component c in go.GetComponents<Component>())
				foreach (Type editor in EditorTypes().Where(ty => ty.GetCustomAttributes<CustomEditor>(false).Any(a => a.inspectedType == c.GetType())))
					HostEditors.OpenEditor(editor, c);
		// Non-GameObject selections match with IsInstanceOfType, so here subclasses do count.
		foreach (Object asset in Selection.objects.Where(o => !(o is GameObject)))
			foreach (Type editor in EditorTypes().Where(ty => ty.GetCustomAttributes<CustomEditor>(false).Any(a => a.inspectedType.IsInstanceOfType(asset))))
				HostEditors.OpenEditor(editor, asset);
	}

	// Component > Add: the named component on each selected object, whose inspector then opens.
	static void AddComponent(string name)
	{
		// The project assembly is searched before UnityEngine's. First throws if no Component type
		// has that name.
		Type type = EditorTypes().Concat(typeof(GameObject).Assembly.GetTypes()).First(ty => ty.Name == name && typeof(Component).IsAssignableFrom(ty));
		foreach (GameObject go in Selection.gameObjects) go.AddComponent(type);
		// Selecting again reopens the editors, including one for the new component. Each name is
		// resolved through Find again.
		Select(Selection.objects.Select(o => o.name).ToArray());
	}

	// Edit/Undo and Edit/Redo are the editor's own; the rest are the code's [MenuItem]s.
	static void Menu(string path)
	{
		if (path == "Edit/Undo") { Undo.PerformUndo(); return; }
		if (path == "Edit/Redo") { Undo.PerformRedo(); return; }
		// Only the first matching non-validate item runs. It must be a static method without
		// parameters, since it is invoked with no arguments.
		foreach (MethodInfo m in EditorTypes().SelectMany(ty => ty.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
			foreach (MenuItem item in m.GetCustomAttributes<MenuItem>(false))
				if (!item.validate && StripShortcut(item.menuItem) == path)
				{
					m.Invoke(null, null);
					return;
				}
		throw new ArgumentException("no menu item " + path);
	}

	static string StripShortcut(string item)
	{
		int space = item.LastIndexOf(' ');
		// The text after the last space is treated as a shortcut only if it starts with %, #, & or
		// _. So "GameDraw/Open %g" becomes "GameDraw/Open", and "Tools/My Item" stays as it is.
		if (space > 0 && space + 1 < item.Length && "%#&_".IndexOf(item[space + 1]) >= 0) return item.Substring(0, space);
		return item;
	}

	// ---- frames and events ------------------------------------------------------------------

	static void Call(object target, string method, params object[] args)
	{
		// The overload is found from the arguments' runtime types, so no argument may be null. A
		// target without the method is skipped without error.
		MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
			args.Select(a => a.GetType()).ToArray(), null);
		if (m != null) m.Invoke(target, args);
	}

	// Mouse events go to the scene view, or with "window" to the last opened window (in its own GUI points).
	static bool toWindow;

	// One editor frame: update callbacks, the windows' and inspectors' GUI, then the scene view with sceneEvent.
	// Setting Event.current starts a GUI pass (GUI.enabled back on); passes that share one event reset it themselves.
	static void Frame(Event sceneEvent)
	{
		EditorApplication.update?.Invoke();
		// The windows are copied first, so windows opened or closed by a callback do not disturb
		// the loop.
		foreach (EditorWindow w in HostEditors.Windows.ToArray())
			Call(w, "Update");
		foreach (GameObject go in HostScene.All.Where(g => g && g.activeInHierarchy).ToArray())
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
				if (b.enabled && b.GetType().IsDefined(typeof(ExecuteInEditMode), true)) Call(b, "Update");
		Event.current = new Event { type = EventType.Layout };
		foreach (EditorWindow w in HostEditors.Windows.ToArray())
			if (HostEditors.Windows.Contains(w)) { GUI.enabled = true; Call(w, "OnGUI"); }
		foreach (Editor e in HostEditors.Editors.ToArray())
		{
			GUI.enabled = true;
			e.OnInspectorGUI();
		}
		// A window-bound mouse event goes only to the last opened window. Once it has been used
		// there, the scene view gets a Repaint instead.
		if (toWindow && sceneEvent != null && HostEditors.Windows.Count > 0)
		{
			Event.current = sceneEvent;
			Call(HostEditors.Windows[HostEditors.Windows.Count - 1], "OnGUI");
			sceneEvent = null;
		}
		// The scene view: a Layout pass, then the frame's event, whose GUI windows take it first.
		SceneView view = SceneView.lastActiveSceneView;
		// The scene view's camera is current only during its passes, and it is cleared afterwards.
		Camera.current = view.camera;
		HostScript.ForgetWindows();
		foreach (Event e in new[] { new Event { type = EventType.Layout }, sceneEvent ?? new Event { type = EventType.Repaint } })
		{
			Event.current = e;
			if (e.type != EventType.Layout) HostScript.RunWindowsFirst();
			foreach (Editor editor in HostEditors.Editors.ToArray())
				Call(editor, "OnSceneGUI");
			SceneView.onSceneGUIDelegate?.Invoke(view);
		}
		Camera.current = null;
		HostScript.EndFrame();
	}

	static Event Mouse(EventType type, float x, float y, bool shift = false, bool ctrl = false, Vector2 delta = default(Vector2))
	{
		// This is always a left-button single click.
		return new Event { type = type, mousePosition = new Vector2(x, y), button = 0, clickCount = 1, shift = shift, control = ctrl, delta = delta };
	}

	static void Click(float x, float y, bool shift, bool ctrl)
	{
		// A click is three frames at the same point: move, press, release.
		Frame(Mouse(EventType.MouseMove, x, y, shift, ctrl));
		Frame(Mouse(EventType.MouseDown, x, y, shift, ctrl));
		Frame(Mouse(EventType.MouseUp, x, y, shift, ctrl));
	}

	static void Drag(float x1, float y1, float x2, float y2)
	{
		// From (0,0) to (80,40), the drag frames fall at (10,5), (20,10) … (80,40), each with
		// delta (10,5). Unlike a click, no move comes first.
		const int steps = 8;
		Frame(Mouse(EventType.MouseDown, x1, y1));
		for (int i = 1; i <= steps; i++)
			Frame(Mouse(EventType.MouseDrag, x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, false, false,
				new Vector2((x2 - x1) / steps, (y2 - y1) / steps)));
		Frame(Mouse(EventType.MouseUp, x2, y2));
	}

	// Keys the scene view leaves unused pick Unity's tool: Q view, W move, E rotate, R scale.
	static void Key(KeyCode key)
	{
		var down = new Event { type = EventType.KeyDown, keyCode = key };
		Frame(down);
		int tool = Array.IndexOf(new[] { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R }, key);
		// Code that handles the key calls Use(), which sets the type to Used. Only an unhandled Q,
		// W, E or R switches the tool, giving index 0 to 3.
		if (down.type != EventType.Used && tool >= 0) Tools.current = (Tool)tool;
		Frame(new Event { type = EventType.KeyUp, keyCode = key });
	}

	static void Drop(string[] paths)
	{
		DragAndDrop.paths = paths;
		// Every path must resolve through Find before any frame runs. The drag data is cleared
		// afterwards, so later frames see none.
		DragAndDrop.objectReferences = paths.Select(Find).ToArray();
		Frame(Mouse(EventType.DragUpdated, 400, 300));
		Frame(Mouse(EventType.DragPerform, 400, 300));
		Frame(Mouse(EventType.DragExited, 400, 300));
		DragAndDrop.paths = new string[0];
		DragAndDrop.objectReferences = new Object[0];
	}

	// ---- dump ---------------------------------------------------------------------------------

	static string V(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z); }

	static void Dump()
	{
		Console.WriteLine("scene:");
		foreach (GameObject go in HostScene.Roots())
			if ((go.hideFlags & HideFlags.HideInHierarchy) == 0) DumpObject(go.transform, 1);
		Console.WriteLine("windows: " + string.Join(", ", HostEditors.Windows.Select(w => w.GetType().Name)));
		Console.WriteLine("selection: " + string.Join(", ", Selection.objects.Select(o => o.name)));
		GameDraw.GDController controller = GameDraw.GDManager.activeController;
		if (controller != null && controller.selection != null)
		{
			GameDraw.MeshSelection s = controller.selection;
			Console.WriteLine("sub-selection of " + controller.referencedGO.name + ": " + s.selectionType + " vertices [" + string.Join(",", s.selectedVerticesIDs)
				+ "] edges [" + string.Join(",", s.selectedEdges) + "] triangles [" + string.Join(",", s.selectedTriangles) + "] elements [" + string.Join(",", s.selectedElements) + "]");
		}
		Console.WriteLine("assets written:");
		// Paths are sorted for a stable listing, and backslashes are printed as slashes.
		foreach (string file in Directory.GetFiles("Assets", "*", SearchOption.AllDirectories).OrderBy(f => f))
			if (File.GetLastWriteTime(file) >= started) Console.WriteLine("  " + file.Replace('\\', '/'));
	}

	static void DumpObject(Transform t, int depth)
	{
		string pad = new string(' ', depth * 2);
		GameObject go = t.gameObject;
		// Position and rotation are in world space; scale is local.
		Console.WriteLine(pad + go.name + (go.activeSelf ? "" : " (inactive)") + " pos " + V(t.position) + " rot " + V(t.eulerAngles) + " scale " + V(t.localScale)
			+ " [" + string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
		MeshFilter filter = go.GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			Mesh m = filter.sharedMesh;
			// The triangle count covers all submeshes.
			Console.WriteLine(pad + "  mesh '" + m.name + "' vertices " + m.vertexCount + " triangles " + m.triangles.Length / 3
				+ " submeshes " + m.subMeshCount + " bounds " + V(m.bounds.min) + ".." + V(m.bounds.max));
			// Only meshes of 24 vertices or fewer list their positions. Duplicates collapse after
			// formatting, so a 24-vertex cube prints its 8 corners.
			if (m.vertexCount <= 24)
				Console.WriteLine(pad + "  positions " + string.Join(" ", m.vertices.Select(V).Distinct()));
		}
		Renderer r = go.GetComponent<Renderer>();
		if (r != null)
			Console.WriteLine(pad + "  materials " + string.Join(", ", r.sharedMaterials.Select(mat => mat == null ? "none" : mat.name)));
		for (int i = 0; i < t.childCount; i++) DumpObject(t.GetChild(i), depth + 1);
	}
}
