// Stand-in for Unity's UnityEditor.AssetDatabase over the folder Assets/ under the current directory (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	public enum ImportAssetOptions { Default = 0, ForceUpdate = 1 }

	// Unity's asset object for a file it imports as nothing more specific (here: a .prefab, which the stand-in cannot read).
	public class DefaultAsset : Object { }

	public static class AssetDatabase
	{
		static readonly Dictionary<string, Object> byPath = new Dictionary<string, Object>();
		static readonly Dictionary<Object, string> pathOf = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, DateTime> stamp = new Dictionary<string, DateTime>();

		static string Root { get { return Directory.GetCurrentDirectory().Replace('\\', '/').TrimEnd('/') + "/"; } }

		internal static string Normalize(string path)
		{
			if (string.IsNullOrEmpty(path)) return path;
			string p = path.Replace('\\', '/');
			while (p.Contains("//")) p = p.Replace("//", "/");
			if (Path.IsPathRooted(p))
			{
				string full = Path.GetFullPath(p).Replace('\\', '/');
				if (full.StartsWith(Root)) p = full.Substring(Root.Length);
			}
			if (p.StartsWith("./")) p = p.Substring(2);
			return p;
		}

		static string FullPath(string path) { return Path.Combine(Root, path); }

		static bool IsImage(string path)
		{
			string e = Path.GetExtension(path).ToLowerInvariant();
			return e == ".png" || e == ".jpg" || e == ".jpeg";
		}

		static void Register(string path, Object obj)
		{
			Object old;
			if (byPath.TryGetValue(path, out old)) pathOf.Remove(old);
			string oldPath;
			if (pathOf.TryGetValue(obj, out oldPath)) byPath.Remove(oldPath);
			byPath[path] = obj;
			pathOf[obj] = path;
			stamp[path] = File.Exists(FullPath(path)) ? File.GetLastWriteTimeUtc(FullPath(path)) : DateTime.MinValue;
		}

		static void Forget(string path)
		{
			Object o;
			if (byPath.TryGetValue(path, out o)) { pathOf.Remove(o); byPath.Remove(path); }
			stamp.Remove(path);
		}

		public static void CreateAsset(Object asset, string path)
		{
			path = Normalize(path);
			string existing;
			if (pathOf.TryGetValue(asset, out existing) && existing != path)
			{
				Debug.LogError("Couldn't create asset file because the object is already an asset: " + existing);
				return;
			}
			asset.name = Path.GetFileNameWithoutExtension(path);
			// Missing folders are created here, while Unity's CreateAsset fails when the folder
			// does not exist.
			Directory.CreateDirectory(Path.GetDirectoryName(FullPath(path)));
			Register(path, asset);
			Write(path, asset);
		}

		static void Write(string path, Object asset)
		{
			string full = FullPath(path);
			if (asset is Texture2D && IsImage(path)) File.WriteAllBytes(full, ((Texture2D)asset).EncodeToPNG());
			else File.WriteAllText(full, AssetSerializer.Save(asset));
			stamp[path] = File.GetLastWriteTimeUtc(full);
		}

		public static void SaveAssets()
		{
			foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(byPath))
			{
				if (kv.Value == null || IsImage(kv.Key) || kv.Value is DefaultAsset) continue;
				string full = FullPath(kv.Key);
				if (!Directory.Exists(Path.GetDirectoryName(full))) continue;
				string text = AssetSerializer.Save(kv.Value);
				if (!File.Exists(full) || File.ReadAllText(full) != text)
				{
					File.WriteAllText(full, text);
					stamp[kv.Key] = File.GetLastWriteTimeUtc(full);
				}
			}
			EditorUtility.dirty.Clear();
		}

		public static bool Contains(Object obj) { return obj != null && pathOf.ContainsKey(obj); }

		public static string GetAssetPath(Object assetObject)
		{
			string p;
			return assetObject != null && pathOf.TryGetValue(assetObject, out p) ? p : "";
		}

		public static Object LoadAssetAtPath(string assetPath, Type type)
		{
			string path = Normalize(assetPath);
			if (string.IsNullOrEmpty(path)) return null;
			Object o;
			if (!byPath.TryGetValue(path, out o) || o == null) o = Load(path);
			return o != null && type.IsInstanceOfType(o) ? o : null;
		}

		static Object Load(string path)
		{
			string full = FullPath(path);
			if (!File.Exists(full)) return null;
			if (IsImage(path))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.name = Path.GetFileNameWithoutExtension(path);
				if (!tex.LoadImage(File.ReadAllBytes(full))) return null;
				Register(path, tex);
				return tex;
			}
			string ext = Path.GetExtension(path).ToLowerInvariant();
			// A prefab loads as an empty DefaultAsset here, while Unity gives the prefab's root
			// GameObject.
			if (ext == ".prefab")
			{
				DefaultAsset file = new DefaultAsset();
				file.name = Path.GetFileNameWithoutExtension(path);
				Register(path, file);
				return file;
			}
			// Any other file type gives null, while Unity imports many more, such as text files
			// and models.
			if (ext != ".asset" && ext != ".mat") return null;
			return AssetSerializer.Load(File.ReadAllText(full), null, o => Register(path, o));
		}

		// Loads the file again into the object already in memory (or loads it the first time).
		static void Reload(string path)
		{
			Object o;
			if (!byPath.TryGetValue(path, out o) || o == null) { Load(path); return; }
			string full = FullPath(path);
			if (!File.Exists(full)) return;
			if (o is Texture2D && IsImage(path)) ((Texture2D)o).LoadImage(File.ReadAllBytes(full));
			else if (!(o is DefaultAsset)) AssetSerializer.Load(File.ReadAllText(full), o, null);
			stamp[path] = File.GetLastWriteTimeUtc(full);
		}

		public static void ImportAsset(string path) { ImportAsset(path, ImportAssetOptions.Default); }
		public static void ImportAsset(string path, ImportAssetOptions options)
		{
			path = Normalize(path);
			if (!File.Exists(FullPath(path))) { Forget(path); return; }
			Object o;
			DateTime t = File.GetLastWriteTimeUtc(FullPath(path));
			if (!byPath.TryGetValue(path, out o) || o == null) Load(path);
			else if (IsImage(path) || (options & ImportAssetOptions.ForceUpdate) != 0 || stamp[path] != t) Reload(path);
		}

		public static void Refresh() { Refresh(ImportAssetOptions.Default); }
		public static void Refresh(ImportAssetOptions options)
		{
			// Only paths already loaded are checked again, so a new file under Assets/ is not
			// picked up until something asks for it, unlike Unity's Refresh.
			foreach (string path in new List<string>(byPath.Keys))
			{
				string full = FullPath(path);
				if (!File.Exists(full)) { Forget(path); continue; }
				DateTime t = File.GetLastWriteTimeUtc(full);
				DateTime s;
				if (!stamp.TryGetValue(path, out s) || s != t)
				{
					Reload(path);
						}
			}
		}

		public static bool DeleteAsset(string path)
		{
			path = Normalize(path);
			string full = FullPath(path);
			bool found = byPath.ContainsKey(path) || File.Exists(full) || Directory.Exists(full);
			if (File.Exists(full)) File.Delete(full);
			else if (Directory.Exists(full)) Directory.Delete(full, true);
			if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
			foreach (string p in new List<string>(byPath.Keys)) if (p == path || p.StartsWith(path + "/")) Forget(p);
			return found;
		}

		// A .unitypackage is a gzipped tar holding one folder per asset with its project path in
		// "pathname" and its bytes in "asset"; each asset is written into the project.
		public static void ImportPackage(string packagePath, bool interactive)
		{
			// The interactive flag is ignored, so no import dialog shows as it would in Unity, and
			// entries other than pathname and asset, such as asset.meta, are skipped.
			Dictionary<string, string> names = new Dictionary<string, string>();
			Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
			using (FileStream fs = File.OpenRead(packagePath))
			using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
			using (TarReader reader = new TarReader(gz))
			{
				TarEntry entry;
				while ((entry = reader.GetNextEntry()) != null)
				{
					if (entry.DataStream == null) continue;
					string name = entry.Name.Replace('\\', '/');
					if (name.StartsWith("./")) name = name.Substring(2);
					int slash = name.IndexOf('/');
					if (slash < 0) continue;
					string folder = name.Substring(0, slash), file = name.Substring(slash + 1);
					MemoryStream ms = new MemoryStream();
					entry.DataStream.CopyTo(ms);
					if (file == "pathname") names[folder] = Encoding.UTF8.GetString(ms.ToArray()).Split('\n')[0].Trim();
					else if (file == "asset") data[folder] = ms.ToArray();
				}
			}
			foreach (KeyValuePair<string, string> kv in names)
			{
				string path = Normalize(kv.Value);
				string full = FullPath(path);
				byte[] bytes;
				if (data.TryGetValue(kv.Key, out bytes))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(full));
					File.WriteAllBytes(full, bytes);
					if (byPath.ContainsKey(path)) Reload(path);
				}
				else Directory.CreateDirectory(full);
			}
			Refresh();
		}
	}
}
