using System;
using System.IO;
using StbImageWriteSharp;
using Xunit;

namespace Program.Tests
{
	// The asset warehouse against the stand-in server on a free loopback port; the window's host name reaches it
	// through the HTTP proxy setting, which the host process inherits.
	public class WarehouseTests
	{
		// The host runs frames back to back: this many give the loopback server time to answer.
		const string Wait = "frame 200000";

		// Serves one package, "Crate": a model, a nested binary file and a text file. The host process finds the
		// server through http_proxy, which it inherits; it is put back when the run ends.
		static string Run(HostRun host, bool registered, params string[] script)
		{
			string store = Path.Combine(host.Folder, "store");
			Directory.CreateDirectory(Path.Combine(store, "Crate", "Crate"));
			Directory.CreateDirectory(Path.Combine(store, "Crate", "Props", "Sub"));
			File.WriteAllText(Path.Combine(store, "Crate", "Crate", "crate.obj"), HostRun.CubeObj(1f, "crate"));
			File.WriteAllBytes(Path.Combine(store, "Crate", "Props", "Sub", "data.bin"), new byte[] { 0, 1, 2, 255 });
			File.WriteAllText(Path.Combine(store, "Crate", "readme.txt"), "hello");
			using (FileStream preview = File.Create(Path.Combine(store, "Crate.jpg")))
				new ImageWriter().WriteJpg(new byte[4 * 4 * 3], 4, 4, ColorComponents.RedGreenBlue, preview, 90);
			using (WarehouseServer.Server server = WarehouseServer.Server.Start(store, 0))
			{
				if (registered) server.Registered.Add("ann@example.org");
				string proxy = Environment.GetEnvironmentVariable("http_proxy");
				Environment.SetEnvironmentVariable("http_proxy", server.Url);
				try { return host.Run(script); }
				finally { Environment.SetEnvironmentVariable("http_proxy", proxy); }
			}
		}

		[Fact]
		public void BadEmailUnknownLoginAndRegistrationAreRefused()
		{
			var host = new HostRun();
			string output = Run(host, false, "menu GameDraw/Warehouse", "frame",
				"set E-mail not-an-address", "press Login#2", "frame",
				"set E-mail nobody@example.org", "press Login#2", "frame", Wait,
				"press Register", "frame", "set Name Ann", "set E-mail ann@example.org", "set Invoice 12345", "press \"Register Now\"", "frame", Wait,
				"press Login", "frame", "set E-mail ann@example.org", "press Login#2", "frame", Wait);
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Dialog: Error: The email address you entered is not a valid email address", output);
			Assert.Contains("Notification: An error occured while registering, please try later.", output);
			Assert.Equal(2, output.Split("Notification: This email is not registered").Length - 1);
			Assert.DoesNotContain("Logged in", output);
		}

		[Fact]
		public void RegisteredAddressListsAndImportsAPackage()
		{
			var host = new HostRun();
			string output = Run(host, true, "menu GameDraw/Warehouse", "frame", "set E-mail ann@example.org", "press Login#2", "frame", Wait,
				"frame", Wait, "frame", Wait, "press Crate.jpg", "frame", Wait, "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("Notification: Logged in Successfully.", output);
			Assert.Contains("Assets/SOLRABEXAssets/temp.unitypackage", output);
			// Each asset of the package lands at its pathname.
			Assert.Equal(HostRun.CubeObj(1f, "crate"), File.ReadAllText(Path.Combine(host.Folder, "Assets/Crate/crate.obj")));
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(host.Folder, "Assets/Props/Sub/data.bin")));
			Assert.Equal("hello", File.ReadAllText(Path.Combine(host.Folder, "Assets/readme.txt")));
		}

		[Fact]
		public void TogglingGameDrawOnOpensTheWelcomeScreen()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			string output = host.Run("load Assets/cube.obj", "select cube", "frame", "press \"Toggle GameDraw\"", "frame", "press \"Toggle GameDraw\"", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			Assert.Contains("windows: WelcomeScreen", output);
		}
	}
}
