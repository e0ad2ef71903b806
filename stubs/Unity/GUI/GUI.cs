// Stand-in for Unity's immediate-mode GUI: GUI, GUILayout, GUIUtility (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using UnityEditor;

namespace UnityEngine
{
	// Shared control logic: drawing does nothing; a control returns its value unless HostScript scripted its label.
	internal static class ControlInput
	{
		// Text of the last label drawn: a field drawn without a label of its own (GUI.Label("Name") then GUI.TextField(name)) answers to it.
		internal static string lastLabel;

		internal static void Label(string text) { lastLabel = text; }

		static string TakeLabel(string label)
		{
			// An empty label is no label: the field answers to the label drawn before it.
			string l = string.IsNullOrEmpty(label) ? lastLabel : label;
			lastLabel = null;
			return l;
		}

		internal static bool Button(string text, string tooltip)
		{
			lastLabel = null;
			return HostScript.Pressed(text, tooltip);
		}

		internal static bool Button(GUIContent c) { return Button(c == null ? null : string.IsNullOrEmpty(c.text) ? Name(c.image) : c.text, c == null ? null : c.tooltip); }
		// An icon answers to its image's name (the icon file's name), as the user sees it.
		internal static string Name(Texture image) { return image == null ? null : image.name; }

		internal static bool Toggle(bool value, string text, string tooltip)
		{
			bool r = value;
			string set;
			if (HostScript.Pressed(text, tooltip)) r = !value;
			else if (HostScript.TryGetSet(text, out set)) r = (bool)HostScript.Parse(set, typeof(bool), value);
			lastLabel = null;
			if (r != value) GUI.changed = true;
			return r;
		}

		internal static T Field<T>(string label, T value)
		{
			return (T)Field(label, value, typeof(T));
		}

		// A field with no label at all answers to its type's name (a colour swatch to "Color").
		internal static object Field(string label, object value, Type type)
		{
			string set;
			string name = TakeLabel(label) ?? type.Name;
			if (!HostScript.TryGetSet(name, out set)) return value;
			// A scripted value is a drag on the field: it holds hotControl through the frames that go on setting it.
			GUIUtility.hotControl = HostScript.heldControl = (name.GetHashCode() & 0x3fffffff) + 1000000;
			object r = HostScript.Parse(set, type, value);
			if (!Equals(r, value)) GUI.changed = true;
			return r;
		}

		internal static float Slider(string label, float value, float min, float max)
		{
			float r = Field(label, value);
			if (r != value) r = Mathf.Clamp(r, Mathf.Min(min, max), Mathf.Max(min, max));
			return r;
		}

		// A toolbar or grid: pressing one of its items (text or tooltip) selects that item.
		internal static int Grid(int selected, string[] texts, string[] tooltips)
		{
			lastLabel = null;
			for (int i = 0; i < texts.Length; i++)
				if (HostScript.Pressed(texts[i], tooltips == null ? null : tooltips[i]))
				{
					if (i != selected) GUI.changed = true;
					return i;
				}
			return selected;
		}

		internal static int Grid(int selected, GUIContent[] items)
		{
			string[] t = new string[items.Length], tt = new string[items.Length];
			for (int i = 0; i < items.Length; i++) if (items[i] != null) { t[i] = string.IsNullOrEmpty(items[i].text) ? Name(items[i].image) : items[i].text; tt[i] = items[i].tooltip; }
			return Grid(selected, t, tt);
		}

		// As in Unity, windows take input before the rest of the GUI: a window met in a Layout pass is
		// remembered, and for the next input event the host runs it first (RunWindowsFirst); in that
		// event's own pass its call then returns the rect it ended with. Whether windows ran is kept
		// for the view's event they ran for, so another view's GUI (an editor window's) runs its own.
		static readonly List<KeyValuePair<int, GUI.WindowFunction>> windows = new List<KeyValuePair<int, GUI.WindowFunction>>();
		static readonly List<Rect> windowRects = new List<Rect>();
		static Event windowsRunFor;

		// The window whose function runs (its rect is what DragWindow moves), and the one the mouse drags.
		static int runningId;
		static Rect running;
		static int dragged = -1;

		// A window is dragged by the host with `set "Window ID" x,y` (its new top-left corner), or by
		// mouse events inside it when it calls DragWindow.
		internal static Rect Window(int id, Rect rect, GUI.WindowFunction func)
		{
			string set;
			if (HostScript.TryGetSet("Window " + id, out set))
			{
				Vector2 p = (Vector2)HostScript.Parse(set, typeof(Vector2), new Vector2(rect.x, rect.y));
				rect = new Rect(p.x, p.y, rect.width, rect.height);
			}
			EventType type = Event.current == null ? EventType.Layout : Event.current.type;
			if (type == EventType.Layout)
			{
				windows.Add(new KeyValuePair<int, GUI.WindowFunction>(id, func));
				windowRects.Add(rect);
			}
			else if (windowsRunFor == Event.current)
			{
				int i = windows.FindIndex(w => w.Key == id && w.Value == func);
				return i < 0 ? rect : windowRects[i];
			}
			return Run(id, rect, func);
		}

		static Rect Run(int id, Rect rect, GUI.WindowFunction func)
		{
			lastLabel = null;
			runningId = id;
			running = rect;
			func(id);
			lastLabel = null;
			return running;
		}

