using System.Text.RegularExpressions;
using UnityEditor;

namespace GameDrawEditor
{
	/// <summary>
	/// The window shown when GameDraw is switched on; the warehouse uses its address check.
	/// </summary>
	public class WelcomeScreen : EditorWindow
	{
		public static void Init()
		{
			EditorWindow.GetWindow<WelcomeScreen>("Welcome to GameDraw");
		}

		/// <summary>
		/// name@domain.tld: letters, digits and ._%+- before the @, dotted labels after it, no spaces.
		/// </summary>
		public static bool IsEmail(string email)
		{
			return email != null && Regex.IsMatch(email, @"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$");
		}
	}
}
