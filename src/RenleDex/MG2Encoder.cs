/*
 * Encodes a mesh in the MG2 layout: vertices are placed in a grid over their bounding box,
 * quantised from their cell's origin, sorted by cell and x, and written as cell and x deltas;
 * triangles are renumbered, rotated, sorted and delta coded. Normals and texture and attribute
 * maps follow in the same vertex order. The permutation order and its inverse newIndex tie every
 * section to that one sequence.
 */
using System;

namespace RenleDex
{
	/// <summary>
	/// Writes the MG2 body (see MG2, which reads it): vertices sorted into a grid and quantised,
	/// triangles sorted and delta coded, normals in a frame on the smooth normal, maps as deltas.
	/// </summary>
	public class MG2Encoder : MeshEncoder
	{
		public const float STANDARD_VERTEX_PRECISION = 1f / 1024f;
		public const float STANDARD_NORMAL_PRECISION = 1f / 256f;
		private static readonly int MG2_TAG = CtmFileReader.getTagInt("MG2\0");

		/// <summary>
		/// Readonly with no constructor here, so every encoder uses the standard steps.
		/// </summary>
		public readonly float vertexPrecision = STANDARD_VERTEX_PRECISION;
		public readonly float normalPrecision = STANDARD_NORMAL_PRECISION;

		public int getTag()
		{
			return MG2_TAG;
		}

		public int getFormatVersion()
		{
			return 5;
		}

		public void encode(ExporterMesh m, CtmOutputStream output)
		{
			int vertexCount = m.getVertexCount();
			int triangleCount = m.getTriangleCount();
			ExporterGrid grid = setupGrid(m.vertices, vertexCount);
			float[] min = grid.getMin();
			float[] size = grid.getSize();
			int[] division = grid.getDivision();

			// Cell and steps from the cell's origin of each vertex.
			int[] cells = new int[vertexCount];
			int[] q = new int[vertexCount * 3];
			int[] cell = new int[3];
			for (int i = 0; i < vertexCount; i++)
			{
				for (int a = 0; a < 3; a++)
				{
					float v = m.vertices[i * 3 + a];
					// The clamp keeps a vertex whose floor reaches division[a] in the last cell,
					// with q then counted from that cell's origin; an axis whose size is not
					// positive puts every vertex in cell 0.
					cell[a] = size[a] > 0f ? Math.Max(0, Math.Min(division[a] - 1, (int)Math.Floor((v - min[a]) / size[a]))) : 0;
					q[i * 3 + a] = (int)Math.Round(((double)v - MG2.CellOrigin(min, size, a, cell[a])) / vertexPrecision);
				}
				// x varies fastest: divisions 10,5,3 and cell (2,1,0) give 2 + 10*(1 + 5*0) = 12.
				cells[i] = cell[0] + division[0] * (cell[1] + division[1] * cell[2]);
			}

			// Grid order: by cell, then by x.
			int[] order = new int[vertexCount];
			for (int i = 0; i < vertexCount; i++) order[i] = i;
			// Ties end on the original index because Array.Sort is unstable, keeping the order
			// deterministic.
			Array.Sort(order, (a, b) => cells[a] != cells[b] ? cells[a].CompareTo(cells[b]) : q[a * 3] != q[b * 3] ? q[a * 3].CompareTo(q[b * 3]) : a.CompareTo(b));
			int[] newIndex = new int[vertexCount];
			int[] sortedCells = new int[vertexCount];
			int[] sortedQ = new int[vertexCount * 3];
			for (int k = 0; k < vertexCount; k++)
			{
				newIndex[order[k]] = k;
				sortedCells[k] = cells[order[k]];
				Array.Copy(q, order[k] * 3, sortedQ, k * 3, 3);
			}

			int[] vert = (int[])sortedQ.Clone();
			int[] gidx = new int[vertexCount];
			// Reads only sortedQ, so the loop direction does not matter; x becomes a non-negative
			// step from the previous vertex in the same cell, while y, z and each cell's first x
			// stay offsets from the cell origin.
			for (int k = vertexCount - 1; k > 0; k--)
			{
				if (sortedCells[k] == sortedCells[k - 1])
					vert[k * 3] -= sortedQ[(k - 1) * 3];
				// Non-negative since vertices are sorted by cell.
				gidx[k] = sortedCells[k] - sortedCells[k - 1];
			}
			gidx[0] = sortedCells[0];

			// Triangles: smallest index first (winding kept), then sorted.
			int[] rotated = new int[triangleCount * 3];
			for (int t = 0; t < triangleCount; t++)
			{
				int i0 = newIndex[m.indices[t * 3]], i1 = newIndex[m.indices[t * 3 + 1]], i2 = newIndex[m.indices[t * 3 + 2]];
				// Rotation keeps winding: (5,2,7) becomes (2,7,5) and (5,7,2) becomes (2,5,7); i0
				// stays first when it ties for smallest.
				if (i1 < i0 && i1 <= i2)
				{
					int s = i0;
					i0 = i1;
					i1 = i2;
					i2 = s;
				}
				else if (i2 < i0 && i2 < i1)
				{
					int s = i0;
					i0 = i2;
					i2 = i1;
					i1 = s;
				}
				rotated[t * 3] = i0;
				rotated[t * 3 + 1] = i1;
				rotated[t * 3 + 2] = i2;
			}
			int[] triOrder = new int[triangleCount];
			for (int t = 0; t < triangleCount; t++) triOrder[t] = t;
			Array.Sort(triOrder, (a, b) =>
			{
				for (int k = 0; k < 3; k++)
					if (rotated[a * 3 + k] != rotated[b * 3 + k])
						return rotated[a * 3 + k].CompareTo(rotated[b * 3 + k]);
				return 0;
			});
			int[] triangles = new int[triangleCount * 3];
			for (int t = 0; t < triangleCount; t++)
				Array.Copy(rotated, triOrder[t] * 3, triangles, t * 3, 3);
			int[] indx = new int[triangleCount * 3];
			for (int t = 0; t < triangleCount; t++)
			{
				int i = t * 3;
				// When the first index repeats, the second is coded against the previous second,
				// else against its own first: (2,5,7) then (2,6,9) gives 0, 1, 7.
				bool shared = t > 0 && triangles[i] == triangles[i - 3];
				indx[i] = t > 0 ? triangles[i] - triangles[i - 3] : triangles[i];
				indx[i + 1] = shared ? triangles[i + 1] - triangles[i - 2] : triangles[i + 1] - triangles[i];
				indx[i + 2] = triangles[i + 2] - triangles[i];
			}

			output.writeLittleInt(MG2.MG2H);
			output.writeLittleFloat(vertexPrecision);
			output.writeLittleFloat(normalPrecision);
			grid.writeToStream(output);
			output.writeLittleInt(MeshDecoder.VERT);
			output.writePackedInts(vert, vertexCount, 3, false);
			output.writeLittleInt(MG2.GIDX);
			output.writePackedInts(gidx, vertexCount, 1, false);
			output.writeLittleInt(MeshDecoder.INDX);
			output.writePackedInts(indx, triangleCount, 3, false);

			if (m.normals != null)
			{
				// The frame is built on the mesh as the reader restores it.
				float[] restored = MG2.RestoreVertices(sortedCells, sortedQ, min, size, division, vertexPrecision);
				float[] smooth = MG2.SmoothNormals(restored, triangles);
				int[] norm = new int[vertexCount * 3];
				for (int k = 0; k < vertexCount; k++)
					MG2.QuantiseNormal(m.normals, order[k], smooth, k, normalPrecision, norm);
				output.writeLittleInt(MeshDecoder.NORM);
				output.writePackedInts(norm, vertexCount, 3, false);
			}

			foreach (AttributeData uv in m.texcoordinates)
			{
				output.writeLittleInt(MeshDecoder.TEXC);
				output.writeString(uv.name);
				output.writeString(uv.materialName);
				writeMap(uv, order, 2, output);
			}
			foreach (AttributeData attr in m.attributs)
			{
				output.writeLittleInt(MeshDecoder.ATTR);
				output.writeString(attr.name);
				writeMap(attr, order, 4, output);
			}
		}

