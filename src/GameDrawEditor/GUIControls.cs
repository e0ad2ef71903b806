/*
 * Holds an accordion helper that takes any number of tab callbacks and returns one bool per tab.
 */
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
    public class GUIControls
    {
        public delegate void AccordionTab();

        public static bool[] Accordion (params AccordionTab[] tabs) {
            bool[] ret = new bool[tabs.Length];
            foreach (AccordionTab tab in tabs) {
            }
            return ret;
        }
    }
}
