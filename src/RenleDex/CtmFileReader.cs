namespace RenleDex
{
	/// <summary>
	/// Header constants of the OpenCTM format. No decoders are kept here, so MeshDecoder's
	/// static tags can be computed from getTagInt without a cycle.
	/// </summary>
	public class CtmFileReader
	{
		public static readonly int OCTM = getTagInt("OCTM");

		/// <summary>
		/// Four characters, the first in the lowest byte, so that writeLittleInt puts them on the wire in order.
		/// </summary>
		public static int getTagInt(string tag)
		{
			return tag[0] | (tag[1] << 8) | (tag[2] << 16) | (tag[3] << 24);
		}
	}
}
