// Stand-in for Unity's UnityEditor.EditorGUI, EditorGUILayout, EditorGUIUtility and EditorStyles (the host, Unity, cannot run here).
using System;
using UnityEngine;

namespace UnityEditor
{
	/// <summary>
	/// Every method here ignores its position rect, which Unity uses to place the control.
	/// </summary>
	public class EditorGUI
	{
		public static void LabelField(Rect position, string label) { ControlInput.Label(label); }
		/// <summary>
		/// label2 is dropped; Unity draws it beside the first label.
		/// </summary>
		public static void LabelField(Rect position, string label, string label2) { ControlInput.Label(label); }

		public static bool Toggle(Rect position, string label, bool value) { return ControlInput.Toggle(value, label, null); }

		public static float FloatField(Rect position, float value) { return ControlInput.Field(null, value); }
		public static float FloatField(Rect position, string label, float value) { return ControlInput.Field(label, value); }
		public static int IntField(Rect position, int value) { return ControlInput.Field(null, value); }
		public static int IntField(Rect position, string label, int value) { return ControlInput.Field(label, value); }
		public static Color ColorField(Rect position, Color value) { return ControlInput.Field(null, value); }
		public static Color ColorField(Rect position, string label, Color value) { return ControlInput.Field(label, value); }
		public static Vector2 Vector2Field(Rect position, string label, Vector2 value) { return ControlInput.Field(label, value); }

		public static UnityEngine.Object ObjectField(Rect position, UnityEngine.Object obj, Type objType) { return (UnityEngine.Object)ControlInput.Field(null, obj, objType); }

		public static Enum EnumPopup(Rect position, Enum selected) { return (Enum)ControlInput.Field(null, selected, selected.GetType()); }

		// Set by a display name or by a value.
		public static int IntPopup(Rect position, int selectedValue, string[] displayedOptions, int[] optionValues)
		{
			string set;
			string label = ControlInput.lastLabel;
			ControlInput.lastLabel = null;
			if (!HostScript.TryGetSet(label, out set)) return selectedValue;
			int r = selectedValue;
			int i = Array.IndexOf(displayedOptions, set);
			if (i >= 0 && i < optionValues.Length) r = optionValues[i];
			else r = (int)HostScript.Parse(set, typeof(int), selectedValue);
			if (r != selectedValue) GUI.changed = true;
			return r;
		}

		public static bool Foldout(Rect position, bool foldout, string content) { return ControlInput.Toggle(foldout, content, null); }

		/// <summary>
		/// Draws nothing, unlike Unity, which paints a progress bar.
		/// </summary>
		public static void ProgressBar(Rect position, float value, string text) {}
	}

	public class EditorGUILayout
	{
		public static void LabelField(string label, params GUILayoutOption[] options) { ControlInput.Label(label); }
		public static void LabelField(string label, string label2, params GUILayoutOption[] options) { ControlInput.Label(label); }

		/// <summary>
		/// HelpBox, Separator and Space do nothing here; Unity draws the message box, a separator
		/// and a small gap.
		/// </summary>
		public static void HelpBox(string message, MessageType type) {}
		public static void Separator() {}
		public static void Space() {}

		public static bool Toggle(string label, bool value, params GUILayoutOption[] options) { return ControlInput.Toggle(value, label, null); }
		public static bool Foldout(bool foldout, string content) { return ControlInput.Toggle(foldout, content, null); }

		public static float FloatField(string label, float value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static int IntField(int value, params GUILayoutOption[] options) { return ControlInput.Field(null, value); }
		public static int IntField(string label, int value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static string TextField(string label, string text, params GUILayoutOption[] options) { return ControlInput.Field(label, text); }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return ControlInput.Field(null, text); }

		public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return ControlInput.Slider(label, value, leftValue, rightValue); }
		public static int IntSlider(string label, int value, int leftValue, int rightValue, params GUILayoutOption[] options) { return Mathf.RoundToInt(ControlInput.Slider(label, value, leftValue, rightValue)); }

		public static Color ColorField(Color value, params GUILayoutOption[] options) { return ControlInput.Field(null, value); }
		public static Color ColorField(string label, Color value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static Vector2 Vector2Field(string label, Vector2 value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static Vector3 Vector3Field(string label, Vector3 value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static Vector4 Vector4Field(string label, Vector4 value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static Rect RectField(string label, Rect value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		public static Bounds BoundsField(string label, Bounds value, params GUILayoutOption[] options) { return ControlInput.Field(label, value); }
		/// <summary>
		/// Returns the curve unchanged with no way to set it; Unity shows a curve editor field.
		/// </summary>
		public static AnimationCurve CurveField(string label, AnimationCurve value, params GUILayoutOption[] options) { ControlInput.lastLabel = null; return value; }

		public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options) { return (Enum)ControlInput.Field(null, selected, selected.GetType()); }
		public static Enum EnumPopup(string label, Enum selected, params GUILayoutOption[] options) { return (Enum)ControlInput.Field(label, selected, selected.GetType()); }

		public static UnityEngine.Object ObjectField(UnityEngine.Object obj, Type objType, params GUILayoutOption[] options) { return (UnityEngine.Object)ControlInput.Field(null, obj, objType); }
		public static UnityEngine.Object ObjectField(UnityEngine.Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) { return (UnityEngine.Object)ControlInput.Field(null, obj, objType); }
		public static UnityEngine.Object ObjectField(string label, UnityEngine.Object obj, Type objType, params GUILayoutOption[] options) { return (UnityEngine.Object)ControlInput.Field(label, obj, objType); }

		/// <summary>
		/// Layout groups do nothing, and BeginScrollView hands back its position unchanged, where
		/// Unity scrolls.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) {}
		public static void EndHorizontal() {}
		public static void BeginVertical(params GUILayoutOption[] options) {}
		public static void EndVertical() {}
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() {}
	}

	public class EditorGUIUtility
	{
		static Texture2D s_White;

		/// <summary>
		/// Always false; Unity gives true under the dark Pro skin.
		/// </summary>
		public static bool isProSkin { get { return false; } }

		public static Texture2D whiteTexture
		{
			get
			{
				if (s_White == null)
				{
					s_White = new Texture2D(4, 4);
					for (int y = 0; y < 4; y++) for (int x = 0; x < 4; x++) s_White.SetPixel(x, y, Color.white);
					s_White.Apply();
				}
				return s_White;
			}
		}

		public static void LookLikeControls() {}
		public static void LookLikeInspector() {}
		/// <summary>
		/// PingObject and AddCursorRect do nothing; Unity highlights the object and sets the mouse
		/// cursor over the rect.
		/// </summary>
		public static void PingObject(UnityEngine.Object obj) {}
		public static void AddCursorRect(Rect position, MouseCursor mouse) {}
	}

	public class EditorStyles
	{
		static GUIStyle s_MiniButtonMid;

		public static GUIStyle miniButtonMid { get { if (s_MiniButtonMid == null) s_MiniButtonMid = GUIStyle.Named("minibuttonmid", 2, 0); return s_MiniButtonMid; } }
	}
}
