using System;

namespace RenleDex
{
	/// <summary>
	/// Decoder for the body of an OpenCTM MG2 file, and the steps MG2Encoder shares with it
	/// (both sides must restore vertices and smooth normals bit for bit alike).
	/// </summary>
	internal class MG2
	{
		internal static readonly int MG2H = CtmFileReader.getTagInt("MG2H");
		internal static readonly int GIDX = CtmFileReader.getTagInt("GIDX");

		private readonly CtmStreamReader reader;
		private readonly CtmMesh mesh;

		internal MG2(CtmStreamReader reader, CtmMesh mesh)
		{
			this.reader = reader;
			this.mesh = mesh;
		}

		public void Decompress()
		{
			uint vertexCount = mesh.VertexCount;
			uint triangleCount = mesh.TriangleCount;

			ExpectTag(MG2H, "MG2H");
			mesh.VertexPresition = reader.ReadFloat();
			mesh.NormalPresition = reader.ReadFloat();

			Ctmgrid grid = new Ctmgrid();
			for (int a = 0; a < 3; a++) grid.min[a] = reader.ReadFloat();
			for (int a = 0; a < 3; a++) grid.max[a] = reader.ReadFloat();
			int[] division = new int[3];
			for (int a = 0; a < 3; a++)
			{
				grid.division[a] = reader.ReadUint();
				division[a] = (int)grid.division[a];
				grid.msize[a] = (grid.max[a] - grid.min[a]) / grid.division[a];
			}

			// Vertices: x is a delta inside a cell, cell indices are deltas to the previous vertex.
			ExpectTag(MeshDecoder.VERT, "VERT");
			int[] q = new int[vertexCount * 3];
			reader.ReadPackedInts(q, vertexCount, 3, 0);
			ExpectTag(GIDX, "GIDX");
			int[] cells = new int[vertexCount];
			reader.ReadPackedInts(cells, vertexCount, 1, 0);
			for (int i = 1; i < vertexCount; i++)
			{
				cells[i] += cells[i - 1];
				if (cells[i] == cells[i - 1])
					q[i * 3] += q[(i - 1) * 3];
			}
			float[] vertices = RestoreVertices(cells, q, grid.min, grid.msize, division, mesh.VertexPresition);
			Array.Copy(vertices, mesh.Vertices, vertices.Length);

			ExpectTag(MeshDecoder.INDX, "INDX");
			int[] indices = new int[triangleCount * 3];
			reader.ReadPackedInts(indices, triangleCount, 3, 0);
			for (int t = 0; t < triangleCount; t++)
			{
				int i = t * 3;
				if (t > 0)
					indices[i] += indices[i - 3];
				indices[i + 2] += indices[i];
				if (t > 0 && indices[i] == indices[i - 3])
					indices[i + 1] += indices[i - 2];
				else
					indices[i + 1] += indices[i];
			}
			for (int i = 0; i < indices.Length; i++)
				mesh.Indices[i] = (uint)indices[i];

			if (mesh.Normals != null)
			{
				ExpectTag(MeshDecoder.NORM, "NORM");
				int[] packed = new int[vertexCount * 3];
				reader.ReadPackedInts(packed, vertexCount, 3, 0);
				float[] smooth = SmoothNormals(vertices, indices);
				for (int i = 0; i < vertexCount; i++)
					RestoreNormal(packed, smooth, i, mesh.NormalPresition, mesh.Normals);
			}

			for (int m = 0; m < mesh.CtmUvMaps.Length; m++)
			{
				CtmMap map = mesh.CtmUvMaps[m];
				ExpectTag(MeshDecoder.TEXC, "TEXC");
				map.Name = reader.ReadString();
				map.FileName = reader.ReadString();
				ReadMap(map, vertexCount, 2);
			}

			for (int m = 0; m < mesh.CtmAttributeMaps.Length; m++)
			{
				CtmMap map = new CtmMap();
				map.Values = new float[vertexCount * 4];
				mesh.CtmAttributeMaps[m] = map;
				ExpectTag(MeshDecoder.ATTR, "ATTR");
				map.Name = reader.ReadString();
				ReadMap(map, vertexCount, 4);
			}
		}

		private void ExpectTag(int tag, string name)
		{
			if (reader.ReadUint() != (uint)tag)
				throw new BadFormatException("Expected the MG2 block " + name + ".");
		}

		/// <summary>
		/// Precision, then signed per-component deltas of round(value / precision).
		/// </summary>
		private void ReadMap(CtmMap map, uint vertexCount, uint size)
		{
			map.Precision = reader.ReadFloat();
			int[] deltas = new int[vertexCount * size];
			reader.ReadPackedInts(deltas, vertexCount, size, 1);
			int[] value = new int[size];
			for (int i = 0; i < vertexCount; i++)
			{
				for (int k = 0; k < size; k++)
				{
					value[k] += deltas[i * size + k];
					map.Values[i * size + k] = value[k] * map.Precision;
				}
			}
		}

		/// <summary>
		/// Cell c = ix + dx*(iy + dy*iz); q holds each vertex's steps from its cell's origin.
		/// </summary>
		internal static float[] RestoreVertices(int[] cells, int[] q, float[] min, float[] size, int[] division, float precision)
		{
			float[] vertices = new float[cells.Length * 3];
			for (int i = 0; i < cells.Length; i++)
			{
				int c = cells[i];
				int[] cell = { c % division[0], (c / division[0]) % division[1], c / (division[0] * division[1]) };
				for (int a = 0; a < 3; a++)
					vertices[i * 3 + a] = CellOrigin(min, size, a, cell[a]) + q[i * 3 + a] * precision;
			}
			return vertices;
		}

