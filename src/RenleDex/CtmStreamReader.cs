/*
 * Loads a whole file into memory at construction and decodes little-endian values from it in file
 * order: integers, floats taken from their raw bits, length-prefixed byte strings, and
 * LZMA-compressed blocks of integers or floats. Each read goes through CtmStreamRead.
 * CheckRemaining compares a requested length with Data.Length minus Offset before variable-size
 * reads. Close releases the reader and the file stream, which stay open until then.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SevenZip;
namespace RenleDex
{
    internal partial class CtmStreamReader
    {
        private byte[] Data;
        private uint Offset;
        private FileStream fs;
        private BinaryReader reader;

        //Reads all the data from a file
        public CtmStreamReader(string FilePath)
        {
            this.fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            this.reader = new BinaryReader(this.fs);
            this.Data = new byte[this.fs.Length];
            this.reader.Read(this.Data, 0, this.Data.Length);
        }

        //Reads an unsigned integer from the stream
        public uint ReadUint()
        {
            byte[] buffer = new byte[4];
            this.CtmStreamRead(buffer, 4);
            // Byte 0 is least significant: bytes 01 00 00 00 give 1, and 00 01 00 00 give 256.
            return (uint) ((buffer[0] | (buffer[1] << 8)) | (buffer[2] << 0x10)) | (uint) (buffer[3] << 0x18);
        }

        //Reads a floating point value from the stream
        public float ReadFloat()
        {
            IntFloat converter = new IntFloat();
            // The uint and float share their storage, so the bits are reinterpreted rather than
            // converted: 0x3F800000 yields 1.0f.
            converter.IntValue = this.ReadUint();
            return converter.FloatValue;
        }

        // Reads a string (4 bytes, string length and its data)
        public string ReadString()
        {
            // A length of 0 gives an empty string; the remaining-data check runs before the buffer
            // is allocated.
            uint iLength = this.ReadUint();
            this.CheckRemaining(iLength);
            byte[] buffer = new byte[iLength];
            this.CtmStreamRead(buffer, iLength);
            StringBuilder builder = new StringBuilder();
            for (uint i = 0; i < buffer.Length; i++)
            {
                // Each byte becomes the char with the same code, so bytes 0 to 255 map one-to-one
                // and no multi-byte decoding happens.
                builder.Append((char) buffer[i]);
            }
            return builder.ToString();
        }

        //Reads Packed Interger Data
        public void ReadPackedInts(int[] data, uint count, uint size, int signedints)
        {
            // The block is a uint compressed size, 5 LZMA property bytes, and then that many
            // compressed bytes, which must unpack to count * size * 4 bytes.
            CheckCount(data, count, size);
            byte[] buffer = new byte[5];
            uint packedSize = this.ReadUint();
            this.CtmStreamRead(buffer, 5);
            this.CheckRemaining(packedSize);
            byte[] inputBuffer = new byte[packedSize];
            this.CtmStreamRead(inputBuffer, packedSize);
            byte[] outputBuffer = new byte[(count * size) * 4];

            //Decompress
            MemoryStream inputStream = new MemoryStream(inputBuffer);
            MemoryStream outputStream = new MemoryStream(outputBuffer);
            SevenZip.Compression.LZMA.Decoder Coder = new SevenZip.Compression.LZMA.Decoder();
            Coder.SetDecoderProperties(buffer);
            Coder.Code(inputStream, outputStream, inputStream.Length, outputStream.Length, null);

            //Assemble the unpacked integers
            for (uint i = 0; i < count; i++)
            {
                for (uint j = 0; j < size; j++)
                {
                    // The output holds four byte planes of count * size bytes, most significant
                    // first, and within a plane element i, component j sits at i + j * count; for
                    // count 2 and size 1, element 0 is b0<<24 | b2<<16 | b4<<8 | b6.
                    int value = outputBuffer[(i + (j * count)) + (3 * (count * size))] | (outputBuffer[(i + (j * count)) + (2 * (count * size))] << 8);
                    value = value | (outputBuffer[(i + (j * count)) + (count * size)] << 0x10);
                    value |= outputBuffer[i + (j * count)] << 0x18;
                    if (signedints >= 1)
                    {
                        uint zigzag = (uint) value;
                        // Zigzag decoding: an even code halves (4 gives 2), and an odd code z
                        // gives -((z + 1) >> 1) (3 gives -2, 1 gives -1).
                        value = (int) (((zigzag & 1) < 1) ? (zigzag >> 1) : ((uint) -(zigzag + 1 >> 1)));
                    }
                    // Results are interleaved, so component j of element i lands at i * size + j.
                    data[(i * size) + j] = value;
                }
            }
        }

        //Reads Packed Floats (same layout as Packed Integers, read as floats)
        public void ReadPackedFloats(float[] data, uint count, uint size)
        {
            IntsFloat converter = new IntsFloat();
            CheckCount(data, count, size);
            byte[] buffer = new byte[5];
            uint packedSize = this.ReadUint();
            this.CtmStreamRead(buffer, 5);
            this.CheckRemaining(packedSize);
            byte[] inputBuffer = new byte[packedSize];
            this.CtmStreamRead(inputBuffer, packedSize);
            byte[] outputBuffer = new byte[(count * size) * 4];

            //decompress
            MemoryStream inputStream = new MemoryStream(inputBuffer);
            MemoryStream outputStream = new MemoryStream(outputBuffer);
            SevenZip.Compression.LZMA.Decoder Coder = new SevenZip.Compression.LZMA.Decoder();
            Coder.SetDecoderProperties(buffer);
            Coder.Code(inputStream, outputStream, inputStream.Length, outputStream.Length, null);

            //Assemble the floating point numbers
            for (uint i = 0; i < count; i++)
            {
                for (uint j = 0; j < size; j++)
                {
                    // The four plane bytes are combined into the int field exactly as for
                    // integers, with no zigzag step, and read back as the float with those bits.
                    converter.IntValue = (outputBuffer[(i + (j * count)) + (3 * (count * size))] | (outputBuffer[(i + (j * count)) + (2 * (count * size))] << 8));
                    converter.IntValue |= (outputBuffer[(i + (j * count)) + (count * size)] << 0x10);
                    converter.IntValue |= outputBuffer[i + (j * count)] << 0x18;
                    data[(i * size) + j] = converter.FloatValue;
                }
            }
        }

        //Ensures the requested length fits in the data that is left
        private void CheckRemaining(uint length)
        {
            // Long arithmetic keeps the subtraction from wrapping, so an oversized length throws
            // before any large buffer is allocated.
            if ((long) length > (long) this.Data.Length - (long) this.Offset)
                throw new EndOfStreamException();
        }

        //Ensures the target array can hold count * size elements
        private static void CheckCount<T>(T[] data, uint count, uint size)
        {
            // The product is taken in ulong because in uint, 65536 * 65536 would wrap to 0 and
            // pass the check.
            if ((ulong) count * (ulong) size > (ulong) data.Length)
                throw new System.ArgumentOutOfRangeException("count");
        }

        //Closes the File Stream
        public void Close()
        {
            this.reader.Close();
            this.fs.Close();
        }

        /// <summary>
        /// Both fields sit at offset 0 and share the same four bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IntFloat
        {
            [FieldOffset(0)]
            public float FloatValue;
            [FieldOffset(0)]
            public uint IntValue;
        }

        /// <summary>
        /// This variant uses a signed int, so shifted byte values combine into it without casts.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IntsFloat
        {
            [FieldOffset(0)]
            public float FloatValue;
            [FieldOffset(0)]
            public int IntValue;
        }
    }
}
