/*
 * Orders MVertex objects by ascending cost; the same reference gives 0, and equal costs on
 * different vertices give 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace GameDrawEditor
{
	public class VertexComparer : IComparer
	{
		MVertex vx;
		MVertex vy;
		
		public int Compare(System.Object x, System.Object y)
		{
			vx = (MVertex)x;
			vy = (MVertex)y;
			
			if(vx == vy)
				return 0;
			
			if(vx.cost < vy.cost)
				return -1;
			else
				return 1;

		}
	}
}
