/*
 * Adds an Edit button above the default inspector of SOLRABEXDetailData assets, which passes the
 * inspected asset to DetailDataEditorWindow.Init.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(SOLRABEXDetailData))] 

public class DetailDataEditor:Editor {
	
	public override void OnInspectorGUI() {
		SOLRABEXDetailData data= (SOLRABEXDetailData)target;
		if( GUILayout.Button("Edit")){
			DetailDataEditorWindow.Init(ref data);
		}
		base.DrawDefaultInspector();
	}
	
}
