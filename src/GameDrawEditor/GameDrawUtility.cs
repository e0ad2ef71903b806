/*
 * Holds descriptive metadata for an editor tool and draws it as a tall button that folds a
 * scrollable panel open or shut. DrawUtility must run inside IMGUI drawing code, since it opens
 * and closes layout groups. When the panel is open it calls the virtual CustomInspector, which
 * subclasses override to draw the tool's controls against target.
 */
using UnityEngine;
using UnityEditor;
using System;

namespace GameDrawEditor
{
	public class GameDrawUtility 
	{
		private string name = "Utility";
		private string description;
		private string author;
		private DateTime published;
		private string version;
		private string releaseNotes;
		/// <summary>
		/// Public fold state toggled by the button; true shows the tool's panel on the next draw.
		/// </summary>
		public bool flodout = false;
		private Type targetType = typeof(object);
		public object target;

		public Vector2 position;
		/// <summary>
		/// The constructor leaves content unset; assign it to give the button its label or icon.
		/// </summary>
		public GUIContent content;
		//Constructor
		public GameDrawUtility(string Name, string Description, string Author, string ReleaseNotes, string Version, DateTime Published, Type type)
		{
			name = Name;
			description = Description;
			author = Author;
			version = Version;
			releaseNotes = ReleaseNotes;
			published = Published;
			targetType = type;

		
		}
		//Reference originVariables
		public string Name
		{
			get
			{
				return name;
			}
		}
		public string Description
		{
			get
			{
				return description;
			}
		}
		public string Author
		{
			get
			{
				return author;
			}
		}
		public string Version
		{
			get
			{
				return version;
			}
		}
		public string ReleaseNotes
		{
			get
			{
				return releaseNotes;
			}
		}
		public DateTime Published
		{
			get
			{
				return published;
			}
		}
		public void DrawUtility()
		{
			if(target == null)
			{
				// target is built lazily on first draw through the parameterless constructor of
				// the type given to the constructor; Activator throws if that type has none.
				target = Activator.CreateInstance(targetType);
			}
			EditorGUILayout.Separator();
			//Tool Icon/Button
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(content, GUILayout.Height(50)))
			{
				flodout = !flodout;
			}
			GUILayout.EndHorizontal();
			//Tool Window
			if(flodout)
			{
					// The returned scroll offset is kept in position so the panel's scroll
					// survives between repaints.
					position = EditorGUILayout.BeginScrollView(position);
					CustomInspector ();
					EditorGUILayout.EndScrollView();
			}
			EditorGUILayout.Separator();
		}

		public void DrawDefaultInspector()
		{


		}
		/// <summary>
		/// Custom the inspector for inheritors to use as refernence
		/// </summary>
		public virtual void CustomInspector()
		{
			// The base version defers to DrawDefaultInspector; overrides replace it with the
			// tool's own controls.
			DrawDefaultInspector ();

 
		}

	}

}
