using System;
using System.Diagnostics;
using System.IO;
using System.Text;

// Some tests run the host in this process, where the scene, the editor state and the current directory are shared.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
	// Runs the editor host (example/) on a script in a fresh project folder, as the README does.
	public class HostRun
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "gdhost-" + Guid.NewGuid().ToString("N"));
		public string Output;
		public int ExitCode;

		public HostRun()
		{
			Directory.CreateDirectory(Path.Combine(Folder, "Assets"));
		}

		public string Write(string relative, string text)
		{
			string path = Path.Combine(Folder, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return relative;
		}

		public string Run(params string[] script)
		{
			File.WriteAllLines(Path.Combine(Folder, "script.txt"), script);
			string host = Path.Combine(AppContext.BaseDirectory, "EditorHost.dll");
			var info = new ProcessStartInfo("dotnet", "\"" + host + "\" script.txt")
			{
				WorkingDirectory = Folder,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			var output = new StringBuilder();
			using (Process p = Process.Start(info))
			{
				p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				if (!p.WaitForExit(120000)) p.Kill(true);
				p.WaitForExit();
				ExitCode = p.ExitCode;
			}
			Output = output.ToString();
			return Output;
		}

		// A cube centred at the origin, as a right-handed OBJ (counter-clockwise faces), one quad per face with its own vertices.
		public static string CubeObj(float size = 1f, string name = "cube")
		{
			var sb = new StringBuilder("o " + name + "\n");
			float h = size / 2;
			foreach (var v in new[] { "-h -h -h", "h -h -h", "h h -h", "-h h -h", "-h -h h", "h -h h", "h h h", "-h h h" })
				sb.Append("v " + v.Replace("-h", (-h).ToString(System.Globalization.CultureInfo.InvariantCulture)).Replace("h", h.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "\n");
			sb.Append("vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 0 -1\nvn 0 0 1\nvn 0 -1 0\nvn 0 1 0\nvn -1 0 0\nvn 1 0 0\n");
			string[] faces = { "1 4 3 2", "5 6 7 8", "1 2 6 5", "4 8 7 3", "1 5 8 4", "2 3 7 6" };
			int f = 0;
			foreach (string face in faces)
			{
				string[] idx = face.Split(' ');
				sb.Append("f");
				for (int i = 0; i < 4; i++) sb.Append(" " + idx[i] + "/" + (4 - i) + "/" + (f + 1));
				sb.Append("\n");
				f++;
			}
			return sb.ToString();
		}
	}
}
