using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// The customizer is a sub-tab of the inspector's old GUI ("Use Old GUI"): Edit tab, Customizer.
	public class CustomizerTests
	{
		// A fresh project with a 2-unit cube named name and the customizer's random icon.
		static HostRun Host(string name)
		{
			var host = new HostRun();
			host.Write("Assets/" + name + ".obj", HostRun.CubeObj(2, name));
			string icons = Path.Combine(host.Folder, "Assets/Plugins/GameDraw/BrushTextures");
			Directory.CreateDirectory(icons);
			File.WriteAllBytes(Path.Combine(icons, "random-icon.png"), new Texture2D(4, 4).EncodeToPNG());
			return host;
		}

		// Selects the cube, turns the tools on, (runs before,) then opens the old GUI's Customizer sub-tab.
		static IEnumerable<string> Open(string name, params string[] before)
		{
			return new[] { "load Assets/" + name + ".obj", "select " + name, "frame", "press Enable/Disable GameDraw", "frame" }.Concat(before)
				.Concat(new[] { "set \"Use Old GUI\" true", "frame", "press Edit your mesh", "frame", "press Customizer", "frame 2" });
		}

		// Box-selects the top (or bottom) four corners and adds them as a part.
		static string[] AddPart(string name, bool top)
		{
			return new[] { top ? "drag 320 220 480 265" : "drag 320 335 480 380", "press + Add New Part", "frame", "set \"Part Name\" " + name, "press Add", "frame" };
		}

		// Moves the selection to y in the Edit Mesh sub-tab, then stores it as a state of the selected part.
		static string[] AddState(string name, float y)
		{
			return new[] { "press Edit Mesh", "frame", "set Translate 0," + y.ToString(CultureInfo.InvariantCulture) + ",0", "frame 2",
				"press Customizer", "frame", "press + Add new State", "frame", "set \"State Name\" " + name, "press Add", "frame 2" };
		}

		static string Run(HostRun host, params IEnumerable<string>[] script)
		{
			string output = host.Run(script.SelectMany(s => s).ToArray());
			Assert.True(host.ExitCode == 0, output);
			return output;
		}

		static string[] Dumps(string output) { return output.Split("scene:").Skip(1).ToArray(); }

		// The heights of the cube's corners in a dump, lowest first: the bottom's and the top's.
		static float[] Heights(string dump)
		{
			string positions = dump.Split("positions ")[1].Split('\n')[0];
			return Regex.Matches(positions, @"\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)").Select(m => float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))
				.Distinct().OrderBy(y => y).ToArray();
		}

		static string SubSelection(string dump) { return dump.Split("sub-selection of ")[1].Split('\n')[0]; }

		[Fact]
		public void OpeningTheCustomizerCreatesItsMeshMorphAsset()
		{
			HostRun host = Host("openme");
			Run(host, Open("openme"));
			Assert.StartsWith("{\"$t\":\"GameDraw.MeshMorph", File.ReadAllText(Path.Combine(host.Folder, "Assets/openme.asset")));
			// A mesh saved as an asset gets its MeshMorph beside it.
			host = Host("besideme");
			Run(host, Open("besideme", "file Assets/Models.v2/besideme.asset", "press \"Save Mesh\"", "frame"));
			Assert.StartsWith("{\"$t\":\"UnityEngine.Mesh", File.ReadAllText(Path.Combine(host.Folder, "Assets/Models.v2/besideme.asset")));
			Assert.StartsWith("{\"$t\":\"GameDraw.MeshMorph", File.ReadAllText(Path.Combine(host.Folder, "Assets/Models.v2/besideme Morph.asset")));
		}

		[Fact]
		public void AddedPartAppearsInTheTreeAndClickingItSelectsItsVertices()
		{
			// Add with nothing selected warns and keeps the window open; the part is then added from it.
			string output = Run(Host("tree"), Open("tree"), new[] { "press + Add New Part", "frame", "press Add", "frame", "dump" }, AddPart("Head", true),
				new[] { "dump", "drag 320 335 480 380", "press Root", "frame", "dump", "press Head", "frame", "dump" });
			Assert.Contains("You should first select the part", output);
			string[] dumps = Dumps(output);
			Assert.Contains("SOLRABEXAddNewPart", dumps[0].Split("windows:")[1].Split('\n')[0]);
			Assert.DoesNotContain("SOLRABEXAddNewPart", dumps[1].Split("windows:")[1].Split('\n')[0]);
			string top = SubSelection(dumps[1]);
			Assert.Equal(4, top.Split("vertices [")[1].Split(']')[0].Split(',').Length);
			Assert.NotEqual(top, SubSelection(dumps[2]));
			Assert.Equal(top, SubSelection(dumps[3]));
		}

		[Fact]
		public void AddedStateIsReachedByItsSliderFrom0To100()
		{
			string[] dumps = Dumps(Run(Host("slider"), Open("slider"), AddPart("Head", true), AddState("Tall", 1.5f),
				new[] { "set Tall 50", "frame 2", "dump", "set Tall 100", "frame 2", "dump", "set Tall 0", "frame 2", "dump" }));
			Assert.Equal(new[] { -1f, 1.25f }, Heights(dumps[0]));
			Assert.Equal(new[] { -1f, 1.5f }, Heights(dumps[1]));
			Assert.Equal(new[] { -1f, 1f }, Heights(dumps[2]));
		}

		[Fact]
		public void RandomizePartAndAllStayWithinTheStatesAndTheRootIsRefused()
		{
			string output = Run(Host("random"), Open("random"), AddPart("Head", true), AddState("Tall", 2f), new[] { "press Root", "frame" },
				AddPart("Legs", false), AddState("Long", -3f), new[] { "press Root", "frame", "press random-icon#2", "frame", "dump",
				"press Head", "frame", "press random-icon#2", "frame", "dump", "press random-icon", "frame", "dump" });
			Assert.Contains("Dialog: Warnning: You Must Specify none root Part", output);
			string[] dumps = Dumps(output);
			Assert.Equal(new[] { -3f, 2f }, Heights(dumps[0]));
			// Randomize part: the part from the base pose to its state at a new value from 0 to 99; the other part keeps its shape.
			float[] part = Heights(dumps[1]);
			Assert.Equal(-3f, part[0]);
			Assert.InRange(part[1], 1f, 2f);
			float[] all = Heights(dumps[2]);
			Assert.InRange(all[0], -3f, -1f);
			Assert.InRange(all[1], 1f, 2f);
		}

		[Fact]
		public void RandomizingAPartKeepsTheOtherPartsAsTheirSlidersShow()
		{
			// A column (the cube with its ends at y -1.2 and 1.2): Head with Tall and Lean, Legs with Long (at 60) and Step.
			HostRun host = Host("column");
			host.Write("Assets/column.obj", Regex.Replace(HostRun.CubeObj(2, "column"), @"(?m)^v (\S+) (-?)1 ", "v $1 ${2}1.2 "));
			string[] dumps = Dumps(Run(host, Open("column"), AddPart("Head", true), AddState("Tall", 1.8f), AddState("Lean", 1.5f), new[] { "press Root", "frame" },
				AddPart("Legs", false), AddState("Long", -2.2f), AddState("Step", -1.5f), new[] { "set Long 60", "frame 2",
				"press Head", "frame", "press random-icon#2", "frame", "dump", "press random-icon", "frame", "dump" }));
			float[] part = Heights(dumps[0]);
			Assert.Equal(-1.8f, part[0]);
			Assert.InRange(part[1], 1.2f, 1.8f);
			float[] all = Heights(dumps[1]);
			Assert.InRange(all[0], -2.2f, -1.2f);
			Assert.InRange(all[1], 1.2f, 1.8f);
		}

		[Fact]
		public void ImportOfAMovedCopyAddsAStateNamedAfterIt()
		{
			// The same cube (same vertex order) with its top at y = 2, saved as a mesh asset by a first run.
			HostRun host = Host("import");
			host.Write("Assets/moved.obj", Regex.Replace(HostRun.CubeObj(2, "moved"), @"(?m)^v (\S+) 1 ", "v $1 2 "));
			Run(host, new[] { "load Assets/moved.obj", "select moved", "frame", "press Enable/Disable GameDraw", "frame",
				"file Assets/moved.asset", "press \"Save Mesh\"", "frame" });
			string[] dumps = Dumps(Run(host, Open("import"), AddPart("Head", true), AddState("Tall", 1.5f), new[] {
				"set \"Import Mesh\" Assets/moved.asset", "press Import", "frame 2", "set \"Import Mesh\" Assets/moved.asset", "press Import", "frame 2",
				"set moved 100", "frame 2", "dump", "set Tall 100", "frame 2", "dump" }));
			Assert.Equal(new[] { -1f, 2f }, Heights(dumps[0]));
			Assert.Equal(new[] { -1f, 1.5f }, Heights(dumps[1]));
		}
	}
}
