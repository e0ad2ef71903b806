/*
 * Declares an editor window type with no fields, methods or drawing.
 */
using UnityEngine;
using UnityEditor;

namespace GameDrawEditor
{
	public class BugReporter : EditorWindow
	{

	}
}
