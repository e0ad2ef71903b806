/*
 * Editor window for adding a state to the customizer's selected part. The user enters a name, a
 * description and comma-separated tags. Add collects the positions of the currently selected mesh
 * vertices, passes them with those values to AddState, and closes the window.
 */
using GameDraw;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public class SOLRABEXAddNewPartState : EditorWindow
{
	public  string StateName = "";
	public  string StateDes = "";
	public  string TageName = "";
	
	public GDController controller;
	
	/// <summary>
	/// Opens or focuses the window and gives it the controller that the Add button reads. The
	/// window is placed a quarter of the screen size in from the corner and is 300 by 250.
	/// </summary>
	public static SOLRABEXAddNewPartState init(GDController controller) 
	{
		SOLRABEXAddNewPartState window = EditorWindow.GetWindow <SOLRABEXAddNewPartState>();
		Rect rect = new Rect(Screen.width / 4, Screen.height / 4, 300, 250);
		window.controller = controller;
		window.position = rect;
		return window;
	}
	
	void OnGUI()
	{
		
		GUI.Label(new Rect(10, 10, 300, 15), "Add New State");
		GUI.Label(new Rect(10, 40, 300, 15), "State Name");
		StateName = GUI.TextField(new Rect(80, 38, Screen.width - 100,20), StateName);
		
		GUI.Label(new Rect(10, 60, 300, 15), "Add New Part Description");
		StateDes = GUI.TextField(new Rect(10, 80, Screen.width - 20,60), StateDes);
		TageName = GUI.TextField(new Rect(10,150, Screen.width - 20,20),TageName);
		
		if(GUI.Button(new Rect(Screen.width / 2 - 50, Screen.height - 70, 100, 40), "Add"))
		{
			CharacterCustomizer customizer = controller.characterCustomizer;
			List<Vector3> selectedVertices = new List<Vector3>();
			TageName = TageName.Trim();
			// Only the ends of the text are trimmed, so spaces after commas stay: "arm, leg,,"
			// gives "arm" and " leg".
			string[] Tages = TageName.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(int p in controller.selection.selectedVerticesIDs)
				{
					selectedVertices.Add(controller.GDMesh.vertices[p].Traits.position);
				}
				customizer.selected.AddState(StateName,StateDes,selectedVertices,Tages);
			this.Close();
		}
	}
}
