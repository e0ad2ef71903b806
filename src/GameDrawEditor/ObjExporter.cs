/*
 * Turns a mesh into Wavefront OBJ text and writes it to a file. MeshToString first mirrors the
 * mesh on x through MeshUtil.FlipMesh. It then writes a group line, per-vertex lines for
 * positions, normals, UVs and colors, and one face block per submesh headed by its material name.
 * The MeshFilter overloads take the mesh and materials from the filter and its Renderer, and
 * MeshToFile sends the text to a file, appending or overwriting.
 */
using System;
using System.IO;
using UnityEngine;
using GameDraw;

namespace GameDrawEditor
{
	public class ObjExporter
	{
		public static string MeshToString(Mesh sourceMesh,Material[] mats)
		{
			
			// Negates every x coordinate, so the exported geometry is the mirror image of the mesh
			// in Unity's axes.
			Mesh m = MeshUtil.FlipMesh (sourceMesh,new Vector3(-1, 1, 1));
			
			
			System.Text.StringBuilder meshString = new System.Text.StringBuilder();

			meshString.Append("g "+ m.name).Append("\n");

			foreach(Vector3 v in m.vertices) {
				// The invariant culture keeps a dot as the decimal separator, so 1.5 is written as
				// "1.5" in every locale.
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "v {0} {1} {2}\n", v.x, v.y,v.z));
			}
			meshString.Append("\n");

			foreach(Vector3 v in m.normals) {
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", v.x, v.y,v.z));
			}
			meshString.Append("\n");

			foreach (Vector2 v in m.uv) {
			
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vt {0} {1}\n", v.x, v.y));
			}
			meshString.Append("\n");

			foreach (Vector2 v in m.uv2) {
			
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vt1 {0} {1}\n", v.x, v.y));
			}
			meshString.Append("\n");

			foreach (Vector2 v in m.uv2) {
			
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vt2 {0} {1}\n", v.x, v.y));
			}
			meshString.Append("\n");

			foreach (Color v in m.colors) {
			
				meshString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vc {0} {1} {2} {3}\n",v.r, v.g, v.b,v.a));
			}
		// Submesh n takes the material at index n, so mats needs at least subMeshCount entries.
		for(int sub = 0; sub < m.subMeshCount; sub ++) 
			{
				meshString.Append("\n");
				meshString.Append("usemtl ").Append(mats[sub].name).Append("\n");
				meshString.Append("usemap ").Append(mats[sub].name).Append("\n");
				
				int[] triangles = m.GetTriangles(sub);
				for (int i = 0; i < triangles.Length; i+= 3) {
					// OBJ indices start at 1, so triangle index 0 is written as 1; the same number
					// serves position, UV and normal because the arrays are parallel per vertex.
					meshString.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", 
					                                triangles [i]+1, triangles [i + 1]+1, triangles [i + 2]+1));
				}
			}

			return meshString.ToString();
		}


		public static string MeshToString(MeshFilter mf) 
		{

			Mesh m = mf.sharedMesh;
			// Materials come from the Renderer on the same GameObject as the filter.
			Material[] mats = mf.GetComponent<Renderer>().sharedMaterials;

		return	MeshToString (m, mats);



		}
		
		public static void MeshToFile(MeshFilter mf, string filename, bool append) 
		{

			try{
			// When append is true, the text is added to the end of an existing file; when false,
			// the file is replaced.
			using(StreamWriter sw = new StreamWriter(filename,append)) 
				{
					sw.WriteLine(MeshToString(mf));
				}
			}
			catch(Exception){
			}
		}

		
		public static void MeshToFile(Mesh m,Material[] mats, string filename, bool append) 
		{
			
			try{
				using(StreamWriter sw = new StreamWriter(filename,append)) 
				{
					sw.WriteLine(MeshToString(m,mats));
				}
			}
			catch(Exception){
			}
		}
	}
}
