/*
 * Converts meshes between Unity's Mesh type and the compressed CTM file format. LoadMesh reads a
 * file into a CtmMesh, turns its flat arrays into a new Mesh through GetUnityMesh, and puts that
 * mesh on the filter. Both SaveMesh overloads go the other way. They flatten positions and the
 * first UV set into float arrays and wrap them with the triangle indices in an ExporterMesh. They
 * then encode it with the MG2 encoder and write the bytes to the path. One overload reads a
 * MeshFilter's shared mesh, and the other takes raw arrays.
 */
using System.IO;
using UnityEngine;

namespace RenleDex
{
    public class CompressionManager
    {

        #region "Load Mesh"
        /// <summary>
        /// Each call assigns a fresh Mesh. The mesh the filter held before is only replaced, not
        /// destroyed.
        /// </summary>
        public static void LoadMesh(string FilePath, MeshFilter Filter)
        {
            CtmMesh mesh = new CtmMesh();

            mesh.Load(FilePath);

            Filter.sharedMesh = GetUnityMesh(mesh);

        }
        public static void SaveMesh(string FilePath, MeshFilter Filter)
        {

            // Updates the bounds stored on the shared mesh itself, so every renderer using that
            // mesh sees the change.
            Filter.sharedMesh.RecalculateBounds();

            float[] vertices = null;
            float[] normals = null;
            int[] indices = null;
            AttributeData[] uvs = new AttributeData[0];
            AttributeData[] uvs2 = new AttributeData[0];

            float[] outValues = new float[0];

            int i; int j;
            // Positions are packed as x, y, z per vertex, with i stepping through floats and j
            // through vertices. For example, (1,2,3) and (4,5,6) become [1,2,3,4,5,6]. A missing
            // or empty array leaves vertices null.
            if ((Filter.sharedMesh.vertices != null) && (Filter.sharedMesh.vertices.Length > 0))
            {
                vertices = new float[(Filter.sharedMesh.vertices.Length * 3)];
                i = 0; j = 0;
                while (i < (Filter.sharedMesh.vertices.Length * 3))
                {
                    vertices[i] = Filter.sharedMesh.vertices[j].x;
                    vertices[(i + 1)] = Filter.sharedMesh.vertices[j].y;
                    vertices[(i + 2)] = Filter.sharedMesh.vertices[j++].z;
                    i += 3;
                }
            }

            if ((Filter.sharedMesh.normals != null) && (Filter.sharedMesh.normals.Length > 0))
            {
                normals = new float[(Filter.sharedMesh.normals.Length * 3)];
                i = 0; j = 0;
                while (i < (Filter.sharedMesh.normals.Length * 3))
                {
                    normals[i] = Filter.sharedMesh.normals[j].x;
                    normals[(i + 1)] = Filter.sharedMesh.normals[j].y;
                    normals[(i + 2)] = Filter.sharedMesh.normals[j++].z;
                    i += 3;
                }
            }

            if ((Filter.sharedMesh.triangles != null) && (Filter.sharedMesh.triangles.Length > 0))
            {
                // Unity's triangle list is already a flat int array with three indices per
                // triangle, so it is written unchanged.
                indices = Filter.sharedMesh.triangles;
            }

            // Only the first UV channel is written, as u, v pairs. uvs2 stays empty, so no second
            // UV set reaches the file.
            if ((Filter.sharedMesh.uv != null) && (Filter.sharedMesh.uv.Length > 0))
            {
                uvs = new AttributeData[1];
                outValues = new float[(Filter.sharedMesh.uv.Length * 2)];
                i = 0; j = 0;
                while (i < (Filter.sharedMesh.uv.Length * 2))
                {
                    outValues[i] = Filter.sharedMesh.uv[j].x;
                    outValues[(i + 1)] = Filter.sharedMesh.uv[j++].y;
                    i += 2;
                }
                // The attribute takes its names from the filter's object and its Renderer, so a
                // mesh with UVs needs a Renderer on the same object.
                uvs[0] = new AttributeData((Filter).name, Filter.GetComponent<Renderer>().name, AttributeData.STANDARD_PRECISION, outValues);
            }

            ExporterMesh mesh = new ExporterMesh(vertices, null, indices, uvs, uvs2);
            // The mesh is encoded into memory first, and the finished bytes are then copied to the
            // file in a single write.
            MemoryStream stream = new MemoryStream();
            CtmFileWriter writer = new CtmFileWriter(stream, new MG2Encoder());
            writer.encode(mesh, null);
            // FileMode.Create truncates and overwrites any file already at FilePath.
            FileStream fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            var bytes = stream.ToArray();
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
            stream.Close();
        }

