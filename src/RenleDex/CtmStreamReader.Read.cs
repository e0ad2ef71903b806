using System;

namespace RenleDex
{
	internal partial class CtmStreamReader
	{
		/// <summary>
		/// Copies the next count bytes into buffer and moves past them.
		/// </summary>
		public void CtmStreamRead(byte[] buffer, uint count)
		{
			if ((long)count > (long)this.Data.Length - (long)this.Offset)
				throw new EOFException();
			Array.Copy(this.Data, (long)this.Offset, buffer, 0, (long)count);
			this.Offset += count;
		}
	}
}
