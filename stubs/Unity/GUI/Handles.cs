// Stand-in for Unity's UnityEditor.Handles and HandleUtility: handles draw nothing; maths goes through the scene view's camera (the host, Unity, cannot run here).
using System;
using UnityEngine;

namespace UnityEditor
{
	public class Handles
	{
		public delegate void DrawCapFunction(int controlID, Vector3 position, Quaternion rotation, float size);

		public static Color color;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void BeginGUI() {}
		public static void EndGUI() {}

		public static void DotCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void CircleCap(int controlID, Vector3 position, Quaternion rotation, float size) {}
		public static void RectangleCap(int controlID, Vector3 position, Quaternion rotation, float size) {}

		public static void DrawSolidDisc(Vector3 center, Vector3 normal, float radius) {}

		// A handle is moved by the host with `set PositionHandle x,y,z` (likewise FreeMoveHandle, ScaleHandle, and
		// RotationHandle as Euler angles): every handle of that kind returns that value in that frame's input or repaint
		// pass (never in Layout, as in Unity), in the space it was given. Like a scripted field, it holds hotControl
		// through the frames that go on setting it.
		static T Scripted<T>(string name, T value)
		{
			int id = GUIUtility.GetControlID(FocusType.Passive);
			string set;
			if (Event.current != null && Event.current.type == EventType.Layout) return value;
			if (!HostScript.TryGetSet(name, out set)) return value;
			GUIUtility.hotControl = HostScript.heldControl = id;
			T r = (T)HostScript.Parse(set, typeof(T), value);
			if (!r.Equals(value)) GUI.changed = true;
			return r;
		}

		public static Vector3 PositionHandle(Vector3 position, Quaternion rotation) { return Scripted("PositionHandle", position); }
		public static Quaternion RotationHandle(Quaternion rotation, Vector3 position) { return Scripted("RotationHandle", rotation); }
		public static Vector3 ScaleHandle(Vector3 scale, Vector3 position, Quaternion rotation, float size) { return Scripted("ScaleHandle", scale); }
		public static Vector3 FreeMoveHandle(Vector3 position, Quaternion rotation, float size, Vector3 snap, DrawCapFunction capFunc) { return Scripted("FreeMoveHandle", position); }
	}

	public class HandleUtility
	{
		static Camera SceneCamera { get { return SceneView.lastActiveSceneView.camera; } }
		static float GUIHeight { get { return SceneView.lastActiveSceneView.position.height; } }

		// GUI points have y down from the top of the scene view; screen points have y up.
		public static Ray GUIPointToWorldRay(Vector2 position)
		{
			return SceneCamera.ScreenPointToRay(new Vector3(position.x, GUIHeight - position.y, 0));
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
		public static void AddDefaultControl(int controlId) { }
	}
}
