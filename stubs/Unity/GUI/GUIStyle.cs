// Stand-in for Unity's GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset and GUILayoutOption (the host, Unity, cannot run here).
using System;

namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() {}
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;

		internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
	}

	/// <summary>
	/// Holds only part of Unity's GUIStyle: there is no font, no focused state and no on-state
	/// except onHover, and nothing here measures or draws, unlike Unity's CalcSize and Draw.
	/// </summary>
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap, stretchWidth;
		public float fixedHeight;

		public GUIStyle() {}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
			onHover = other.onHover.Copy();
			border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy();
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
			stretchWidth = other.stretchWidth; fixedHeight = other.fixedHeight;
		}


		internal static GUIStyle Named(string name, int pad, int margin)
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			s.padding = new RectOffset(pad, pad, pad, pad);
			s.margin = new RectOffset(margin, margin, margin, margin);
			return s;
		}
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box = GUIStyle.Named("box", 4, 4);
	}

	// Layout does nothing here, so an option keeps nothing.
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}
}
