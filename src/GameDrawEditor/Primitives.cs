using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameDrawEditor
{
	/// <summary>
	/// The primitives palette and its library. The palette lists the editor's own primitives, then the
	/// library entries saved by AddToPrimitives (one folder each under <install folder>/Primitives,
	/// holding the mesh, its materials and its icon).
	/// </summary>
	public static class Primitives
	{
		public static int rowCount = 3;
		public static float scale = 1f;
		public static bool withParent;

		static readonly PrimitiveType[] builtIn = { PrimitiveType.Cube, PrimitiveType.Sphere, PrimitiveType.Capsule, PrimitiveType.Cylinder, PrimitiveType.Plane, PrimitiveType.Quad };

		class Entry
		{
			public string name;
			public Mesh mesh;
			public Material[] materials;
			public Texture2D icon;
		}

		/// <summary>
		/// Read from disk on first use, so entries saved in an earlier session are listed too.
		/// </summary>
		static List<Entry> library;

		static string LibraryPath { get { return GUIHelper.GetGameDrawPath() + "/Primitives"; } }

		public static void drawInspector(int width)
		{
			if (library == null)
				LoadLibrary();

			int columns = Mathf.Max(1, rowCount);
			// A width of 0 or less falls back to the screen width; 300 across 3 columns gives
			// 92-point buttons, never under 20.
			float size = Mathf.Max(20f, (width > 0 ? width : Screen.width) / columns - 8f);
			int count = builtIn.Length + library.Count;
			int clicked = -1;
			for (int i = 0; i < count; i++)
			{
				if (i % columns == 0)
					GUILayout.BeginHorizontal();

				GUIContent content;
				if (i < builtIn.Length)
					content = new GUIContent(builtIn[i].ToString(), null, builtIn[i].ToString());
				else
				{
					Entry e = library[i - builtIn.Length];
					content = new GUIContent("", e.icon, e.name);
				}
				if (GUILayout.Button(content, GUILayout.Width(size), GUILayout.Height(size)))
					clicked = i;

				// Closes the last row too when it is short.
				if (i % columns == columns - 1 || i == count - 1)
					GUILayout.EndHorizontal();
			}

			// Created after the loop, once every horizontal group is closed.
			if (clicked >= 0)
				Create(clicked);
		}

		/// <summary>
		/// Fills the selected MeshFilter when it has no mesh; otherwise creates a new object at the palette
		/// scale, under a parent when withParent is set, and selects it.
		/// </summary>
		static void Create(int index)
		{
			// Indices past the built-in primitives address library entries.
			Entry entry = index < builtIn.Length ? null : library[index - builtIn.Length];
			string name = entry != null ? entry.name : builtIn[index].ToString();

			GameObject active = Selection.activeGameObject;
			MeshFilter empty = active != null ? active.GetComponent<MeshFilter>() : null;
			if (empty != null && empty.sharedMesh == null)
			{
				Undo.RegisterSceneUndo("Add " + name + " mesh");
				Material[] mats;
				if (entry != null)
				{
					empty.sharedMesh = CopyMesh(entry);
					mats = entry.materials;
				}
				else
				{
					// A throwaway primitive, made only to take its mesh and materials.
					GameObject temp = GameObject.CreatePrimitive(builtIn[index]);
					empty.sharedMesh = temp.GetComponent<MeshFilter>().sharedMesh;
					mats = temp.GetComponent<MeshRenderer>().sharedMaterials;
					Object.DestroyImmediate(temp);
				}
				MeshRenderer rend = active.GetComponent<MeshRenderer>();
				if (rend == null)
					rend = active.AddComponent<MeshRenderer>();
				// Materials the object already has are kept.
				if (rend.sharedMaterials.Length == 0 || rend.sharedMaterial == null)
					rend.sharedMaterials = mats;
				return;
			}

			Undo.RegisterSceneUndo("Create " + name);
			GameObject go;
			if (entry != null)
			{
				go = new GameObject(name);
				// A copy, so scene edits never reach the library's mesh asset; the collider shares
				// it.
				Mesh mesh = CopyMesh(entry);
				go.AddComponent<MeshFilter>().sharedMesh = mesh;
				go.AddComponent<MeshRenderer>().sharedMaterials = entry.materials;
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			}
			else
				go = GameObject.CreatePrimitive(builtIn[index]);

			go.transform.localScale = Vector3.one * scale;
			if (withParent)
			{
				GameObject parent = new GameObject(name + " Parent");
				go.transform.parent = parent.transform;
			}
			Selection.activeGameObject = go;
		}

		static Mesh CopyMesh(Entry entry)
		{
			Mesh mesh = (Mesh)Object.Instantiate(entry.mesh);
			mesh.name = entry.name;
			return mesh;
		}

		public static void AddToPrimitives(Mesh mesh, Material[] materials, Texture2D icon, string name)
		{
			if (library == null)
				LoadLibrary();

			string folder = LibraryPath + "/" + name;
			Entry entry = new Entry();
			entry.name = name;
			entry.mesh = mesh;
			AssetDatabase.CreateAsset(entry.mesh, folder + "/" + name + ".asset");

			List<Material> saved = new List<Material>();
			foreach (Material m in materials)
			{
				if (m == null)
					continue;
				Material copy = new Material(m);
				// Materials are numbered name_0, name_1 in order with nulls skipped, as
				// LoadLibrary stops at the first missing number.
				AssetDatabase.CreateAsset(copy, folder + "/" + name + "_" + saved.Count + ".mat");
				saved.Add(copy);
			}
			entry.materials = saved.ToArray();

			entry.icon = (Texture2D)Object.Instantiate(icon);
			AssetDatabase.CreateAsset(entry.icon, folder + "/" + name + ".png");

			AssetDatabase.SaveAssets();
			// Added in memory as well, so the palette shows it without reloading.
			library.Add(entry);
		}

		static void LoadLibrary()
		{
			library = new List<Entry>();
			string root = LibraryPath;
			if (!Directory.Exists(root))
				return;
			string[] folders = Directory.GetDirectories(root);
			// Ordinal sort, so the palette order does not vary with the file system.
			Array.Sort(folders, StringComparer.Ordinal);
			foreach (string dir in folders)
			{
				string name = Path.GetFileName(dir);
				string folder = root + "/" + name;
				Entry entry = new Entry();
				entry.name = name;
				entry.mesh = AssetDatabase.LoadAssetAtPath(folder + "/" + name + ".asset", typeof(Mesh)) as Mesh;
				List<Material> mats = new List<Material>();
				Material m;
				while ((m = AssetDatabase.LoadAssetAtPath(folder + "/" + name + "_" + mats.Count + ".mat", typeof(Material)) as Material) != null)
					mats.Add(m);
				entry.materials = mats.ToArray();
				entry.icon = AssetDatabase.LoadAssetAtPath(folder + "/" + name + ".png", typeof(Texture2D)) as Texture2D;
				library.Add(entry);
			}
		}
	}
}
