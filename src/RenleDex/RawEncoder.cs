/*
 * Writes a mesh as tagged blocks in a fixed order: indices after INDX, vertices after VERT, then
 * normals after NORM when present. Next comes one TEXC block per texture coordinate set, carrying
 * its name and material name, and one ATTR block per attribute, carrying its name. getTag and
 * getFormatVersion identify the format.
 */
using UnityEngine;

namespace RenleDex
{
	public class RawEncoder : MeshEncoder
	{
		public virtual void encode (ExporterMesh m, CtmOutputStream output)
		{
			int vertexCount = m.getVertexCount();			
			
			output.writeLittleInt(MeshDecoder.INDX);
			this.writeIndicies(m.indices, output);
			output.writeLittleInt(MeshDecoder.VERT);
			this.writeFloatArray(m.vertices, output, vertexCount * 3,  1);
			
			if (m.normals != null)
			{
				output.writeLittleInt(MeshDecoder.NORM);
				this.writeFloatArray(m.normals,  output, vertexCount,  3);
			}

			foreach(var uv in m.texcoordinates) 
			{
				output.writeLittleInt(MeshDecoder.TEXC);
				output.writeString(uv.name);
				output.writeString(uv.materialName);
				this.writeFloatArray(uv.values,  output, vertexCount,  2);
			}
			foreach(var attr in m.attributs) 
			{
				output.writeLittleInt(MeshDecoder.ATTR);
				output.writeString(attr.name);
				this.writeFloatArray(attr.values,  output, vertexCount,  4);
			}
		}
		
		protected virtual void writeIndicies(int[] indices, CtmOutputStream output)
		{
			output.writeLittleIntArray(indices);
		}
		
		protected virtual void writeFloatArray(float[] array, CtmOutputStream output, int count, int size)
		{
			// count and size are not used here; the whole array is written.
			output.writeLittleFloatArray(array);
		}
		
		public virtual int getTag ()
		{
			return RawDecoder.RAW_TAG;
		}
		
		public virtual int getFormatVersion ()
		{
			return 5;
		}
	}
}