        /// <summary>
        /// Packs and encodes the same way as the MeshFilter overload. Here the UV attribute gets
        /// fixed names, and null or empty inputs are passed on as null or empty.
        /// </summary>
        public static void SaveMesh(string FilePath, Vector3[] Uvertices, Vector3[] Unormals,int[] Uindices,Vector2[] Uuvs)
        {

            float[] vertices = null;
            float[] normals = null;
            int[] indices = null;
            AttributeData[] uvs = new AttributeData[0];
            AttributeData[] uvs2 = new AttributeData[0];

            float[] outValues = new float[0];


            int i; int j;
            if ((Uvertices != null) && (Uvertices.Length > 0))
            {
                vertices = new float[(Uvertices.Length * 3)];
                i = 0; j = 0;
                while (i < (Uvertices.Length * 3))
                {
                    vertices[i] = Uvertices[j].x;
                    vertices[(i + 1)] = Uvertices[j].y;
                    vertices[(i + 2)] = Uvertices[j++].z;
                    i += 3;
                }
            }

            if ((Unormals != null) && (Unormals.Length > 0))
            {
                normals = new float[(Unormals.Length * 3)];
                i = 0; j = 0;
                while (i < (Unormals.Length * 3))
                {
                    normals[i] = Unormals[j].x;
                    normals[(i + 1)] = Unormals[j].y;
                    normals[(i + 2)] = Unormals[j++].z;
                    i += 3;
                }
            }

            if ((Uindices != null) && (Uindices.Length > 0))
            {
                indices = Uindices;
            }

            if ((Uuvs != null) && (Uuvs.Length > 0))
            {
                uvs = new AttributeData[1];
                outValues = new float[(Uuvs.Length * 2)];
                i = 0; j = 0;
                while (i < (Uuvs.Length * 2))
                {
                    outValues[i] = Uuvs[j].x;
                    outValues[(i + 1)] = Uuvs[j++].y;
                    i += 2;
                }
                uvs[0] = new AttributeData("solrabex", "solrabex", AttributeData.STANDARD_PRECISION, outValues);
            }

            ExporterMesh mesh = new ExporterMesh(vertices, null, indices, uvs, uvs2);
            MemoryStream stream = new MemoryStream();
            CtmFileWriter writer = new CtmFileWriter(stream, new MG2Encoder());
            writer.encode(mesh, null);
            FileStream fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            var bytes = stream.ToArray();
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
            stream.Close();
        }
        

        /// <summary>
        /// Reverses the packing. Every three floats become one Vector3, so 9 position floats give 3
        /// vertices. Every two floats of the first UV map become one Vector2.
        /// </summary>
        public static Mesh GetUnityMesh(CtmMesh mesh)
        {

            Mesh outMesh = new Mesh();

            if ((mesh.Vertices != null) && (mesh.Vertices.Length > 0))
            {
                Vector3[] vertices = new Vector3[mesh.Vertices.Length / 3];

                for (int i = 0; i < mesh.Vertices.Length; i += 3)
                {
                    vertices[i / 3] = new Vector3(mesh.Vertices[i], mesh.Vertices[i + 1], mesh.Vertices[i + 2]);
                }

                // Positions are assigned before UVs and triangles. Unity checks those arrays
                // against the vertex count when they are set, so triangles that point past the
                // current vertices would be rejected.
                outMesh.vertices = vertices;
            }

            if ((mesh.Normals != null) && (mesh.Normals.Length > 0))
            {
                Vector3[] normals = new Vector3[mesh.Normals.Length / 3];

                for (int i = 0; i < mesh.Normals.Length; i += 3)
                {
                    normals[i / 3] = new Vector3(mesh.Normals[i], mesh.Normals[i + 1], mesh.Normals[i + 2]);
                }

                outMesh.normals = normals;
            }

            if ((mesh.CtmUvMaps != null) && (mesh.CtmUvMaps.Length > 0))
            {
                Vector2[] uvs = new Vector2[mesh.CtmUvMaps[0].Values.Length / 2];

                int j = 0;
                for (int i = 0; i < mesh.CtmUvMaps[0].Values.Length; i += 2)
                {
                    uvs[j++] = new Vector2(mesh.CtmUvMaps[0].Values[i], mesh.CtmUvMaps[0].Values[i + 1]);
                }

                outMesh.uv = uvs;
            }

            if ((mesh.Indices != null) && (mesh.Indices.Length > 0))
            {
                int[] indices = new int[mesh.Indices.Length];

                for (int i = 0; i < mesh.Indices.Length; i++)
                {
                    // Each stored index is cast to int, the type Mesh.triangles takes.
                    indices[i] = (int)mesh.Indices[i];
                }

                outMesh.triangles = indices;
            }

            // Bounds are recomputed from the new positions, because a Mesh built from arrays does
            // not carry bounds from the file.
            outMesh.RecalculateBounds();

            return outMesh;

        }
        #endregion
    }
}
