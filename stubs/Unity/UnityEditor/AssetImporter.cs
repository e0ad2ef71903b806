// Stand-in for Unity's UnityEditor.AssetImporter, TextureImporter and AssetPostprocessor; importer settings live in memory per path (the host, Unity, cannot run here).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityEditor
{
	public enum TextureImporterFormat { AutomaticCompressed = -1, Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public enum TextureImporterType { Advanced = 5 }

	public class AssetImporter : Object
	{
		static readonly Dictionary<string, AssetImporter> importers = new Dictionary<string, AssetImporter>();

		public string assetPath;

		public static AssetImporter GetAtPath(string path)
		{
			path = AssetDatabase.Normalize(path);
			if (string.IsNullOrEmpty(path)) return null;
			AssetImporter imp;
			if (importers.TryGetValue(path, out imp)) return imp;
			if (!File.Exists(path) && AssetDatabase.LoadAssetAtPath(path, typeof(Object)) == null) return null;
			string e = Path.GetExtension(path).ToLowerInvariant();
			imp = e == ".png" || e == ".jpg" || e == ".jpeg" ? new TextureImporter() : new AssetImporter();
			imp.assetPath = path;
			imp.name = Path.GetFileNameWithoutExtension(path);
			importers[path] = imp;
			return imp;
		}
	}

	public class TextureImporter : AssetImporter
	{
		public bool isReadable;
		public TextureImporterType textureType;
		public TextureImporterFormat textureFormat = TextureImporterFormat.AutomaticCompressed;
		public int maxTextureSize;
	}

	// The host calls each subclass's static OnPostprocessAllAssets after an import.
	public class AssetPostprocessor
	{
	}
}
