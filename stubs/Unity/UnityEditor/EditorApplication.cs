// Stand-in for Unity's UnityEditor.EditorApplication and EditorPrefs (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEditor
{
	public static class EditorApplication
	{
		public delegate void CallbackFunction();

		public static CallbackFunction update;
		public static CallbackFunction modifierKeysChanged;
		public static CallbackFunction playmodeStateChanged;
		// Not public, as in Unity: callers reach it by reflection (NonPublic | Static); Undo calls it.
		internal static CallbackFunction undoRedoPerformed = null;

		public static bool isPlaying;
		public static bool isCompiling;
		/// <summary>
		/// Only isPlaying here; Unity's is also true while play mode is being entered.
		/// </summary>
		public static bool isPlayingOrWillChangePlaymode { get { return isPlaying; } }
	}

	public static class EditorPrefs
	{
		static Dictionary<string, string> prefs;
		/// <summary>
		/// Stored per project under Library, unlike Unity, whose EditorPrefs all projects of a user
		/// share.
		/// </summary>
		static string FilePath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Library", "EditorPrefs.txt"); } }

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, string>();
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int i = line.IndexOf('=');
						if (i > 0) prefs[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				}
				return prefs;
			}
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Prefs) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}

		static void Set(string key, string value) { Prefs[key] = value; Save(); }

		public static void SetBool(string key, bool value) { Set(key, value ? "1" : "0"); }

		public static bool GetBool(string key, bool defaultValue)
		{
			string v;
			return Prefs.TryGetValue(key, out v) ? v == "1" : defaultValue;
		}
	}
}
