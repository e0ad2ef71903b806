/*
 * Base for node drawing: a screen rectangle and an overridable draw method that does nothing.
 */
using UnityEngine;

namespace GameDrawEditor
{
    public class NodeGUI
    {
        public Rect position;

        public virtual void drawGUI()
        {
        }
    }
}
