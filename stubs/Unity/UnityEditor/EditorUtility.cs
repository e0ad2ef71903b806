// Stand-in for Unity's UnityEditor.EditorUtility and Help; dialogs and file panels answer from HostScript (the host, Unity, cannot run here).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityEditor
{
	public static class EditorUtility
	{
		public static HashSet<Object> dirty = new HashSet<Object>();
		public static string lastDialog;

		static string NextAnswer(string title, string message)
		{
			lastDialog = title + ": " + message;
			System.Console.WriteLine("Dialog: " + lastDialog);
			return HostScript.Answers.Count > 0 ? HostScript.Answers.Dequeue() : null;
		}

		public static bool DisplayDialog(string title, string message, string ok) { return DisplayDialog(title, message, ok, ""); }
		public static bool DisplayDialog(string title, string message, string ok, string cancel)
		{
			string a = NextAnswer(title, message);
			if (string.IsNullOrEmpty(cancel)) return true;
			return a == "yes";
		}

		public static int DisplayDialogComplex(string title, string message, string ok, string cancel, string alt)
		{
			string a = NextAnswer(title, message);
			if (a == "yes") return 0;
			if (a == "alt") return 2;
			return 1;
		}

		static string NextFile()
		{
			return HostScript.Files.Count > 0 ? HostScript.Files.Dequeue() : null;
		}

		static string WithExtension(string path, string extension)
		{
			if (!string.IsNullOrEmpty(extension) && Path.GetExtension(path) == "") path += "." + extension.TrimStart('.');
			return path;
		}

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			string f = NextFile();
			if (f == null) return "";
			return Path.GetFullPath(WithExtension(f, extension)).Replace('\\', '/');
		}

		public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message)
		{
			string f = NextFile();
			if (f == null) return "";
			f = WithExtension(f, extension).Replace('\\', '/');
			if (Path.IsPathRooted(f))
			{
				string root = Directory.GetCurrentDirectory().Replace('\\', '/').TrimEnd('/') + "/";
				if (f.StartsWith(root)) f = f.Substring(root.Length);
			}
			if (!f.StartsWith("Assets/")) f = "Assets/" + f;
			return f;
		}

		public static string OpenFilePanel(string title, string directory, string extension)
		{
			string f = NextFile();
			if (f == null) return "";
			return Path.GetFullPath(f).Replace('\\', '/');
		}

		/// <summary>
		/// Nothing is shown; Unity displays a progress bar until ClearProgressBar is called.
		/// </summary>
		public static void DisplayProgressBar(string title, string info, float progress) { }
		public static void ClearProgressBar() { }

		public static void SetDirty(Object target) { if (target != null) dirty.Add(target); }

		public static bool IsPersistent(Object target) { return AssetDatabase.Contains(target); }

		public static Object[] CollectDeepHierarchy(Object[] roots)
		{
			List<Object> result = new List<Object>();
			HashSet<Object> seen = new HashSet<Object>();
			foreach (Object o in roots)
			{
				if (o == null) continue;
				GameObject go = o as GameObject;
				if (go == null && o is Component) go = ((Component)o).gameObject;
				if (go == null) { if (seen.Add(o)) result.Add(o); continue; }
				Collect(go, result, seen);
			}
			return result.ToArray();
		}

		static void Collect(GameObject go, List<Object> result, HashSet<Object> seen)
		{
			if (!seen.Add(go)) return;
			result.Add(go);
			foreach (Component c in go.GetComponents<Component>()) if (seen.Add(c)) result.Add(c);
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i).gameObject, result, seen);
		}

		public static string FormatBytes(int bytes) { return FormatBytes((long)bytes); }
		public static string FormatBytes(long bytes)
		{
			if (bytes < 1024) return bytes + " B";
			double v = bytes / 1024.0;
			string[] units = { "KB", "MB", "GB", "TB" };
			int u = 0;
			while (v >= 1024 && u < units.Length - 1) { v /= 1024; u++; }
			return v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " " + units[u];
		}
	}

	// No browser here: opening a page does nothing.
	public static class Help
	{
		public static void BrowseURL(string url) { }
	}
}
