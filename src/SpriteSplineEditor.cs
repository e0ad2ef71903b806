/*
 * Scene-view editor for a sprite spline: for each curve in each curve list it draws dot handles at
 * endpoints A and B and writes each handle's position back into the curve. Curve points are 2D
 * offsets laid on the horizontal plane around the object's position, with x mapped to world x and
 * y to world z.
 */
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

[CustomEditor(typeof(SOLRABEXSpriteSpline))]
public class SpriteSplineEditor : Editor 
{
	
	void OnSceneGUI()
	{
		SOLRABEXSpriteSpline spline = (SOLRABEXSpriteSpline) target;
		
		for(int k =0; k < spline.curves.Count; k++)
		{
			List<CurveContainerList> crvList = spline.curves[k].curveList;
			
			for(int i = 0; i < crvList.Count; i++)
			{
				SOLRABEX_Curve[] crvs = crvList[i].curves;
				List<Vector2> points = new List<Vector2>();
				
				for(int j =0; j < crvs.Length; j++)
				{
					Vector3 pointA = spline.transform.position;
					pointA.y += 0;
					pointA.x += crvs[j].A.x;
					pointA.z += crvs[j].A.y;
					
					Vector3 pointB = spline.transform.position;
					pointA.y += 0;
					pointB.x += crvs[j].B.x;
					pointB.z += crvs[j].B.y;
					
					Vector3 v;
								
					// Line curves get green handles and Bezier curves red ones; control points get
					// no handles, and curves of other kinds get none.
					if(crvs[j].Kind == GameDrawEditor.CurveKind.Line)
					{
						Handles.color = Color.green;
						// The dot size is scaled by HandleUtility.GetHandleSize, so dots stay
						// about the same size on screen at any zoom.
						v = Handles.FreeMoveHandle(pointA, Quaternion.identity, HandleUtility.GetHandleSize(pointA) * .03f, Vector3.one, Handles.DotCap);
						// The handle position is stored relative to the object and its height is
						// dropped: a handle at (3, 5, 2) with the object at (1, 0, 1) gives A =
						// (2, 1).
						crvs[j].A.x = (v - spline.transform.position).x;
						crvs[j].A.y = (v - spline.transform.position).z ;
						
						v = Handles.FreeMoveHandle(pointB, Quaternion.identity, HandleUtility.GetHandleSize(pointB) * .03f, Vector3.one, Handles.DotCap);
						crvs[j].B.x = (v - spline.transform.position).x;	
						crvs[j].B.y = (v - spline.transform.position).z;
					}
					else if(crvs[j].Kind == GameDrawEditor.CurveKind.Bezier)
					{
						Handles.color = Color.red;
						v = Handles.FreeMoveHandle(pointA, Quaternion.identity, HandleUtility.GetHandleSize(pointA) * .03f, Vector3.one, Handles.DotCap);
						crvs[j].A.x = (v - spline.transform.position).x;
						crvs[j].A.y = (v - spline.transform.position).z;
						
						
						v = Handles.FreeMoveHandle(pointB, Quaternion.identity, HandleUtility.GetHandleSize(pointB) * .03f, Vector3.one, Handles.DotCap);
						crvs[j].B.x = (v - spline.transform.position).x;
						crvs[j].B.y = (v - spline.transform.position).z;
					}
					
				}
			}	
		}	
	}
}
