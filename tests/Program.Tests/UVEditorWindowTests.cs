using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	[CollectionDefinition("UVEditorWindows", DisableParallelization = true)]
	public class UVEditorWindowsCollection { }

	// The prompt is a label, which the host does not print, so the window is drawn here, in this process.
	[Collection("UVEditorWindows")]
	public class UVEditorWindowTests
	{
		[Fact]
		public void GameDrawUVEditorAsksForAMeshWhenNothingIsSelected()
		{
			System.IO.Directory.CreateDirectory("Assets");
			Selection.activeGameObject = null;
			GDUVEditor.Init();
			try
			{
				Event.current = new Event { type = EventType.Layout };
				typeof(GDUVEditor).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GDUVEditor.activeWindow, null);
				FieldInfo last = typeof(GUI).Assembly.GetType("UnityEngine.ControlInput").GetField("lastLabel", BindingFlags.Static | BindingFlags.NonPublic);
				Assert.Equal("Please select a GameObject holding a mesh.", last.GetValue(null));
			}
			finally
			{
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
			}
		}

		[Fact]
		public void ClosingTheUVEditorsLeavesOtherSceneHandlers()
		{
			System.IO.Directory.CreateDirectory("Assets");
			Selection.activeGameObject = null;
			SceneView.OnSceneFunc other = view => { };
			SceneView.onSceneGUIDelegate += other;
			try
			{
				// Opened twice, the GameDraw UV Editor hooks its handler twice beside the other one.
				GDUVEditor.Init();
				GDUVEditor.Init();
				GameDrawEditor.UVEditor.Init();
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) HostEditors.Invoke(w, "Update");
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				Assert.Equal(new System.Delegate[] { other }, SceneView.onSceneGUIDelegate?.GetInvocationList());
			}
			finally
			{
				foreach (EditorWindow w in HostEditors.Windows.ToArray()) w.Close();
				SceneView.onSceneGUIDelegate -= other;
			}
		}
	}
}
