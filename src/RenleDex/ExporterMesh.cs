namespace RenleDex
{
	/// <summary>
	/// A mesh to export: flat arrays, 3 floats a vertex or normal, 3 indices a triangle.
	/// </summary>
	public class ExporterMesh
	{
		public float[] vertices;
		public float[] normals;
		public int[] indices;
		public AttributeData[] texcoordinates;
		public AttributeData[] attributs;

		public ExporterMesh(float[] vertices, float[] normals, int[] indices, AttributeData[] uvs, AttributeData[] attrs)
		{
			this.vertices = vertices;
			this.normals = normals;
			this.indices = indices;
			this.texcoordinates = uvs;
			this.attributs = attrs;
		}

		public int getVertexCount() { return vertices.Length / 3; }
		public int getTriangleCount() { return indices.Length / 3; }
		public int getUVCount() { return texcoordinates.Length; }
		public int getAttrCount() { return attributs.Length; }

		/// <summary>
		/// The encoders read 3 floats a vertex, 3 indices a triangle, 2 floats a vertex per UV map
		/// and 4 per attribute map, and index the vertices, so those counts are checked first.
		/// </summary>
		public void checkIntegrity()
		{
			if (vertices.Length % 3 != 0)
				throw new InvalidDataException("The vertex array is not a multiple of 3.");
			if (indices.Length % 3 != 0)
				throw new InvalidDataException("The index array is not a multiple of 3.");
			int vertexCount = getVertexCount();
			foreach (int i in indices)
				if (i < 0 || i >= vertexCount)
					throw new InvalidDataException("Index " + i + " is out of range 0.." + (vertexCount - 1) + ".");
			foreach (AttributeData uv in texcoordinates)
				if (uv.values.Length != vertexCount * 2)
					throw new InvalidDataException("A UV map does not have 2 values a vertex.");
			foreach (AttributeData attr in attributs)
				if (attr.values.Length != vertexCount * 4)
					throw new InvalidDataException("An attribute map does not have 4 values a vertex.");
		}
	}
}