		internal static float CellOrigin(float[] min, float[] size, int axis, int cell)
		{
			return min[axis] + cell * size[axis];
		}

		/// <summary>
		/// Per vertex, the normalised sum of the unit normals of its triangles (zero when it has none).
		/// </summary>
		internal static float[] SmoothNormals(float[] vertices, int[] indices)
		{
			float[] normals = new float[vertices.Length];
			for (int t = 0; t < indices.Length; t += 3)
			{
				int a = indices[t] * 3, b = indices[t + 1] * 3, c = indices[t + 2] * 3;
				float e1x = vertices[b] - vertices[a], e1y = vertices[b + 1] - vertices[a + 1], e1z = vertices[b + 2] - vertices[a + 2];
				float e2x = vertices[c] - vertices[a], e2y = vertices[c + 1] - vertices[a + 1], e2z = vertices[c + 2] - vertices[a + 2];
				float nx = e1y * e2z - e1z * e2y, ny = e1z * e2x - e1x * e2z, nz = e1x * e2y - e1y * e2x;
				float len = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
				if (len > 0f)
				{
					nx /= len;
					ny /= len;
					nz /= len;
				}
				for (int k = 0; k < 3; k++)
				{
					int v = indices[t + k] * 3;
					normals[v] += nx;
					normals[v + 1] += ny;
					normals[v + 2] += nz;
				}
			}
			for (int v = 0; v < normals.Length; v += 3)
			{
				float len = (float)Math.Sqrt(normals[v] * normals[v] + normals[v + 1] * normals[v + 1] + normals[v + 2] * normals[v + 2]);
				if (len > 0f)
				{
					normals[v] /= len;
					normals[v + 1] /= len;
					normals[v + 2] /= len;
				}
			}
			return normals;
		}

		/// <summary>
		/// The frame (x, y, z axes in a 9-array) on vertex i's smooth normal n, or +Z if it has none:
		/// z = n, x = normalise(-n.y, n.x - n.z, n.y), y = n x x.
		/// </summary>
		internal static double[] NormalFrame(float[] smooth, int i)
		{
			double zx = smooth[i * 3], zy = smooth[i * 3 + 1], zz = smooth[i * 3 + 2];
			if (zx == 0.0 && zy == 0.0 && zz == 0.0)
				zz = 1.0;
			double xx = -zy, xy = zx - zz, xz = zy;
			double len = Math.Sqrt(xx * xx + xy * xy + xz * xz);
			xx /= len;
			xy /= len;
			xz /= len;
			return new double[] { xx, xy, xz, zy * xz - zz * xy, zz * xx - zx * xz, zx * xy - zy * xx, zx, zy, zz };
		}

		/// <summary>
		/// Magnitude in steps of precision; polar angle in steps of (pi/2)*precision; azimuth in
		/// 4 steps around the circle while polar is at most 4, else polar steps (none at the pole).
		/// </summary>
		internal static void QuantiseNormal(float[] normals, int from, float[] smooth, int i, float precision, int[] output)
		{
			double nx = normals[from * 3], ny = normals[from * 3 + 1], nz = normals[from * 3 + 2];
			double mag = Math.Sqrt(nx * nx + ny * ny + nz * nz);
			output[i * 3] = (int)Math.Round(mag / precision);
			output[i * 3 + 1] = 0;
			output[i * 3 + 2] = 0;
			if (mag == 0.0)
				return;
			double[] f = NormalFrame(smooth, i);
			double lx = (nx * f[0] + ny * f[1] + nz * f[2]) / mag;
			double ly = (nx * f[3] + ny * f[4] + nz * f[5]) / mag;
			double lz = (nx * f[6] + ny * f[7] + nz * f[8]) / mag;
			int polar = (int)Math.Round(Math.Acos(Math.Max(-1.0, Math.Min(1.0, lz))) / (Math.PI * 0.5 * precision));
			output[i * 3 + 1] = polar;
			if (polar > 0)
			{
				double steps = polar <= 4 ? 4.0 : polar;
				output[i * 3 + 2] = (int)(Math.Round((Math.Atan2(ly, lx) + Math.PI) * steps / (2.0 * Math.PI)) % steps);
			}
		}

		internal static void RestoreNormal(int[] packed, float[] smooth, int i, float precision, float[] normals)
		{
			double mag = packed[i * 3] * (double)precision;
			double polar = packed[i * 3 + 1] * (Math.PI * 0.5 * precision);
			double azimuth = packed[i * 3 + 1] > 0 ? packed[i * 3 + 2] * (2.0 * Math.PI) / (packed[i * 3 + 1] <= 4 ? 4.0 : packed[i * 3 + 1]) - Math.PI : 0.0;
			double lx = Math.Sin(polar) * Math.Cos(azimuth), ly = Math.Sin(polar) * Math.Sin(azimuth), lz = Math.Cos(polar);
			double[] f = NormalFrame(smooth, i);
			for (int a = 0; a < 3; a++)
				normals[i * 3 + a] = (float)(mag * (lx * f[a] + ly * f[3 + a] + lz * f[6 + a]));
		}
	}
}
