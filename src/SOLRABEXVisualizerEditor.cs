/*
 * Provides a custom editor for Visualizer. The inspector draws the default fields and then
 * repaints the last active scene view, so edits show at once. In the scene view it opens a
 * draggable window that fetches a shared list of utilities on first use and lets each draw its own
 * controls. OnSceneGUI_old and DrawWindow form a layer editor for the visualizer: a slider picks a
 * layer, buttons add or remove layers, and fields edit that layer's side textures, bounds and
 * resolution before running execute.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;
using System;
using GameDraw;
using ClipperLib;
using GameDrawEditor;

[CustomEditor(typeof(Visualizer))]
public class SOLRABEXVisualizerEditor : Editor
{
	Rect windowRect = new Rect(10, 100, 200, 500);
	bool showOptions;
	bool drawCanvas = false;
	Texture2D selected = null;

	int selectedLayer = 0;
	Texture2D highlight = null;
	Vector2 scrollCanvas = Vector2.zero;

	string label = "";

	/// <summary>
	/// Static, so it is fetched once and then shared by every instance of this editor.
	/// </summary>
	public static List<GameDrawUtility> utils = null;

	void OnEnabled()
	{

	}

	public override void OnInspectorGUI()
	{
		base.DrawDefaultInspector();
		if (SceneView.lastActiveSceneView != null)
		{
			SceneView.lastActiveSceneView.Repaint();
		}
	}


	public void OnSceneGUI()
	{

		Handles.BeginGUI();
		// The returned rect is stored, so a window dragged by the user stays where it was left on
		// the next repaint.
		windowRect = GUI.Window(0, windowRect, DrawUtils, "");
		Handles.EndGUI();
	}

	public void DrawUtils(int id)
	{
		if(utils == null){
			utils = GameDrawUtilityDrawer.GetUtilities();

		}

		foreach (GameDrawUtility gdu in utils)
		{
			gdu.DrawUtility();

		}
		// Called after the utilities so their controls get mouse events before the window drag
		// does.
		GUI.DragWindow();
	}

	public void OnSceneGUI_old()
	{
		Handles.BeginGUI();
		if (showOptions)
		{
			if (GUILayout.Button("Hide Options", GUILayout.Width(100)))
			{
				showOptions = !showOptions;
			}
		}
		else
		{
			if (GUILayout.Button("Show Options", GUILayout.Width(100)))
			{
				showOptions = !showOptions;
			}
		}

		if (showOptions)
		{
			windowRect = GUI.Window(0, windowRect, DrawWindow, "");
		}
		Handles.EndGUI();
	}

	void HandlePointer()
	{
		// Draws red crosshair lines through the mouse position while it is inside the area to the
		// right of the window; the one-pixel texture is created once and reused.
		Rect toolOccupation = new Rect(10 + windowRect.width, 60, windowRect.width * 4 - 20, Screen.height - 90);
		if (toolOccupation.Contains(Event.current.mousePosition))
		{
			if (highlight == null)
			{
				highlight = new Texture2D(1, 1);
				highlight.SetPixel(0, 0, Color.red);
				highlight.Apply();
			}
			GUI.DrawTexture(new Rect(Event.current.mousePosition.x, 60, 1, Screen.height - 110), highlight);
			GUI.DrawTexture(new Rect(10 + windowRect.width, Event.current.mousePosition.y, Screen.width - (windowRect.width + 20), 1), highlight);
		}
		SceneView.lastActiveSceneView.Repaint();
	}

	Vector2 sidesScroll;

	public void DrawWindow(int id)
	{
		Visualizer visualizer = target as Visualizer;
		GUILayout.Label("Layers");

		GUILayout.BeginHorizontal();
		// The slider runs from 0 to the last layer index.
		selectedLayer = (int)GUILayout.HorizontalSlider(selectedLayer, 0, visualizer.layers.Count - 1);
		if (GUILayout.Button("+", GUILayout.Width(20)))
		{
			visualizer.layers.Add(new TraceLayer());
		}

		if (GUILayout.Button("-", GUILayout.Width(20)))
		{
			visualizer.layers.RemoveAt(selectedLayer);
			// After a removal the selection steps back if it pointed past the end. For example,
			// with 3 layers and index 2 selected, removing leaves 2 layers and index 1. The
			// selection is kept at 0 or above.
			if (selectedLayer == visualizer.layers.Count)
			{
				selectedLayer--;
			}

			if (selectedLayer < 0)
			{
				selectedLayer = 0;
			}
		}
		GUILayout.EndHorizontal();

		sidesScroll = GUILayout.BeginScrollView(sidesScroll, GUILayout.Height(250));
		for (int i = 0; i < visualizer.layers[selectedLayer].sideTextures.Length; i++)
		{
			Texture2D texture = visualizer.layers[selectedLayer].sideTextures[i];
			GUILayout.BeginHorizontal();
			// The side index is cast to TraceSides only to label the texture slot.
			GUILayout.Label(((TraceSides)i).ToString(), GUILayout.Width(75));
			EditorGUIUtility.LookLikeControls();
			visualizer.layers[selectedLayer].sideTextures[i] = EditorGUILayout.ObjectField(texture, typeof(Texture2D), GUILayout.Height(75), GUILayout.Width(75)) as Texture2D;
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();

		GUILayout.Space(10);

		visualizer.layers[selectedLayer].bounds = EditorGUILayout.BoundsField("Bounds", visualizer.layers[selectedLayer].bounds);
		// Resolution is limited to the range 8 to 64.
		visualizer.layers[selectedLayer].resolution = EditorGUILayout.IntSlider("Resolution", visualizer.layers[selectedLayer].resolution, 8, 64);
		if (GUILayout.Button("Execute"))
		{
			visualizer.execute();
		}
		GUI.DragWindow();
	}

}
