namespace RenleDex
{
	/// <summary>
	/// Named only by MeshDecoder.decode, which nothing implements; CtmMesh reads the header itself.
	/// </summary>
	public class MeshInfo
	{
	}
}
