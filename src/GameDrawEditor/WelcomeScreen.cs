using System;
using UnityEditor;

namespace GameDrawEditor
{
	public class WelcomeScreen : EditorWindow
	{
		public static void Init() { throw new NotImplementedException(); }
		public static bool IsEmail(string email) { throw new NotImplementedException(); }
	}
}
