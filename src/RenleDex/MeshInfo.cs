namespace RenleDex
{
	// The header of an OpenCTM file, as a MeshDecoder gets it.
	public class MeshInfo
	{
	}
}
