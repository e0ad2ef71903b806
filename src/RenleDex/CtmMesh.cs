/*
 * Loads an OpenCTM mesh file into public fields and arrays. Load reads the header in order: magic,
 * version, compression tag, counts, flags and comment. It throws on any unexpected value, then
 * sizes the vertex, index, normal and UV arrays from those counts. Finally it hands the open
 * reader and this mesh to an MG2 decoder. RAW and MG1 files pass the tag check but still end in an
 * "Unsupported Format" exception.
 */
using System;

namespace RenleDex
{
    public class CtmMesh
    {
        public System.UInt32 VertexCount;
        public System.UInt32 TriangleCount;
        public System.UInt32 UvMapCount;
        public System.UInt32 AttributeMapCount;
        public System.String FileComment;
        public System.Single[] Vertices;
        public System.UInt32[] Indices;
        public System.Single[] Normals;
        public System.Single VertexPresition;
        public System.Single NormalPresition;
        public CtmMap[] CtmUvMaps;
        public CtmMap[] CtmAttributeMaps;
        CtmStreamReader streamreader;

        public CtmMesh()
        {

        }

        public void Load(System.String FilePath)
        {
            streamreader = new CtmStreamReader(FilePath);

            UInt32 magic = streamreader.ReadUint();
            if (magic != FOURCC("OCTM"))
            {
                throw new System.Exception("error1");
            }
            UInt32 version = streamreader.ReadUint();
            // Only format version 5 is accepted.
            if (version != 0x00000005u)
            {
                throw new System.Exception("error2");
            }
            UInt32 compressionType, flags;

            string StringType = "";
            // Read the compression type
            compressionType = streamreader.ReadUint();
            // Tags are compared as four-byte codes from FOURCC, with the trailing \0 filling the
            // fourth byte of three-letter names.
            if (compressionType == FOURCC("RAW\0"))
            {
                StringType = "RAW";
            }
            else if (compressionType == FOURCC("MG1\0"))
            {
                StringType = "MG1";
            }
            else if (compressionType == FOURCC("MG2\0"))
            {
                StringType = "MG2";
            }
            else
            {
                throw new System.Exception("error3");
            }

            // Read mesh properties
            VertexCount = streamreader.ReadUint();
            // A mesh with no vertices or no triangles is rejected.
            if (VertexCount == 0)
            {
                throw new System.Exception("error4");
            }
            TriangleCount = streamreader.ReadUint();
            if (TriangleCount == 0)
            {
                throw new System.Exception("error5");
            }
            UvMapCount = streamreader.ReadUint();
            AttributeMapCount = streamreader.ReadUint();
            flags = streamreader.ReadUint();
            FileComment = streamreader.ReadString();

            // Allocate memory for mesh data
            Vertices =  new System.Single[(System.UInt64)VertexCount * 3];
            // Each vertex has three floats and each triangle three indices, so 100 vertices give
            // 300 floats. The counts are widened to 64 bits before multiplying.
            Indices = new System.UInt32[(System.UInt64)TriangleCount * 3];
            // Bit 0 of flags marks per-vertex normals; without it, Normals stays null.
            if ((flags & 0x00000001u) >= 1)
            {
                Normals = new System.Single[VertexCount * 3];
            }

            CtmUvMaps = new CtmMap[UvMapCount];
            for (UInt32 uvCount = 0; uvCount < UvMapCount; uvCount++)
            {
                CtmUvMaps[uvCount] = new CtmMap();
                // Each UV map holds two floats per vertex.
                CtmUvMaps[uvCount].Values = new System.Single[2*(System.UInt64)VertexCount];
            }

            // The attribute map array is created, but its elements are left null here.
            CtmAttributeMaps = new CtmMap[AttributeMapCount];


            // Read compression specific data and decompress
            switch (StringType)
            {
                case "MG2":
                    {
                        MG2 decoder = new MG2(streamreader, this);
                        decoder.Decompress();
                    }
                    break;
                default:
                    throw new System.Exception("Unsupported Format");
            }

            streamreader.Close();
        }

        UInt32 FOURCC(string str)
        {
            // Packs the first four characters little-endian, the first in the lowest byte. For
            // example, "RAW\0" becomes 'R' | 'A' << 8 | 'W' << 16.
            return str[0] | (uint)(str[1] << 8) | (uint)(str[2] << 16) | (uint)(str[3] << 24);
        }
    }
}
