using System;
using System.IO;
using System.Linq;
using GameDraw;
using GameDrawEditor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	[CollectionDefinition("Customizer", DisableParallelization = true)]
	public class CustomizerCollection { }

	// The customizer is drawn only by the inspector's own GUI (GDEditor.useOldGUI), which no host command
	// switches on, so these runs go through EditorHost.Run in this process with the switch set.
	[Collection("Customizer")]
	public class CustomizerTests
	{
		class Session : IDisposable
		{
			readonly string folder = Path.Combine(Path.GetTempPath(), "gdcustomizer-" + Guid.NewGuid().ToString("N"));
			public readonly string Name;

			// A 2-unit cube named name, selected, tools on, (the before script,) Edit tab, Customizer sub-tab.
			public Session(string name, params string[] before)
			{
				Name = name;
				Directory.CreateDirectory(Path.Combine(folder, "Assets"));
				File.WriteAllText(Path.Combine(folder, "Assets", name + ".obj"), HostRun.CubeObj(2, name));
				string icons = Path.Combine(folder, GUIHelper.gameDrawPath ?? "Assets/GameDraw", "BrushTextures");
				Directory.CreateDirectory(icons);
				File.WriteAllBytes(Path.Combine(icons, "random-icon.png"), new Texture2D(4, 4).EncodeToPNG());
				HostScript.Presses.Clear();
				HostScript.Sets.Clear();
				MeshFilterEditor.GDDisabled = true;
				GDEditor.useOldGUI = false;
				Run("load Assets/" + name + ".obj", "select " + name, "frame", "press Enable/Disable GameDraw", "frame");
				Run(before);
				GDEditor.useOldGUI = true;
				Run("press Edit your mesh", "frame", "press Customizer", "frame 2");
			}

			public string Run(params string[] script)
			{
				var output = new StringWriter();
				TextWriter console = Console.Out;
				try { Do(() => EditorHost.Run(script, output)); }
				finally { Console.SetOut(console); }
				Assert.DoesNotContain("Exception in", output.ToString());
				return output.ToString();
			}

			// Runs action with the project folder as the current directory.
			public void Do(Action action)
			{
				string cwd = Directory.GetCurrentDirectory();
				try
				{
					Directory.SetCurrentDirectory(folder);
					action();
				}
				finally { Directory.SetCurrentDirectory(cwd); }
			}

			public bool Exists(string path) { return File.Exists(Path.Combine(folder, path)); }
			public GDController Controller { get { return GDManager.activeController; } }
			public CharacterCustomizer Customizer { get { return Controller.characterCustomizer; } }
			public Part Part(string name) { return Customizer.reference.root.Child.First(p => p.PartName == name); }
			// The one height of the mesh's top (y > 0) or bottom corners.
			public float Height(bool top) { return Controller.mesh.vertices.Select(v => v.y).Where(y => top ? y > 0 : y < 0).Distinct().Single(); }

			// Box-selects the top (or bottom) four corners and adds them as a part.
			// The tags go to the window's unlabelled field in the frame it is used.
			public void AddPart(string name, bool top, string tags = "")
			{
				Run(top ? "drag 320 220 480 265" : "drag 320 335 480 380", "set \"Part Name\" " + name, "press + Add New Part", "frame",
					"set String \"" + tags + "\"", "press Add", "frame");
			}

			// Moves the selection to y in the Edit Mesh sub-tab, then stores it as a state of the selected part.
			public void AddState(string name, float y)
			{
				Run("press Edit Mesh", "frame", "set Translate 0," + y + ",0", "frame 2",
					"press Customizer", "frame", "set \"State Name\" " + name, "press + Add new State", "frame", "press Add", "frame 2");
			}

			public void Dispose()
			{
				GDEditor.useOldGUI = false;
				try { Directory.Delete(folder, true); } catch (IOException) { }
			}
		}

		[Fact]
		public void OpeningTheCustomizerCreatesItsMeshMorphAsset()
		{
			using (var s = new Session("openme"))
			{
				Assert.True(s.Exists("Assets/openme.asset"));
				Assert.Equal("Assets/openme.asset", AssetDatabase.GetAssetPath(s.Customizer.reference));
				Assert.Same(s.Controller.mesh, s.Customizer.reference.mesh);
			}
			// A mesh saved as an asset gets its MeshMorph beside it.
			using (var s = new Session("besideme", "press Save Mesh", "file Assets/Models.v2/besideme.asset", "frame"))
			{
				Assert.True(s.Exists("Assets/Models.v2/besideme Morph.asset"));
				Assert.IsType<Mesh>(AssetDatabase.LoadAssetAtPath("Assets/Models.v2/besideme.asset", typeof(UnityEngine.Object)));
			}
		}

		[Fact]
		public void AddedPartAppearsInTheTreeAndClickingItSelectsItsVertices()
		{
			using (var s = new Session("tree"))
			{
				s.AddPart("Head", true, "top,face");
				Part head = s.Part("Head");
				int[] top = head.VERTEX_INDEXES;
				Assert.Equal(4, top.Length);
				Assert.All(top, i => Assert.True(s.Controller.GDMesh.vertices[i].Traits.position.y > 0));
				Assert.Equal(new[] { "top", "face" }, head.Tags);
				Assert.Same(head, s.Customizer.selected);

				s.Run("drag 320 335 480 380", "press Root", "frame", "press Head", "frame");
				Assert.Same(head, s.Customizer.selected);
				Assert.Equal(top, s.Controller.selection.selectedVerticesIDs);
			}
		}

		[Fact]
		public void AddNewStateStoresTheMovedPositions()
		{
			using (var s = new Session("state"))
			{
				s.AddPart("Head", true);
				s.AddState("Tall", 1.5f);
				State tall = s.Part("Head").PART_STATES.Single();
				Assert.Equal("Tall", tall.Name);
				Assert.Equal(4, tall.VERTEX_VALUES.Count);
				Assert.All(tall.VERTEX_VALUES, v => Assert.Equal(1.5f, v.y, 4));
			}
		}

		[Fact]
		public void StateSliderMorphsFromTheBasePoseAt0ToTheStateAt100()
		{
			using (var s = new Session("slider"))
			{
				s.AddPart("Head", true);
				s.AddState("Tall", 1.5f);
				s.Run("set Tall 50", "frame 2");
				Assert.Equal(1.25f, s.Height(true), 4);
				s.Run("set Tall 100", "frame 2");
				Assert.Equal(1.5f, s.Height(true), 4);
				s.Run("set Tall 0", "frame 2");
				Assert.Equal(1f, s.Height(true), 4);
				Assert.Equal(-1f, s.Height(false), 4);
			}
		}

		[Fact]
		public void RandomizePartAndAllStayWithinTheStatesAndTheRootIsRefused()
		{
			using (var s = new Session("random"))
			{
				s.AddPart("Head", true);
				s.AddState("Tall", 2f);
				s.Run("press Root", "frame");
				s.AddPart("Legs", false);
				s.AddState("Long", -3f);

				EditorUtility.lastDialog = null;
				s.Run("press Root", "frame", "press random-icon#2", "frame");
				Assert.Contains("none root Part", EditorUtility.lastDialog);
				Assert.Equal(2f, s.Height(true), 4);

				// Randomize part: from the base pose, the part's state at a new value from 0 to 99.
				s.Run("press Head", "frame", "press random-icon#2", "frame");
				Assert.Equal(1f + s.Part("Head").PART_STATES[0].PartStateValue / 100f, s.Height(true), 4);
				Assert.InRange(s.Height(true), 1f, 2f);
				Assert.Equal(-1f, s.Height(false), 4);

				s.Run("press random-icon", "frame");
				Assert.InRange(s.Height(true), 1f, 2f);
				Assert.InRange(s.Height(false), -3f, -1f);
			}
		}

		[Fact]
		public void ImportOfAMovedCopyAddsOneStateOnce()
		{
			using (var s = new Session("import"))
			{
				s.AddPart("Head", true);
				s.AddState("Tall", 1.5f);
				// The same cube (same vertex order) with its top at y = 2, as a mesh asset.
				Mesh moved = (Mesh)UnityEngine.Object.Instantiate(s.Controller.original);
				moved.vertices = moved.vertices.Select(v => v.y > 0 ? new Vector3(v.x, 2, v.z) : v).ToArray();
				s.Do(() => AssetDatabase.CreateAsset(moved, "Assets/customizer-moved.asset"));
				s.Run("set \"Import Mesh\" Assets/customizer-moved.asset", "press Import", "frame 2");
				s.Run("set \"Import Mesh\" Assets/customizer-moved.asset", "press Import", "frame 2");
				Assert.Equal(new[] { "Tall", "customizer-moved" }, s.Part("Head").PART_STATES.Select(st => st.Name));
				Assert.All(s.Part("Head").PART_STATES[1].VERTEX_VALUES, v => Assert.Equal(2f, v.y, 4));
			}
		}
	}
}
