namespace RenleDex
{
	// The RAW method; only its tag is used (by RawEncoder), CtmMesh reads MG2 only.
	public class RawDecoder
	{
		public static readonly int RAW_TAG = CtmFileReader.getTagInt("RAW\0");
	}
}
