// Stand-in for Unity's GUI enums (EventType, KeyCode, EventModifiers, FontStyle, TextAnchor, ...) (the host, Unity, cannot run here).
using System;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
		DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, DragExited = 15,
		mouseDown = 0, mouseUp = 1, mouseDrag = 3
	}

	[Flags]
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4 }

	public enum KeyCode
	{
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		C = 99, E = 101, I = 105, J = 106, K = 107, L = 108, Q = 113, R = 114, W = 119, Z = 122,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
	}

	/// <summary>
	/// Unity's Italic (2) is missing here.
	/// </summary>
	public enum FontStyle { Normal = 0, Bold = 1, BoldAndItalic = 3 }

	public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }

	public enum ScaleMode { StretchToFill = 0 }

	public enum FocusType { Passive = 2 }
}

namespace UnityEditor
{
	public enum MessageType { Info = 1, Warning = 2 }

	public enum MouseCursor { MoveArrow = 8 }
}
