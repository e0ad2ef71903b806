// Stand-in for Unity's UnityEditor.Editor, the editor attributes and the host hook HostEditors (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
	public class Editor : ScriptableObject
	{
		public UnityEngine.Object target;

		public virtual void OnInspectorGUI() { DrawDefaultInspector(); }
		public bool DrawDefaultInspector()
		{
			if (target == null) return false;
			bool changed = false;
			// Draws nothing: each public, non-readonly field takes a value that HostScript holds
			// under its display name or field name; Unity's version draws every serialized field,
			// private SerializeField ones too.
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				string v;
				if (f.IsInitOnly || !HostScript.TryGetSet(ObjectNames(f.Name), out v) && !HostScript.TryGetSet(f.Name, out v)) continue;
				f.SetValue(target, HostScript.Parse(v, f.FieldType, f.GetValue(target)));
				changed = true;
				EditorUtility.SetDirty(target);
			}
			return changed;
		}
		static string ObjectNames(string name)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string n = name.StartsWith("m_") ? name.Substring(2) : name;
			for (int i = 0; i < n.Length; i++)
			{
				char c = n[i];
				if (i == 0) { sb.Append(char.ToUpperInvariant(c)); continue; }
				if (char.IsUpper(c) && !char.IsUpper(n[i - 1])) sb.Append(' ');
				sb.Append(c);
			}
			return sb.ToString();
		}
		public void Repaint() { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class CustomEditor : Attribute
	{
		public Type inspectedType;
		public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class InitializeOnLoadAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class MenuItem : Attribute
	{
		public string menuItem;
		public bool validate;
		public int priority;
		public MenuItem(string itemName) : this(itemName, false) { }
		public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, isValidateFunction ? -1 : 1000) { }
		public MenuItem(string itemName, bool isValidateFunction, int priority)
		{
			menuItem = itemName;
			validate = isValidateFunction;
			this.priority = priority;
		}
	}

	public static class HostEditors
	{
		public static List<EditorWindow> Windows = new List<EditorWindow>();
		public static List<Editor> Editors = new List<Editor>();

		public static Editor OpenEditor(Type editorType, UnityEngine.Object target)
		{
			Editor e = (Editor)Activator.CreateInstance(editorType, true);
			e.target = target;
			Editors.Add(e);
			Invoke(e, "OnEnable");
			return e;
		}

		public static void CloseEditors()
		{
			foreach (Editor e in Editors.ToArray()) Invoke(e, "OnDisable");
			Editors.Clear();
		}

		public static object Invoke(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m != null && m.GetParameters().Length == args.Length) return m.Invoke(o, args);
			}
			return null;
		}
	}
}
