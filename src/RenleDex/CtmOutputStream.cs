using System;
using System.IO;
using System.Text;
using SevenZip;

namespace RenleDex
{
	/// <summary>
	/// Little-endian writer for OpenCTM files. Every write goes straight to the stream (no buffer).
	/// </summary>
	public class CtmOutputStream
	{
		public const int DEFAULT_COMPRESSION_LEVEL = 5;

		private readonly Stream output;
		private readonly int compressionLevel;

		public CtmOutputStream(Stream output) : this(DEFAULT_COMPRESSION_LEVEL, output)
		{
		}

		/// <summary>
		/// Level 0..9: the LZMA dictionary grows from 4 KB (level 0) by a factor of 4 a level.
		/// </summary>
		public CtmOutputStream(int compressionLevel, Stream output)
		{
			this.compressionLevel = compressionLevel;
			this.output = output;
		}

		public void writeLittleInt(int v)
		{
			output.Write(new byte[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24) }, 0, 4);
		}

		public void writeLittleFloat(float v)
		{
			writeLittleInt(BitConverter.SingleToInt32Bits(v));
		}

		public void writeLittleIntArray(int[] values)
		{
			byte[] bytes = new byte[values.Length * 4];
			for (int i = 0; i < values.Length; i++)
			{
				int v = values[i];
				bytes[i * 4] = (byte)v;
				bytes[i * 4 + 1] = (byte)(v >> 8);
				bytes[i * 4 + 2] = (byte)(v >> 16);
				bytes[i * 4 + 3] = (byte)(v >> 24);
			}
			output.Write(bytes, 0, bytes.Length);
		}

		public void writeLittleFloatArray(float[] values)
		{
			int[] bits = new int[values.Length];
			for (int i = 0; i < values.Length; i++)
				bits[i] = BitConverter.SingleToInt32Bits(values[i]);
			writeLittleIntArray(bits);
		}

		/// <summary>
		/// Length, then the UTF-8 bytes; null writes length 0.
		/// </summary>
		public void writeString(string s)
		{
			byte[] bytes = s == null ? new byte[0] : Encoding.UTF8.GetBytes(s);
			writeLittleInt(bytes.Length);
			output.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// A packed block: count elements of size ints each, laid out in byte planes (top bytes first),
		/// component k of element i at i + k*count; signed values are folded to v < 0 ? -1 - 2v : 2v.
		/// On the wire: packed size, 5 LZMA property bytes, the raw LZMA data.
		/// </summary>
		public void writePackedInts(int[] data, int count, int size, bool signedInts)
		{
			int n = count * size;
			byte[] planes = new byte[n * 4];
			for (int i = 0; i < count; i++)
			{
				for (int k = 0; k < size; k++)
				{
					int v = data[i * size + k];
					if (signedInts)
						v = v < 0 ? -1 - (v << 1) : v << 1;
					int p = i + k * count;
					planes[p] = (byte)(v >> 24);
					planes[p + n] = (byte)(v >> 16);
					planes[p + 2 * n] = (byte)(v >> 8);
					planes[p + 3 * n] = (byte)v;
				}
			}

			SevenZip.Compression.LZMA.Encoder encoder = new SevenZip.Compression.LZMA.Encoder();
			int dictionarySize = (int)Math.Min(1L << (12 + 2 * compressionLevel), Math.Max(1 << 12, (long)planes.Length));
			encoder.SetCoderProperties(
				new CoderPropID[] { CoderPropID.DictionarySize, CoderPropID.LitContextBits, CoderPropID.LitPosBits, CoderPropID.PosStateBits, CoderPropID.EndMarker },
				new object[] { dictionarySize, 3, 0, 2, false });
			MemoryStream properties = new MemoryStream();
			encoder.WriteCoderProperties(properties);
			MemoryStream packed = new MemoryStream();
			encoder.Code(new MemoryStream(planes), packed, planes.Length, -1, null);
			byte[] packedBytes = packed.ToArray();

			writeLittleInt(packedBytes.Length);
			output.Write(properties.ToArray(), 0, 5);
			output.Write(packedBytes, 0, packedBytes.Length);
		}
	}
}
