// Stand-in for the outside library SevenZip (the LZMA SDK's C# coder), which no package registry serves; hands on to SharpCompress (LzmaStream).
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
	// Progress is not reported.
	public interface ICodeProgress
	{
	}

	public enum CoderPropID
	{
		DictionarySize = 0x400,
		PosStateBits = 0x440,
		LitContextBits = 0x441,
		LitPosBits = 0x442,
		EndMarker = 0x490
	}
}

namespace SevenZip.Compression.LZMA
{
	public class Decoder
	{
		byte[] properties;

		public void SetDecoderProperties(byte[] properties)
		{
			this.properties = (byte[])properties.Clone();
		}

		// outSize -1 decodes up to the end marker.
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			// Not disposed: disposing LzmaStream would close inStream, which the SDK's decoder leaves open.
			LzmaStream lzma = new LzmaStream(properties, inStream, inSize, outSize);
			Coder.Copy(lzma, outStream, outSize);
		}
	}

	public class Encoder
	{
		// SharpCompress's encoder fixes lc=3, lp=0, pb=2, the bt4 match finder and the normal algorithm.
		int dictionarySize = 1 << 20;
		int numFastBytes = 32;
		bool endMarker;

		public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
		{
			for (int i = 0; i < propIDs.Length; i++)
			{
				object v = properties[i];
				switch (propIDs[i])
				{
					case CoderPropID.DictionarySize: dictionarySize = (int)v; break;
					case CoderPropID.EndMarker: endMarker = (bool)v; break;
					case CoderPropID.LitContextBits: Fixed(propIDs[i], v, 3); break;
					case CoderPropID.LitPosBits: Fixed(propIDs[i], v, 0); break;
					case CoderPropID.PosStateBits: Fixed(propIDs[i], v, 2); break;
				}
			}
		}

		static void Fixed(CoderPropID id, object v, int only)
		{
			if ((int)v != only)
				throw new NotSupportedException(id + " must be " + only);
		}

		public void WriteCoderProperties(Stream outStream)
		{
			using (LzmaStream lzma = new LzmaStream(Properties(), false, Stream.Null))
				outStream.Write(lzma.Properties, 0, 5);
		}

		// inSize -1 encodes to the end of inStream; outSize is not used, as in the SDK.
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (LzmaStream lzma = new LzmaStream(Properties(), false, outStream))
				Coder.Copy(inStream, lzma, inSize);
		}

		LzmaEncoderProperties Properties()
		{
			return new LzmaEncoderProperties(endMarker, dictionarySize, numFastBytes);
		}
	}

	static class Coder
	{
		public static void Copy(Stream from, Stream to, long size)
		{
			byte[] buffer = new byte[1 << 16];
			long done = 0;
			while (size < 0 || done < size)
			{
				int want = size < 0 ? buffer.Length : (int)Math.Min(buffer.Length, size - done);
				int n = from.Read(buffer, 0, want);
				if (n <= 0)
					break;
				to.Write(buffer, 0, n);
				done += n;
			}
		}
	}
}
