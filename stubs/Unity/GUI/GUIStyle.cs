// Stand-in for Unity's GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset and GUILayoutOption (the host, Unity, cannot run here).
using System;

namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() {}
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;

		internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap, richText, stretchWidth, stretchHeight;
		public float fixedWidth, fixedHeight;
		public TextClipping clipping;
		public ImagePosition imagePosition;

		public GUIStyle() {}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
			onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
			border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
			stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
			clipping = other.clipping; imagePosition = other.imagePosition;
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


		public GUIContent() {}
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box = GUIStyle.Named("box", 4, 4), button = GUIStyle.Named("button", 4, 4), label = GUIStyle.Named("label", 2, 4);
		public GUIStyle textField = GUIStyle.Named("textfield", 3, 4), textArea = GUIStyle.Named("textarea", 3, 4), toggle = GUIStyle.Named("toggle", 3, 4);
		public GUIStyle window = GUIStyle.Named("window", 8, 0), horizontalSlider = GUIStyle.Named("horizontalslider", 0, 4);
		public GUIStyle horizontalSliderThumb = GUIStyle.Named("horizontalsliderthumb", 0, 0), verticalSlider = GUIStyle.Named("verticalslider", 0, 4);
		public GUIStyle verticalSliderThumb = GUIStyle.Named("verticalsliderthumb", 0, 0), scrollView = GUIStyle.Named("scrollview", 0, 0);
		public GUIStyle horizontalScrollbar = GUIStyle.Named("horizontalscrollbar", 0, 4), verticalScrollbar = GUIStyle.Named("verticalscrollbar", 0, 4);
	}

	public sealed class GUILayoutOption
	{
		internal enum Kind { Width, Height, MinWidth, MaxWidth, MinHeight, MaxHeight, ExpandWidth, ExpandHeight }
		internal Kind kind;
		internal float value;

		internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
	}
}
