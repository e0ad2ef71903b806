using UnityEditor;

namespace GameDrawEditor
{
	/// <summary>
	/// The paint options window of paint mode; its body is DrawPad.DrawWindowGUI.
	/// </summary>
	public class PainterWindow : EditorWindow
	{
		static PainterWindow window;

		public static void Init()
		{
			window = (PainterWindow)EditorWindow.GetWindow(typeof(PainterWindow));
			window.title = "Painter";
			window.Show();
		}

		public static void CloseWindow()
		{
			if (window != null) window.Close();
			window = null;
		}

		void OnGUI()
		{
			DrawPad.DrawWindowGUI();
		}
	}
}
