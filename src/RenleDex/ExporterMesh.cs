namespace RenleDex
{
	// A mesh to export: flat arrays, 3 floats a vertex or normal, 3 indices a triangle.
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
		public bool hasNormals() { return normals != null; }

		public void checkIntegrity()
		{
			if (vertices == null || vertices.Length == 0 || vertices.Length % 3 != 0)
				throw new InvalidDataException("The vertex array is missing, empty or not a multiple of 3.");
			if (indices == null || indices.Length == 0 || indices.Length % 3 != 0)
				throw new InvalidDataException("The index array is missing, empty or not a multiple of 3.");
			if (texcoordinates == null || attributs == null)
				throw new InvalidDataException("The UV and attribute map arrays must not be null.");
			int vertexCount = getVertexCount();
			foreach (int i in indices)
				if (i < 0 || i >= vertexCount)
					throw new InvalidDataException("Index " + i + " is out of range 0.." + (vertexCount - 1) + ".");
			checkValues(vertices, "vertex");
			if (normals != null)
			{
				if (normals.Length != vertices.Length)
					throw new InvalidDataException("There must be one normal a vertex.");
				checkValues(normals, "normal");
			}
			foreach (AttributeData uv in texcoordinates)
				checkMap(uv, vertexCount * 2, "UV");
			foreach (AttributeData attr in attributs)
				checkMap(attr, vertexCount * 4, "attribute");
		}

		static void checkMap(AttributeData map, int length, string what)
		{
			if (map == null || map.values == null || map.values.Length != length)
				throw new InvalidDataException("A " + what + " map is missing or does not have " + length + " values.");
			if (!(map.precision > 0f) || float.IsInfinity(map.precision))
				throw new InvalidDataException("A " + what + " map has precision " + map.precision + ".");
			checkValues(map.values, what);
		}

		static void checkValues(float[] values, string what)
		{
			foreach (float v in values)
				if (float.IsNaN(v) || float.IsInfinity(v))
					throw new InvalidDataException("A " + what + " value is not finite.");
		}
	}
}
