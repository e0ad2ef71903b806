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

	// Static batching only changes draw calls: the scene stays as it is; the log names the root and the objects batched.
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot)
		{
			Combine(staticBatchRoot.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToArray(), staticBatchRoot);
		}

		public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
		{
			IEnumerable<GameObject> batched = gos.Distinct().Where(go => go.activeInHierarchy && go.GetComponent<MeshFilter>() != null && go.GetComponent<MeshRenderer>() != null);
			Debug.Log("Static batch (root: " + (staticBatchRoot != null ? staticBatchRoot.name : "scene") + "): " + string.Join(", ", batched.Select(go => go.name)));
		}
	}
}