		// As Unity's: a press inside the window takes the mouse, which then drags the window until
		// it is released; each of these events is used.
		internal static void DragWindow()
		{
			Event e = Event.current;
			if (e.type == EventType.MouseDown && running.Contains(e.mousePosition)) dragged = runningId;
			else if (dragged != runningId || (e.type != EventType.MouseDrag && e.type != EventType.MouseUp)) return;
			if (e.type == EventType.MouseDrag)
			{
				running.x += e.delta.x;
				running.y += e.delta.y;
			}
			if (e.type == EventType.MouseUp) dragged = -1;
			e.Use();
		}

		public static void ForgetWindows() { windows.Clear(); windowRects.Clear(); windowsRunFor = null; }

		public static void RunWindowsFirst()
		{
			for (int i = 0; i < windows.Count; i++) windowRects[i] = Run(windows[i].Key, windowRects[i], windows[i].Value);
			windowsRunFor = windows.Count > 0 ? Event.current : null;
		}
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get { if (s_Skin == null) s_Skin = ScriptableObject.CreateInstance<GUISkin>(); return s_Skin; }
		}

		public static bool changed;
		public static bool enabled = true;
		public static string tooltip = "";

		public static void Label(Rect position, string text) { ControlInput.Label(text); }
		public static void Label(Rect position, string text, GUIStyle style) { ControlInput.Label(text); }

		public static void Box(Rect position, string text) {}
		public static void Box(Rect position, string text, GUIStyle style) {}

		public static void DrawTexture(Rect position, Texture image) {}
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) {}

		public static bool Button(Rect position, string text) { return ControlInput.Button(text, null); }
		public static bool Button(Rect position, GUIContent content) { return ControlInput.Button(content); }
		public static bool Button(Rect position, Texture image) { return ControlInput.Button(ControlInput.Name(image), null); }

		public static bool Toggle(Rect position, bool value, string text) { return ControlInput.Toggle(value, text, null); }

		public static string TextField(Rect position, string text) { return ControlInput.Field(null, text); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return ControlInput.Field(null, text); }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return ControlInput.Slider(null, value, leftValue, rightValue); }

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return ControlInput.Grid(selected, texts, null); }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return ControlInput.Grid(selected, content); }

		// As in Unity, the mouse position inside a scroll view is in the view's content coordinates;
		// EndScrollView gives back the exact position it had.
		static readonly Stack<KeyValuePair<Event, Vector2>> s_ScrollMouse = new Stack<KeyValuePair<Event, Vector2>>();
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Event e = Event.current;
			s_ScrollMouse.Push(new KeyValuePair<Event, Vector2>(e, e == null ? Vector2.zero : e.mousePosition));
			if (e != null) e.mousePosition += scrollPosition - new Vector2(position.x, position.y);
			return scrollPosition;
		}
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return BeginScrollView(position, scrollPosition, viewRect); }
		public static void EndScrollView()
		{
			if (s_ScrollMouse.Count == 0) return;
			KeyValuePair<Event, Vector2> saved = s_ScrollMouse.Pop();
			if (saved.Key != null) saved.Key.mousePosition = saved.Value;
		}

		public static void BeginGroup(Rect position) {}
		public static void EndGroup() {}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return ControlInput.Window(id, clientRect, func); }

		public static void DragWindow() { ControlInput.DragWindow(); }
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }

		public static void Label(string text, params GUILayoutOption[] options) { ControlInput.Label(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { ControlInput.Label(text); }

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) {}
		public static void Box(GUIContent content, params GUILayoutOption[] options) {}
		public static void Box(Texture image, params GUILayoutOption[] options) {}

		public static bool Button(string text, params GUILayoutOption[] options) { return ControlInput.Button(text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return ControlInput.Button(text, null); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return ControlInput.Button(content); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return ControlInput.Button(content); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return ControlInput.Button(ControlInput.Name(image), null); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return ControlInput.Toggle(value, text, null); }

		public static string TextField(string text, params GUILayoutOption[] options) { return ControlInput.Field(null, text); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return ControlInput.Field(null, text); }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return ControlInput.Field(null, text); }

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return ControlInput.Slider(null, value, leftValue, rightValue); }

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return ControlInput.Grid(selected, texts, null); }
		public static int SelectionGrid(int selected, GUIContent[] content, int xCount, params GUILayoutOption[] options) { return ControlInput.Grid(selected, content); }

		public static void Space(float pixels) {}

		public static void BeginHorizontal(params GUILayoutOption[] options) {}
		public static void EndHorizontal() {}
		public static void BeginVertical(params GUILayoutOption[] options) {}
		public static void EndVertical() {}
		public static void BeginArea(Rect screenRect) {}
		public static void EndArea() {}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() {}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { return ControlInput.Window(id, screenRect, func); }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options) { return ControlInput.Window(id, screenRect, func); }
	}

	public class GUIUtility
	{
		static int s_NextID = 1;

		public static int hotControl;

		// Ids restart with each event, so one control keeps its id through the events of a frame; GUI state starts afresh, as in Unity.
		internal static void BeginEvent()
		{
			GUI.changed = false;
			GUI.enabled = true;
			UnityEditor.Handles.color = Color.white;
			UnityEditor.Handles.matrix = Matrix4x4.identity;
			s_NextID = 1;
			ControlInput.lastLabel = null;
			GUI.tooltip = "";
		}

		public static int GetControlID(FocusType focus) { return s_NextID++; }
		public static int GetControlID(int hint, FocusType focus) { return s_NextID++; }
	}
}
