// Stand-in for Unity's Application, Time, SystemInfo, TextMesh, AudioClip, AnimationCurve, script attributes, GL, Graphics and StaticBatchingUtility (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Application
	{
		// The project's Assets folder under the current directory, with forward slashes as Unity gives it.
		public static string dataPath { get { return Path.GetFullPath("Assets").Replace('\\', '/'); } }
	}

	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
	}

	public static class SystemInfo
	{
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}

	public sealed class TextMesh : Component { }

	public sealed class AudioClip : Object { }

	public sealed class AnimationCurve { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}

	// Immediate-mode drawing: nothing is drawn here.
	public static class GL
	{
		public const int TRIANGLES = 4, LINES = 1;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Color(Color c) { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void InvalidateState() { }
	}

	public static class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}

	// Plainest static batching: the enabled MeshRenderers under the root are merged into one mesh (in the root's
	// space, each source's vertices once) with one submesh per material, shown by a new static child
	// "Combined Mesh (root: NAME)"; the source renderers are switched off, and a combined child is never batched again.
	public static class StaticBatchingUtility
	{
		static readonly HashSet<GameObject> s_Combined = new HashSet<GameObject>();

		public static void Combine(GameObject staticBatchRoot)
		{
			Combine(staticBatchRoot.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToArray(), staticBatchRoot);
		}

		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
			Matrix4x4 toRoot = staticBatchRoot != null ? staticBatchRoot.transform.worldToLocalMatrix : Matrix4x4.identity;
			List<Material> mats = new List<Material>();
			List<List<int>> groups = new List<List<int>>();
			List<CombineInstance> parts = new List<CombineInstance>();
			List<Renderer> sources = new List<Renderer>();
			int offset = 0;
			foreach (GameObject go in gos.Distinct())
			{
				if (go == null || !go.activeInHierarchy || s_Combined.Contains(go)) continue;
				MeshFilter mf = go.GetComponent<MeshFilter>();
				MeshRenderer r = go.GetComponent<MeshRenderer>();
				if (mf == null || mf.sharedMesh == null || r == null || !r.enabled) continue;
				Mesh mesh = mf.sharedMesh;
				Material[] rm = r.sharedMaterials;
				Matrix4x4 m = toRoot * go.transform.localToWorldMatrix;
				bool flip = m.determinant < 0f;
				for (int sub = 0; sub < mesh.subMeshCount; sub++)
				{
					Material mat = rm.Length > 0 ? rm[Math.Min(sub, rm.Length - 1)] : null;
					int g = mats.FindIndex(x => ReferenceEquals(x, mat));
					if (g < 0) { mats.Add(mat); groups.Add(new List<int>()); g = mats.Count - 1; }
					int[] tris = mesh.GetTriangles(sub);
					for (int i = 0; i + 2 < tris.Length; i += 3)
					{
						groups[g].Add(tris[i] + offset);
						groups[g].Add(tris[flip ? i + 2 : i + 1] + offset);
						groups[g].Add(tris[flip ? i + 1 : i + 2] + offset);
					}
				}
				// The vertices (all channels) are moved into the root's space once per source.
				Mesh moved = new Mesh();
				moved.CombineMeshes(new[] { new CombineInstance { mesh = mesh, subMeshIndex = 0, transform = m } }, true, true);
				parts.Add(new CombineInstance { mesh = moved, transform = Matrix4x4.identity });
				offset += mesh.vertexCount;
				sources.Add(r);
			}
			if (sources.Count == 0) return;
			string name = "Combined Mesh (root: " + (staticBatchRoot != null ? staticBatchRoot.name : "scene") + ")";
			Mesh combined = new Mesh();
			combined.name = name;
			combined.CombineMeshes(parts.ToArray(), true, false);
			foreach (CombineInstance p in parts) Object.DestroyImmediate(p.mesh);
			combined.subMeshCount = groups.Count;
			for (int g = 0; g < groups.Count; g++) combined.SetTriangles(groups[g].ToArray(), g);
			combined.RecalculateBounds();
			foreach (Renderer r in sources) r.enabled = false;
			GameObject holder = new GameObject(name);
			holder.isStatic = true;
			s_Combined.Add(holder);
			if (staticBatchRoot != null) holder.transform.SetParent(staticBatchRoot.transform, false);
			holder.AddComponent<MeshFilter>().sharedMesh = combined;
			holder.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
		}
	}
}
