/*
 * Scene-view editor for SOLRABEXAdd2DElement: on a left-button release it casts a ray from the
 * cursor into scene colliders and passes any hit point to AddNewElement.
 */
using UnityEngine;
using UnityEditor;
[CustomEditor(typeof(SOLRABEXAdd2DElement))]
public class AddElementEditor : Editor 
{
	public void OnSceneGUI()
	{
		SOLRABEXAdd2DElement targ = (SOLRABEXAdd2DElement)target;
		
		if(Event.current.button == 0)
		{
			
			if(Event.current.isMouse && Event.current.type == EventType.MouseUp)
			{
				Debug.Log("Enter");
				RaycastHit	hit;
				
				if(Physics.Raycast(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition), out hit))
				{
						Debug.Log(hit.triangleIndex);
						Debug.Log(hit.point);
						targ.AddNewElement(hit.point);
				}
			
			}
		}
	}
}
