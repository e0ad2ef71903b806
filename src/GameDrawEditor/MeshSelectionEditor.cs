/*
 * Turns a screen-space selection rectangle into four world rays, one through each corner.
 */
using UnityEngine;
using UnityEditor;
using GameDraw;

namespace GameDrawEditor {
    public class MeshSelectionEditor {

        /// <summary>
        /// Sorts the start and end positions, and converts it into 4 rays.
        /// </summary>
        public static Ray[] GetRays(MeshSelection s) {
            // After swapping, start holds the smaller value on each axis. The corners then run
            // around the rectangle in the same order whichever way it was dragged.
            if (s.endX < s.startX) { s.SwapPosition(ref s.endX, ref s.startX); }
            if (s.endY < s.startY) { s.SwapPosition(ref s.endY, ref s.startY); }

            return new Ray[4]{
				HandleUtility.GUIPointToWorldRay(new Vector2(s.startX, s.startY)),
				HandleUtility.GUIPointToWorldRay(new Vector2(s.startX, s.endY)),
				HandleUtility.GUIPointToWorldRay(new Vector2(s.endX, s.endY)),
				HandleUtility.GUIPointToWorldRay(new Vector2(s.endX, s.startY)),
			};
        }
    }
}
