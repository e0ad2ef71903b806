/*
 * Inspector for SOLRABEXUpdateElement that adds an Update button; a press sets the component's
 * update flag, marks it dirty and repaints scene views.
 */
using UnityEngine;
using UnityEditor;

[CustomEditor (typeof(SOLRABEXUpdateElement))]
public class UpdateElementEditor : Editor 
{
    public override void OnInspectorGUI()
    {
        SOLRABEXUpdateElement m = (SOLRABEXUpdateElement)target;

        DrawDefaultInspector();

        if (GUILayout.Button("Update"))
        {
            m.update = true;
            EditorUtility.SetDirty(target);
            SceneView.RepaintAll();
        }
    }
}
