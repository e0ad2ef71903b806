namespace RenleDex
{
	// The header of an OpenCTM file, as a MeshDecoder gets it.
	public class MeshInfo
	{
		public int method;
		public int version;
		public int vertexCount;
		public int triangleCount;
		public int uvMapCount;
		public int attrCount;
		public int flags;
		public string comment;

		public bool hasNormals()
		{
			return (flags & 1) != 0;
		}
	}
}
