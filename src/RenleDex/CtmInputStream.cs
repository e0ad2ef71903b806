using System;
using System.IO;

namespace RenleDex
{
	/// <summary>
	/// Little-endian reader matching CtmOutputStream, the type ExporterGrid.fromStream takes; a
	/// stream that ends early throws EOFException. Nothing makes one: CtmMesh reads files itself.
	/// </summary>
	public class CtmInputStream
	{
		private readonly Stream input;

		private byte[] readBytes(int count)
		{
			byte[] bytes = new byte[count];
			int done = 0;
			while (done < count)
			{
				int n = input.Read(bytes, done, count - done);
				if (n <= 0)
					throw new EOFException();
				done += n;
			}
			return bytes;
		}

		public int[] readLittleIntArray(int count)
		{
			byte[] bytes = readBytes(count * 4);
			int[] values = new int[count];
			for (int i = 0; i < count; i++)
				values[i] = bytes[i * 4] | (bytes[i * 4 + 1] << 8) | (bytes[i * 4 + 2] << 16) | (bytes[i * 4 + 3] << 24);
			return values;
		}

		public float[] readLittleFloatArray(int count)
		{
			int[] bits = readLittleIntArray(count);
			float[] values = new float[count];
			for (int i = 0; i < count; i++)
				values[i] = BitConverter.Int32BitsToSingle(bits[i]);
			return values;
		}
	}
}
