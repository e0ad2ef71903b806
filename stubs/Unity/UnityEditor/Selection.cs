// Stand-in for Unity's UnityEditor.Selection, Undo, DragAndDrop and Tools (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	/// <summary>
	/// Keeps the selection, undo snapshots, drag data and current tool in static fields with no
	/// editor behind them; SelectionMode holds only Deep here, unlike Unity's, which also has
	/// TopLevel, Assets and others.
	/// </summary>
	[Flags]
	public enum SelectionMode { Deep = 2 }

	public static class Selection
	{
		static Object[] selected = new Object[0];
		static Object active;

		/// <summary>
		/// This can only be set in this stub, unlike Unity, where it can also be read.
		/// </summary>
		public static Object activeObject
		{
			set { active = value; selected = value == null ? new Object[0] : new Object[] { value }; }
		}

		public static Object[] objects
		{
			get { return (Object[])selected.Clone(); }
			set
			{
				List<Object> list = new List<Object>();
				if (value != null) foreach (Object o in value) if (o != null) list.Add(o);
				selected = list.ToArray();
				if (active == null || Array.IndexOf(selected, active) < 0) active = selected.Length > 0 ? selected[0] : null;
			}
		}

		public static GameObject activeGameObject
		{
			get { return active as GameObject; }
			set { activeObject = value; }
		}

		public static Transform activeTransform
		{
			get { GameObject go = active as GameObject; return go == null ? null : go.transform; }
			set { activeObject = value == null ? null : value.gameObject; }
		}

		public static GameObject[] gameObjects
		{
			get
			{
				List<GameObject> list = new List<GameObject>();
				foreach (Object o in selected) if (o is GameObject) list.Add((GameObject)o);
				return list.ToArray();
			}
		}

		public static Object[] GetFiltered(Type type, SelectionMode mode)
		{
			List<Object> all = new List<Object>();
			HashSet<Object> seen = new HashSet<Object>();
			foreach (Object o in selected)
			{
				if (o is GameObject && (mode & SelectionMode.Deep) != 0) AddDeep(((GameObject)o).transform, all, seen);
				else if (seen.Add(o)) all.Add(o);
			}
			List<Object> result = new List<Object>();
			foreach (Object o in all)
			{
				if (type.IsInstanceOfType(o)) result.Add(o);
				else if (o is GameObject && typeof(Component).IsAssignableFrom(type))
					foreach (Component c in ((GameObject)o).GetComponents<Component>()) if (type.IsInstanceOfType(c)) result.Add(c);
			}
			return result.ToArray();
		}

		static void AddDeep(Transform t, List<Object> all, HashSet<Object> seen)
		{
			if (seen.Add(t.gameObject)) all.Add(t.gameObject);
			for (int i = 0; i < t.childCount; i++) AddDeep(t.GetChild(i), all, seen);
		}
	}

	// Each step keeps a deep copy of the serialized fields of the objects it names (a scene step: every scene
	// component and the meshes their fields hold). Undo and redo put them back into the same objects.
	public static class Undo
	{
		static readonly List<Dictionary<Object, Dictionary<FieldInfo, object>>> undoSteps = new List<Dictionary<Object, Dictionary<FieldInfo, object>>>();
		static readonly List<Dictionary<Object, Dictionary<FieldInfo, object>>> redoSteps = new List<Dictionary<Object, Dictionary<FieldInfo, object>>>();

		public static void RegisterSceneUndo(string name)
		{
			List<Object> objects = new List<Object>();
			foreach (GameObject go in HostScene.All.ToArray())
				if ((go.hideFlags & HideFlags.DontSave) == 0)
					foreach (Component c in go.GetComponents<Component>())
					{
						objects.Add(c);
						foreach (FieldInfo f in Fields(c))
							if (f.GetValue(c) is Mesh) objects.Add((Mesh)f.GetValue(c));
					}
			RegisterUndo(objects.ToArray(), name);
		}

		/// <summary>
		/// The name is ignored here; Unity shows it as the undo step's label in the Edit menu.
		/// </summary>
		public static void RegisterUndo(Object[] objectsToUndo, string name)
		{
			undoSteps.Add(Record(objectsToUndo));
			redoSteps.Clear();
		}

		public static void PerformUndo() { Perform(undoSteps, redoSteps); }
		public static void PerformRedo() { Perform(redoSteps, undoSteps); }

		// With nothing recorded, nothing happens; else the current state goes to the other list first.
		static void Perform(List<Dictionary<Object, Dictionary<FieldInfo, object>>> from, List<Dictionary<Object, Dictionary<FieldInfo, object>>> to)
		{
			if (from.Count == 0) return;
			Dictionary<Object, Dictionary<FieldInfo, object>> step = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			to.Add(Record(step.Keys));
			foreach (KeyValuePair<Object, Dictionary<FieldInfo, object>> kv in step)
				foreach (KeyValuePair<FieldInfo, object> field in kv.Value) field.Key.SetValue(kv.Key, field.Value);
			if (EditorApplication.undoRedoPerformed != null) EditorApplication.undoRedoPerformed();
		}

		static Dictionary<Object, Dictionary<FieldInfo, object>> Record(IEnumerable<Object> objects)
		{
			Dictionary<Object, Dictionary<FieldInfo, object>> step = new Dictionary<Object, Dictionary<FieldInfo, object>>(ReferenceEqualityComparer.Instance);
			foreach (Object o in objects)
				if (!step.ContainsKey(o))
				{
					step[o] = new Dictionary<FieldInfo, object>();
					foreach (FieldInfo f in Fields(o)) step[o][f] = Cloner.CopyValue(f.GetValue(o), null, 0);
				}
			return step;
		}

		// What Unity serializes, as the asset files have it.
		static IEnumerable<FieldInfo> Fields(Object o)
		{
			foreach (KeyValuePair<string, FieldInfo> kv in AssetSerializer.SerializedFields(o.GetType())) yield return kv.Value;
		}
	}

	public static class DragAndDrop
	{
		public static Object[] objectReferences = new Object[0];
		public static string[] paths = new string[0];
		public static DragAndDropVisualMode visualMode = DragAndDropVisualMode.None;
	}

	public enum DragAndDropVisualMode { None = 0, Copy = 1, Link = 2, Generic = 4, Move = 16, Rejected = 32 }

	public enum Tool { View = 0, Move = 1, Rotate = 2, Scale = 3, None = -1 }

	public static class Tools
	{
		/// <summary>
		/// A plain field that no toolbar changes here, unlike Unity, where it follows the active
		/// tool.
		/// </summary>
		public static Tool current = Tool.Move;
	}
}
