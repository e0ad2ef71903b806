/*
 * Opens an editor window whose OnGUI has a BooleanEditor draw the boolean operation controls. The
 * menu entry also loads the window icon from the first GameDraw folder under Assets and logs the
 * page view.
 */
using UnityEngine;

using UnityEditor;

using GameDrawEditor;
using System.IO;


public class BooleanEditorWindow : EditorWindow {

	BooleanEditor booleanOps;

	[MenuItem("GameDraw/Boolean Window", priority = 38)] 
	public static void Init() {

        // boolean operations
        var window = (BooleanEditorWindow)EditorWindow.GetWindow(typeof(BooleanEditorWindow));
		window.booleanOps = new BooleanEditor();	
		window.title = "Boolean";

        string location;
        string[] gamedraw = Directory.GetDirectories(Application.dataPath,"GameDraw",SearchOption.AllDirectories);
        if (gamedraw != null && gamedraw.Length > 0) {
            // Trims the absolute prefix so the path starts at Assets: data path C:/P/Assets and
            // hit C:/P/Assets/X/GameDraw give Assets/X/GameDraw.
            location = gamedraw[0].Remove(0,Application.dataPath.Length-"Assets".Length).Replace('\\','/');
        } else {
            location = "Assets/GameDraw";
        }

        Texture2D logo = (Texture2D)AssetDatabase.LoadAssetAtPath(location + "/Editor/Icons/Final/210.png",typeof(Texture2D)); 
        GUIContent content = new GUIContent("", logo, "Boolean Operations");
        window.booleanOps.content = content;
		GameDrawAnalytics.LogPage("Boolean Window");
	}

	public void OnGUI() {
		if(this.booleanOps == null)
			this.booleanOps = new BooleanEditor();

		this.booleanOps.drawBooleanOperations();
	}
}
