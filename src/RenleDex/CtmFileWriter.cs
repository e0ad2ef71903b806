using System.IO;

namespace RenleDex
{
    /// <summary>
    /// Compress a mesh into OpenCTM file format.
    /// </summary>
    public class CtmFileWriter
    {
        private readonly CtmOutputStream output;
        private readonly MeshEncoder encoder;

        /// <summary>
        /// Create new CtmFileWriter that uses the standard OpenCTM compression level.
        /// </summary>
        /// <param name="o"> Output stream where the compressed OpenCTM file is written to.</param>
        /// <param name="e"> Mesh encoder that compresses a mesh data.</param>
        public CtmFileWriter(Stream o, MeshEncoder e)
        {
            output = new CtmOutputStream(o);
            this.encoder = e;
        }

        /// <summary>
        /// Create new CtmFileWriter that uses the standard OpenCTM compression level, within a user defined range 0..9.
        /// </summary>
        /// <param name="o"> Output stream where the compressed OpenCTM file is written to.</param>
        /// <param name="e"> Mesh encoder that compresses a mesh data.</param>
        /// <param name="compressionLevel"> Integer range 0..9 where 0 results in no compression and 9 results in maximum compression. The lowest compression level of 0 uses LZMA arithmetic coding with minimal dictionary size.</param>
        public CtmFileWriter(Stream o, MeshEncoder e, int compressionLevel)
        {
            // The level, 0..9, is handed to the output stream.
            output = new CtmOutputStream(compressionLevel, o);
            this.encoder = e;
        }

        /// <summary>
        /// Compress a mesh and write the compressed mesh data to the output stream in OpenCTM format.
        /// </summary>
        /// <param name="m"> Mesh to write in compressed format.</param>
        /// <param name="comment"> A still to be developed OpenCTM standard will describe naming conventions for this field.</param>
        public void encode(ExporterMesh m, string comment)
        {
            // Integrity is checked before anything reaches the stream.
            m.checkIntegrity();

            int flags = 0;
            if (m.normals != null)
            {
                // Bit 0 of flags marks that normals are present, and CtmMesh.Load tests the same
                // bit.
                flags |= 1;
            }

            // Header order must match the reader: magic, version, compression tag, the vertex,
            // triangle, UV map and attribute map counts, flags, then the comment, all
            // little-endian.
            output.writeLittleInt(CtmFileReader.OCTM);
            output.writeLittleInt(encoder.getFormatVersion());
            output.writeLittleInt(encoder.getTag());
            output.writeLittleInt(m.getVertexCount());
            output.writeLittleInt(m.getTriangleCount());
            output.writeLittleInt(m.getUVCount());
            output.writeLittleInt(m.getAttrCount());
            output.writeLittleInt(flags);

            output.writeString(comment);

            // The body follows the header. The tag written above tells a reader which decoder to
            // use.
            encoder.encode(m, output);
        }
    }
}
