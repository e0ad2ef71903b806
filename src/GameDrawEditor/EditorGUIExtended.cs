/*
 * Draws a titled panel: a 20-pixel label strip on top, with the supplied callback drawing the
 * rest.
 */
using System;
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
    public class EditorGUIExtended
    {
        public delegate void Function (int id, Rect rec);

        public static GUISkin skin;

        public static Rect DrawWindow (int id, Rect rec, Function fnc, string title) {
            EditorGUI.LabelField (new Rect (rec.x, rec.y, rec.width, 20), title);
            // The callback gets the same id and a rect moved down and shortened by 20.
            fnc.Invoke (id, new Rect (rec.x, rec.y + 20, rec.width, rec.height - 20));
            if (rec.Contains (Event.current.mousePosition) && Event.current.rawType == EventType.MouseDrag)
                return rec;
            return rec;
        }
    }
}
