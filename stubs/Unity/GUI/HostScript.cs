// Stand-in hook for the editor host (not Unity API): the scripted input (press / set / answer / file) that Unity's GUI would get from the user.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace UnityEditor
{
	public static class HostScript
	{
		public static HashSet<string> Presses = new HashSet<string>();
		public static Dictionary<string, string> Sets = new Dictionary<string, string>();
		public static Queue<string> Answers = new Queue<string>();
		public static Queue<string> Files = new Queue<string>();

		static HashSet<string> s_UsedSets = new HashSet<string>();

		static Dictionary<string, int> s_Drawn = new Dictionary<string, int>();

		// A press is one click: the first control with that text or tooltip takes it. "NAME#N" is the N-th control
		// drawn with that name in the frame (controls that share a name, such as two buttons with one icon).
		public static bool Pressed(string text, string tooltip)
		{
			if (!GUI.enabled) return false;
			return Take(text) || Take(tooltip);
		}

		static bool Take(string name)
		{
			if (string.IsNullOrEmpty(name)) return false;
			if (Presses.Remove(name)) return true;
			int n;
			s_Drawn.TryGetValue(name, out n);
			s_Drawn[name] = ++n;
			return Presses.Remove(name + "#" + n);
		}

		// A set holds for the whole frame (the field may be drawn for several events); EndFrame drops it.
		public static bool TryGetSet(string label, out string value)
		{
			value = null;
			if (!GUI.enabled || string.IsNullOrEmpty(label) || !Sets.TryGetValue(label, out value)) return false;
			s_UsedSets.Add(label);
			return true;
		}

		// The scene view's GUI windows take an input event before the rest of its GUI (see ControlInput.Window).
		public static void ForgetWindows() { ControlInput.ForgetWindows(); }
		public static void RunWindowsFirst() { ControlInput.RunWindowsFirst(); }

		// The control a scripted set holds (see ControlInput.Field); a frame that sets nothing lets it go.
		internal static int heldControl;

		// A press or set that no control took in the frame after it was given is dropped, so it cannot act on a later one.
		public static void EndFrame()
		{
			if (s_UsedSets.Count == 0 && heldControl != 0)
			{
				if (GUIUtility.hotControl == heldControl) GUIUtility.hotControl = 0;
				heldControl = 0;
			}
			foreach (string label in Presses) Console.WriteLine("press " + label + ": no control took it; dropped");
			Presses.Clear();
			foreach (string label in Sets.Keys) if (!s_UsedSets.Contains(label)) Console.WriteLine("set " + label + ": no control took it; dropped");
			Sets.Clear();
			s_UsedSets.Clear();
			s_Drawn.Clear();
		}

		static float[] Floats(string text, int count, float[] current)
		{
			string[] parts = text.Trim().Trim('(', ')').Split(',');
			float[] r = (float[])current.Clone();
			for (int i = 0; i < count && i < parts.Length; i++)
				if (parts[i].Trim().Length > 0) r[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
			return r;
		}

		public static object Parse(string text, Type type, object current)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			text = text ?? "";
			try
			{
				if (type == typeof(string)) return text;
				if (type == typeof(int)) return (int)Math.Round(double.Parse(text, ci));
				if (type == typeof(float)) return float.Parse(text, ci);
				if (type == typeof(double)) return double.Parse(text, ci);
				if (type == typeof(bool))
				{
					string t = text.Trim().ToLowerInvariant();
					return t == "true" || t == "1" || t == "yes" || t == "on";
				}
				if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
				if (type == typeof(Vector2))
				{
					Vector2 c = current is Vector2 ? (Vector2)current : Vector2.zero;
					float[] f = Floats(text, 2, new float[] { c.x, c.y });
					return new Vector2(f[0], f[1]);
				}
				if (type == typeof(Vector3))
				{
					Vector3 c = current is Vector3 ? (Vector3)current : Vector3.zero;
					float[] f = Floats(text, 3, new float[] { c.x, c.y, c.z });
					return new Vector3(f[0], f[1], f[2]);
				}
				if (type == typeof(Vector4))
				{
					Vector4 c = current is Vector4 ? (Vector4)current : Vector4.zero;
					float[] f = Floats(text, 4, new float[] { c.x, c.y, c.z, c.w });
					return new Vector4(f[0], f[1], f[2], f[3]);
				}
				if (type == typeof(Color))
				{
					Color c = current is Color ? (Color)current : Color.white;
					float[] f = Floats(text, 4, new float[] { c.r, c.g, c.b, c.a });
					return new Color(f[0], f[1], f[2], f[3]);
				}
				if (type == typeof(Rect))
				{
					Rect c = current is Rect ? (Rect)current : new Rect(0, 0, 0, 0);
					float[] f = Floats(text, 4, new float[] { c.x, c.y, c.width, c.height });
					return new Rect(f[0], f[1], f[2], f[3]);
				}
				// Rotations are given as Euler angles "x,y,z" (Unity's order), or as the four quaternion numbers.
				if (type == typeof(Quaternion))
				{
					Quaternion c = current is Quaternion ? (Quaternion)current : Quaternion.identity;
					if (text.Split(',').Length >= 4)
					{
						float[] q = Floats(text, 4, new float[] { c.x, c.y, c.z, c.w });
						return new Quaternion(q[0], q[1], q[2], q[3]);
					}
					Vector3 e = c.eulerAngles;
					float[] f = Floats(text, 3, new float[] { e.x, e.y, e.z });
					return Quaternion.Euler(f[0], f[1], f[2]);
				}
				// Bounds as "cx,cy,cz,sx,sy,sz" (centre and size).
				if (type == typeof(Bounds))
				{
					Bounds c = current is Bounds ? (Bounds)current : new Bounds(Vector3.zero, Vector3.zero);
					float[] f = Floats(text, 6, new float[] { c.center.x, c.center.y, c.center.z, c.size.x, c.size.y, c.size.z });
					return new Bounds(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]));
				}
				if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return FindObject(text.Trim(), type);
				return Convert.ChangeType(text, type, ci);
			}
			catch (FormatException) { return current; }
			catch (ArgumentException) { return current; }
			catch (OverflowException) { return current; }
		}

		// An asset by path (as given, or under Assets/), else a scene GameObject by name (or its component of that type).
		static UnityEngine.Object FindObject(string text, Type type)
		{
			if (text.Length == 0 || text == "null" || text == "None") return null;
			UnityEngine.Object asset = AssetDatabase.LoadAssetAtPath(text, type);
			if (asset == null && !text.StartsWith("Assets/")) asset = AssetDatabase.LoadAssetAtPath("Assets/" + text, type);
			if (asset != null) return asset;
			foreach (GameObject go in HostScene.All)
			{
				if (go == null || go.name != text) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) return go;
				if (typeof(Component).IsAssignableFrom(type))
				{
					Component c = go.GetComponent(type);
					if (c != null) return c;
				}
			}
			return null;
		}
	}
}
