/*
 * Per-axis grid bounds, division counts and sizes, three values per array.
 */
namespace RenleDex
{
	internal class Ctmgrid
	{
		public float[] min;
		public float[] max;
		public uint[] division;
		public float[] msize;
		
		public Ctmgrid()
		{
			min = new float[3];
			max = new float[3];
			division = new uint[3];
			msize = new float[3];
		}
	}
}