		/// <summary>
		/// Precision, then signed per-component deltas of round(value / precision), in grid order.
		/// </summary>
		private static void writeMap(AttributeData map, int[] order, int size, CtmOutputStream output)
		{
			output.writeLittleFloat(map.precision);
			int[] deltas = new int[order.Length * size];
			int[] previous = new int[size];
			for (int k = 0; k < order.Length; k++)
			{
				for (int c = 0; c < size; c++)
				{
					// Math.Round takes halves to even; previous starts at zero, so with precision
					// 0.5 the values 1.0 and 1.6 give deltas 2 then 1.
					int v = (int)Math.Round((double)map.values[order[k] * size + c] / map.precision);
					deltas[k * size + c] = v - previous[c];
					previous[c] = v;
				}
			}
			output.writePackedInts(deltas, order.Length, size, true);
		}

		/// <summary>
		/// The bounding box, cut into about one cell per 100 vertices; a longer side gets more cells.
		/// </summary>
		private static ExporterGrid setupGrid(float[] vertices, int vertexCount)
		{
			float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
			float[] max = { float.MinValue, float.MinValue, float.MinValue };
			for (int i = 0; i < vertexCount; i++)
			{
				for (int a = 0; a < 3; a++)
				{
					min[a] = Math.Min(min[a], vertices[i * 3 + a]);
					max[a] = Math.Max(max[a], vertices[i * 3 + a]);
				}
			}
			double longest = Math.Max(max[0] - min[0], Math.Max(max[1] - min[1], max[2] - min[2]));
			// The cube root of vertexCount/100, at least one: 100000 vertices give 10 cells on the
			// longest side.
			double cellsAlongLongest = Math.Max(1.0, Math.Pow(vertexCount / 100.0, 1.0 / 3.0));
			int[] division = new int[3];
			for (int a = 0; a < 3; a++)
				division[a] = longest > 0.0 ? Math.Max(1, Math.Min(256, (int)Math.Ceiling((max[a] - min[a]) / longest * cellsAlongLongest))) : 1;
			return new ExporterGrid(min, max, division);
		}
	}
}
