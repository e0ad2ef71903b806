using System;
using UnityEditor;

namespace GameDrawEditor
{
	public class PainterWindow : EditorWindow
	{
		public static void Init() { throw new NotImplementedException(); }
		public static void CloseWindow() { throw new NotImplementedException(); }
	}
}
