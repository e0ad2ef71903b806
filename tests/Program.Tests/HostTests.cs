/*
 * Runs the host on a one-unit cube and checks the mesh counts in the dump.
 */
using Xunit;

namespace Program.Tests
{
	public class HostTests
	{
		[Fact]
		public void LoadSelectFrameDumpListsTheCube()
		{
			var host = new HostRun();
			host.Write("Assets/cube.obj", HostRun.CubeObj());
			string output = host.Run("load Assets/cube.obj", "select cube", "frame", "dump");
			Assert.True(host.ExitCode == 0, output);
			// Six quads, each with its own four vertices, give 24 vertices and 12 triangles.
			Assert.Contains("mesh 'cube' vertices 24 triangles 12", output);
		}
	}
}
