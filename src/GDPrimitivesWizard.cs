/*
 * An editor window, opened from the GameDraw menu, shows the primitives inspector in a scroll view
 * and edits the shared Primitives settings below it. Row count and scale are written back only
 * when they pass range checks.
 */
using UnityEditor;
using UnityEngine;

public class GDPrimitivesWizard : EditorWindow {
	
	/// <summary>
	/// Scroll offset, kept between OnGUI calls so the view does not jump back to the top on each
	/// repaint.
	/// </summary>
	Vector2 pos;
	[MenuItem("GameDraw/Primitives", priority = 37)]
    static void CreateWizard ()
	{
		GDPrimitivesWizard w = EditorWindow.GetWindow<GDPrimitivesWizard>("Primitives");
		w.position = new Rect(50,50,300,350);
    }
	
	void OnGUI() {
		
		pos = GUILayout.BeginScrollView(pos);
		GameDrawEditor.Primitives.drawInspector(0);
		GUILayout.EndScrollView();
		
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		int rowCount = EditorGUILayout.IntField("Row Count", GameDrawEditor.Primitives.rowCount);
		// Integer division bounds the row count by width: a 400 px view allows rows 1 to 9, and
		// anything outside keeps the old value.
		if(rowCount > 0 && rowCount < Screen.width/40)
			GameDrawEditor.Primitives.rowCount = rowCount;
		
		float scale = EditorGUILayout.FloatField("Object Scale", GameDrawEditor.Primitives.scale);
		// Zero or negative scales are ignored.
		if(scale > 0)
			GameDrawEditor.Primitives.scale = scale;
		
		GameDrawEditor.Primitives.withParent = EditorGUILayout.Toggle("Include Parent", GameDrawEditor.Primitives.withParent);
		
		GUILayout.EndVertical();
		
		if(GUILayout.Button("Close"))
			this.Close();
		
		GUILayout.EndHorizontal();
    }
}
