namespace RenleDex
{
	/// <summary>
	/// The RAW method; only its tag is used (by RawEncoder), CtmMesh reads MG2 only.
	/// </summary>
	public class RawDecoder
	{
		public static readonly int RAW_TAG = CtmFileReader.getTagInt("RAW\0");
	}
}
