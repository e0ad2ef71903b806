namespace RenleDex
{
	/// <summary>
	/// A UV map (2 floats a vertex) or an attribute map (4 floats a vertex) read from a file.
	/// </summary>
	public class CtmMap
	{
		public string Name;
		public string FileName;
		public float Precision;
		public float[] Values;
	}
}
