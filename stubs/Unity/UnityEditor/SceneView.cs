// Stand-in for Unity's UnityEditor.SceneView: one 800 x 600 scene view with its camera at (0,0,-10) looking along +Z (the host, Unity, cannot run here).
using System.Collections;
using UnityEngine;

namespace UnityEditor
{
	public class SceneView : EditorWindow
	{
		public delegate void OnSceneFunc(SceneView sceneView);
		public static OnSceneFunc onSceneGUIDelegate;
		public static ArrayList sceneViews = new ArrayList();
		public static SceneView lastActiveSceneView;
		public static SceneView currentDrawingSceneView;

		public Camera camera;

		static SceneView()
		{
			lastActiveSceneView = new SceneView();
			currentDrawingSceneView = lastActiveSceneView;
			if (focusedWindow == null) focusedWindow = lastActiveSceneView;
			if (mouseOverWindow == null) mouseOverWindow = lastActiveSceneView;
		}

		public SceneView()
		{
			title = "Scene";
			titleContent = new GUIContent("Scene");
			position = new Rect(0, 0, 800, 600);
			GameObject go = new GameObject("SceneCamera");
			go.hideFlags = HideFlags.HideAndDontSave;
			camera = go.AddComponent<Camera>();
			camera.fieldOfView = 60;
			camera.pixelRect = new Rect(0, 0, 800, 600);
			camera.aspect = 800f / 600f;
			go.transform.position = new Vector3(0, 0, -10);
			go.transform.rotation = Quaternion.identity;
			sceneViews.Add(this);
		}

		public void AlignViewToObject(Transform t)
		{
			// Puts the camera on the transform itself; Unity moves the view's pivot there, leaving
			// the camera some distance behind it.
			camera.transform.position = t.position;
			camera.transform.rotation = t.rotation;
		}

		public static void RepaintAll()
		{
			foreach (SceneView v in sceneViews) v.Repaint();
		}
	}
}
