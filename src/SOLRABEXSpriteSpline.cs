using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameDrawEditor;

public class SOLRABEXSpriteSpline : MonoBehaviour {
	
	[SerializeField]																//Current saving mechanism for the curves(from GameDraw)
	public List<CurveContainer> curves;
	public Texture2D reference;
	
	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Flattens the nested curve lists into one point list per curve array, keeping only each
	/// segment's start point A. Each coordinate is shifted by 1.5, and y is flipped against the
	/// texture height. For example, on a 256-high texture, A = (10, 20) becomes (8.5, 237.5).
	/// </summary>
	static List<List<Vector2>> updatePoints(System.Collections.ArrayList curves, Texture2D texture) {	//Used to convert the UnitySpline-like curves to NGUI-friendly UV -> requires a valid texture
		List<List<Vector2>> polygons = new List<List<Vector2>>();
		// A null curve list yields null rather than an empty list. A null texture is not checked
		// and fails on its height.
		if(curves == null) {
			return null;
		}
		int total = 1;
		for(int i = 0; i < curves.Count; i++) {
			System.Collections.ArrayList group = (System.Collections.ArrayList)curves[i];
			for(int j = 0; j < group.Count; j++) {
				Curve[] curve = (Curve[])group[j];
				float scale = 1f;
				List<Vector2> polygon = new List<Vector2>();
				for(int k = 0; k < curve.Length; k++) {
					total++;
					Vector2 point = new Vector2((float)(curve[k].A.x * scale - 1.5), texture.height - (float)(curve[k].A.y * scale - 1.5));
					polygon.Add(point);
				}
				polygons.Add(polygon);
			}
		}
		return polygons;
	}
}


	[System.Serializable]
	public class CurveContainer {

		public List<CurveContainerList> curveList;
	}

	[System.Serializable]
	public class CurveContainerList {																	//Basic format to save curves
		public SOLRABEX_Curve[] curves;
	}

	[System.Serializable]
	public class SOLRABEX_Curve {

		/// <summary>
		/// B is assigned twice. The second assignment stores the same value again.
		/// </summary>
		public SOLRABEX_Curve(CurveKind Kind, SOLRABEX_dPoint A, SOLRABEX_dPoint ControlPointA, SOLRABEX_dPoint ControlPointB, SOLRABEX_dPoint B) {
			this.Kind = Kind;																			//^ Kind is straight or bezier
			this.A = A;
			this.B = B;
			this.ControlPointA = ControlPointA;
			this.ControlPointB = ControlPointB;
			this.B = B;
		}

		public CurveKind Kind;		//Name type of the curves : Bezier or Line
		/// <summary>
		/// A and B are the segment's end points. ControlPointA and ControlPointB are the handles
		/// between them.
		/// </summary>
		public SOLRABEX_dPoint A;		//Point A (first non-control)
		public SOLRABEX_dPoint ControlPointA;	//Then handles
		public SOLRABEX_dPoint ControlPointB;
		public SOLRABEX_dPoint B;		//Then point B (second non-control)
	}

	[System.Serializable]
	public class SOLRABEX_dPoint {	//Simple 2D vector point replica
		public float x;
		public float y;
		public SOLRABEX_dPoint(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}
