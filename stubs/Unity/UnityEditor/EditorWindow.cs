// Stand-in for Unity's UnityEditor.EditorWindow (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
	// The dock area that holds docked windows as tabs.
	internal class HostDockArea
	{
		public List<EditorWindow> m_Panes = new List<EditorWindow>();
		public int GetNumTabs() { return m_Panes.Count; }
	}

	public class EditorWindow : ScriptableObject
	{
		public static EditorWindow focusedWindow;
		public static EditorWindow mouseOverWindow;

		private HostDockArea m_Parent;
		public Rect position = new Rect(0, 0, 800, 600);
		public string title;
		public GUIContent titleContent;
		public Vector2 minSize;
		public bool wantsMouseMove;
		public bool autoRepaintOnSceneChange;
		public string lastNotification;
		public bool notificationShown;

		internal int GetNumTabs() { return m_Parent == null ? 1 : m_Parent.GetNumTabs(); }

		public static T GetWindow<T>() where T : EditorWindow { return (T)GetWindow(typeof(T), false, null, true); }
		public static T GetWindow<T>(string title) where T : EditorWindow { return (T)GetWindow(typeof(T), false, title, true); }
		public static T GetWindow<T>(params Type[] desiredDockNextTo) where T : EditorWindow { return GetWindow<T>(null, true, desiredDockNextTo); }
		public static T GetWindow<T>(string title, bool focus, params Type[] desiredDockNextTo) where T : EditorWindow
		{
			T w = (T)GetWindow(typeof(T), false, title, focus);
			foreach (Type t in desiredDockNextTo)
			{
				List<EditorWindow> open = new List<EditorWindow>(HostEditors.Windows);
				foreach (SceneView v in SceneView.sceneViews) open.Add(v);
				EditorWindow other = open.Find(x => t.IsInstanceOfType(x) && x != w);
				if (other == null) continue;
				if (w.m_Parent != null) w.m_Parent.m_Panes.Remove(w);
				if (other.m_Parent == null) { other.m_Parent = new HostDockArea(); other.m_Parent.m_Panes.Add(other); }
				w.m_Parent = other.m_Parent;
				if (!w.m_Parent.m_Panes.Contains(w)) w.m_Parent.m_Panes.Add(w);
				break;
			}
			return w;
		}
		public static EditorWindow GetWindow(Type t) { return GetWindow(t, false, null, true); }
		public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
		{
			EditorWindow w = HostEditors.Windows.Find(x => x.GetType() == t);
			if (w == null)
			{
				w = (EditorWindow)Activator.CreateInstance(t, true);
				if (title != null) { w.title = title; w.titleContent = new GUIContent(title); }
				w.Show();
			}
			else if (title != null) { w.title = title; w.titleContent = new GUIContent(title); }
			if (focus) w.Focus();
			return w;
		}

		public void Show() { Show(false); }
		public void Show(bool immediateDisplay)
		{
			if (HostEditors.Windows.Contains(this)) return;
			HostEditors.Windows.Add(this);
			if (m_Parent == null) { m_Parent = new HostDockArea(); m_Parent.m_Panes.Add(this); }
			// OnEnable runs here when the window is first shown; in Unity it runs as soon as the
			// window object is created.
			HostEditors.Invoke(this, "OnEnable");
		}
		public void Close()
		{
			if (!HostEditors.Windows.Remove(this)) return;
			if (m_Parent != null) { m_Parent.m_Panes.Remove(this); m_Parent = null; }
			if (focusedWindow == this) focusedWindow = null;
			if (mouseOverWindow == this) mouseOverWindow = null;
			HostEditors.Invoke(this, "OnDisable");
			HostEditors.Invoke(this, "OnDestroy");
		}
		public void Focus()
		{
			focusedWindow = this;
			HostEditors.Invoke(this, "OnFocus");
		}
		/// <summary>
		/// Nothing is drawn here, so a repaint request does nothing; in Unity it queues another
		/// OnGUI call.
		/// </summary>
		public void Repaint() { }
		// The host's console shows a notification once, when it appears or its text changes.
		public void ShowNotification(GUIContent notification)
		{
			string text = notification == null ? null : notification.text;
			if (!notificationShown || text != lastNotification) Console.WriteLine("Notification: " + text);
			lastNotification = text;
			notificationShown = true;
		}
		public void RemoveNotification() { notificationShown = false; }
		// GUI.Window calls between these are this window's sub-windows; nothing is drawn.
		public void BeginWindows() { }
		public void EndWindows() { }
	}
}
