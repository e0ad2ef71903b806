// Stand-in for Unity's UnityEditor.Handles and HandleUtility: handles draw nothing; maths goes through the scene view's camera (the host, Unity, cannot run here).
using System;
using UnityEngine;

namespace UnityEditor
{
	public class Handles
	{
		public delegate void DrawCapFunction(int controlID, Vector3 position, Quaternion rotation, float size);

		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void BeginGUI() {}
		public static void EndGUI() {}

		public static void CubeCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void SphereCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void DotCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void CircleCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void ArrowCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void ConeCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void RectangleCap(int controlID, Vector3 position, Quaternion rotation, float size) {}

		public static void DrawLine(Vector3 p1, Vector3 p2) {}
		public static void DrawPolyLine(params Vector3[] points) {}
		public static void DrawAAPolyLine(params Vector3[] points) {}
		public static void DrawAAPolyLine(float width, params Vector3[] points) {}
		public static void DrawSolidDisc(Vector3 center, Vector3 normal, float radius) {}
		public static void DrawWireDisc(Vector3 center, Vector3 normal, float radius) {}
		public static void Label(Vector3 position, string text) {}

		// A handle is moved by the host with `set PositionHandle x,y,z` (likewise FreeMoveHandle, ScaleHandle, and
		// RotationHandle as Euler angles): every handle of that kind returns that value in that frame's input or repaint
		// pass (never in Layout, as in Unity), in the space it was given.
		static T Scripted<T>(string name, T value)
		{
			GUIUtility.GetControlID(FocusType.Passive);
			string set;
			if (Event.current != null && Event.current.type == EventType.Layout) return value;
			if (!HostScript.TryGetSet(name, out set)) return value;
			T r = (T)HostScript.Parse(set, typeof(T), value);
			if (!r.Equals(value)) GUI.changed = true;
			return r;
		}

		public static Vector3 PositionHandle(Vector3 position, Quaternion rotation) { return Scripted("PositionHandle", position); }
		public static Quaternion RotationHandle(Quaternion rotation, Vector3 position) { return Scripted("RotationHandle", rotation); }
		public static Vector3 ScaleHandle(Vector3 scale, Vector3 position, Quaternion rotation, float size) { return Scripted("ScaleHandle", scale); }
		public static Vector3 FreeMoveHandle(Vector3 position, Quaternion rotation, float size, Vector3 snap, DrawCapFunction capFunc) { return Scripted("FreeMoveHandle", position); }
		public static Vector3 Slider(Vector3 position, Vector3 direction, float size, DrawCapFunction drawFunc, float snap) { return Scripted("Slider", position); }
		public static Quaternion Disc(Quaternion rotation, Vector3 position, Vector3 axis, float size, bool cutoffPlane, float snap) { return Scripted("Disc", rotation); }

		public static bool Button(Vector3 position, Quaternion direction, float size, float pickSize, DrawCapFunction capFunc)
		{
			GUIUtility.GetControlID(FocusType.Passive);
			return HostScript.Pressed("Handles.Button", null);
		}
	}

	public class HandleUtility
	{
		public static int nearestControl;

		static Camera SceneCamera { get { return SceneView.lastActiveSceneView.camera; } }
		static float GUIHeight { get { return SceneView.lastActiveSceneView.position.height; } }

		// GUI points have y down from the top of the scene view; screen points have y up.
		public static Ray GUIPointToWorldRay(Vector2 position)
		{
			return SceneCamera.ScreenPointToRay(new Vector3(position.x, GUIHeight - position.y, 0));
		}

		public static Vector2 WorldToGUIPoint(Vector3 world)
		{
			Vector3 s = SceneCamera.WorldToScreenPoint(Handles.matrix.MultiplyPoint(world));
			return new Vector2(s.x, GUIHeight - s.y);
		}

		// Unity's rule: the world size that shows as 80 pixels at that depth.
		public static float GetHandleSize(Vector3 position)
		{
			Camera cam = SceneCamera;
			position = Handles.matrix.MultiplyPoint(position);
			Transform t = cam.transform;
			Vector3 camPos = t.position;
			float z = Vector3.Dot(position - camPos, t.TransformDirection(new Vector3(0, 0, 1)));
			Vector3 a = cam.WorldToScreenPoint(camPos + t.TransformDirection(new Vector3(0, 0, z)));
			Vector3 b = cam.WorldToScreenPoint(camPos + t.TransformDirection(new Vector3(1, 0, z)));
			return 80f / Mathf.Max((a - b).magnitude, 0.0001f);
		}

		// The scene view's own click handling yields to the default control; here nothing else competes for the mouse.
		public static void AddDefaultControl(int controlId) { nearestControl = controlId; }

		public static float DistanceToLine(Vector3 p1, Vector3 p2)
		{
			Vector2 a = WorldToGUIPoint(p1), b = WorldToGUIPoint(p2), p = Event.current.mousePosition;
			return DistancePointSegment(p, a, b);
		}

		public static float DistanceToCircle(Vector3 position, float radius)
		{
			Vector2 c = WorldToGUIPoint(position);
			Camera cam = SceneCamera;
			Vector2 edge = WorldToGUIPoint(position + cam.transform.right * radius);
			float d = (c - Event.current.mousePosition).magnitude - (edge - c).magnitude;
			return d > 0 ? d : 0;
		}

		public static float DistanceToRectangle(Vector3 position, Quaternion rotation, float size)
		{
			Vector3 r = rotation * new Vector3(size, 0, 0), u = rotation * new Vector3(0, size, 0);
			Vector2[] q = { WorldToGUIPoint(position + r + u), WorldToGUIPoint(position + r - u), WorldToGUIPoint(position - r - u), WorldToGUIPoint(position - r + u) };
			Vector2 p = Event.current.mousePosition;
			bool inside = false;
			for (int i = 0, j = 3; i < 4; j = i++)
				if ((q[i].y > p.y) != (q[j].y > p.y) && p.x < (q[j].x - q[i].x) * (p.y - q[i].y) / (q[j].y - q[i].y) + q[i].x) inside = !inside;
			if (inside) return 0;
			float d = float.MaxValue;
			for (int i = 0; i < 4; i++) d = Mathf.Min(d, DistancePointSegment(p, q[i], q[(i + 1) % 4]));
			return d;
		}

		static float DistancePointSegment(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float len2 = ab.sqrMagnitude;
			float t = len2 > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0;
			return (p - (a + ab * t)).magnitude;
		}

		public static void Repaint() {}
	}
}
