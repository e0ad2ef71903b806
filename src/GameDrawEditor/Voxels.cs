using System.Collections.Generic;
using UnityEngine;

namespace GameDrawEditor
{
	public class MarchingCubeVisualizer
	{
		public Renderer renderer;
		public int sizeX, sizeY, sizeZ;
	}

	/// <summary>
	/// Marching over a voxel grid, each cube split into six tetrahedra along its main diagonal (no case
	/// tables). The grid is placed in a cube of side length * gridSize centred on the origin; cells
	/// outside the grid count as empty, so the surface is closed.
	/// </summary>
	public class Voxels
	{
		public float gridSize = 1f;
		public int length;
		public float Isolevel = 0.5f;
		public List<Triangle> triangles = new List<Triangle>();

		static readonly int[,] tetrahedra = { { 0, 1, 3, 7 }, { 0, 1, 5, 7 }, { 0, 2, 3, 7 }, { 0, 2, 6, 7 }, { 0, 4, 5, 7 }, { 0, 4, 6, 7 } };

		public void Load(float[,,] voxels)
		{
			triangles.Clear();
			int nx = voxels.GetLength(0), ny = voxels.GetLength(1), nz = voxels.GetLength(2);
			int n = Mathf.Max(nx, Mathf.Max(ny, nz));
			float cell = gridSize * (length > 0 ? length : n) / n;
			Vector3 origin = new Vector3(nx, ny, nz) * (-0.5f * cell);
			var p = new Vector3[8];
			var v = new float[8];
			for (int x = -1; x < nx; x++)
				for (int y = -1; y < ny; y++)
					for (int z = -1; z < nz; z++)
					{
						for (int k = 0; k < 8; k++)
						{
							int cx = x + (k & 1), cy = y + ((k >> 1) & 1), cz = z + ((k >> 2) & 1);
							p[k] = origin + new Vector3(cx + 0.5f, cy + 0.5f, cz + 0.5f) * cell;
							v[k] = Sample(voxels, cx, cy, cz);
						}
						for (int t = 0; t < 6; t++)
							March(p, v, tetrahedra[t, 0], tetrahedra[t, 1], tetrahedra[t, 2], tetrahedra[t, 3]);
					}
		}

		internal static float Sample(float[,,] voxels, int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= voxels.GetLength(0) || y >= voxels.GetLength(1) || z >= voxels.GetLength(2))
				return 0;
			return voxels[x, y, z];
		}

		void March(Vector3[] p, float[] v, int a, int b, int c, int d)
		{
			int[] c4 = { a, b, c, d };
			var inside = new List<int>(4);
			var outside = new List<int>(4);
			foreach (int i in c4)
				(v[i] > Isolevel ? inside : outside).Add(i);
			if (inside.Count == 0 || outside.Count == 0)
				return;
			Vector3 solid = Vector3.zero;
			foreach (int i in inside)
				solid += p[i];
			solid /= inside.Count;
			if (inside.Count == 2)
			{
				Vector3 q0 = Cross(p, v, inside[0], outside[0]), q1 = Cross(p, v, inside[0], outside[1]);
				Vector3 q2 = Cross(p, v, inside[1], outside[1]), q3 = Cross(p, v, inside[1], outside[0]);
				Add(q0, q1, q2, solid);
				Add(q0, q2, q3, solid);
			}
			else
			{
				List<int> one = inside.Count == 1 ? inside : outside, three = inside.Count == 1 ? outside : inside;
				Add(Cross(p, v, one[0], three[0]), Cross(p, v, one[0], three[1]), Cross(p, v, one[0], three[2]), solid);
			}
		}

		Vector3 Cross(Vector3[] p, float[] v, int i, int j)
		{
			float t = (Isolevel - v[i]) / (v[j] - v[i]);
			return p[i] + (p[j] - p[i]) * t;
		}

		/// <summary>
		/// Winds the triangle so that its normal (Unity's: cross(b - a, c - a)) points away from the solid.
		/// </summary>
		void Add(Vector3 a, Vector3 b, Vector3 c, Vector3 solid)
		{
			if (Vector3.Dot(Vector3.Cross(b - a, c - a), solid - (a + b + c) / 3f) > 0)
			{
				Vector3 s = b;
				b = c;
				c = s;
			}
			triangles.Add(new Triangle { pointOne = a, pointTwo = b, pointThree = c });
		}
	}

	public class Triangle
	{
		public Vector3 pointOne, pointTwo, pointThree;
	}

	/// <summary>
	/// Naive surface nets: one vertex in each cell whose corners straddle the iso level, and one quad
	/// for each grid edge that crosses it. Sample i sits in the middle of voxel i, and the voxels fill
	/// the bounds; cells outside the grid count as empty, so the surface is closed. Corner type 0
	/// (smooth) puts the vertex at the mean of the cell's edge crossings, 1 (sharp) at the cell's
	/// centre, which keeps the voxels' blocky corners.
	/// </summary>
	public class NaiveSurfaceNets
	{
		public const float isoLevel = 0.5f;

		public void UpdateMesh(Vector3 resolution, float[,,] voxels, Bounds bounds, Mesh mesh, int cornerType)
		{
			int[] n = { voxels.GetLength(0), voxels.GetLength(1), voxels.GetLength(2) };
			Vector3 scale = new Vector3(bounds.size.x / n[0], bounds.size.y / n[1], bounds.size.z / n[2]);
			// Cell (x, y, z) spans samples x..x+1, ...; cells run from -1 to n-1 on each axis.
			var index = new int[n[0] + 1, n[1] + 1, n[2] + 1];
			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			var v = new float[8];
			for (int x = -1; x < n[0]; x++)
				for (int y = -1; y < n[1]; y++)
					for (int z = -1; z < n[2]; z++)
					{
						int solid = 0;
						for (int k = 0; k < 8; k++)
						{
							v[k] = Voxels.Sample(voxels, x + (k & 1), y + ((k >> 1) & 1), z + ((k >> 2) & 1));
							if (v[k] > isoLevel)
								solid++;
						}
						index[x + 1, y + 1, z + 1] = -1;
						if (solid == 0 || solid == 8)
							continue;
						Vector3 p = new Vector3(0.5f, 0.5f, 0.5f);
						if (cornerType == 0)
						{
							Vector3 sum = Vector3.zero;
							int count = 0;
							for (int k = 0; k < 8; k++)
								for (int axis = 0; axis < 3; axis++)
								{
									int j = k | (1 << axis);
									if (j == k || (v[k] > isoLevel) == (v[j] > isoLevel))
										continue;
									Vector3 a = Corner(k), b = Corner(j);
									sum += a + (b - a) * ((isoLevel - v[k]) / (v[j] - v[k]));
									count++;
								}
							p = sum / count;
						}
						p += new Vector3(x, y, z);
						index[x + 1, y + 1, z + 1] = vertices.Count;
						vertices.Add(bounds.min + Vector3.Scale(p + new Vector3(0.5f, 0.5f, 0.5f), scale));
					}
			// Each sample edge from s to s + axis that crosses the level gets the quad of the four cells around it.
			var s = new int[3];
			for (s[0] = -1; s[0] < n[0]; s[0]++)
				for (s[1] = -1; s[1] < n[1]; s[1]++)
					for (s[2] = -1; s[2] < n[2]; s[2]++)
						for (int a = 0; a < 3; a++)
						{
							int b = (a + 1) % 3, c = (a + 2) % 3;
							if (s[b] < 0 || s[c] < 0)
								continue;
							bool inside = Voxels.Sample(voxels, s[0], s[1], s[2]) > isoLevel;
							if (inside == Voxels.Sample(voxels, s[0] + (a == 0 ? 1 : 0), s[1] + (a == 1 ? 1 : 0), s[2] + (a == 2 ? 1 : 0)) > isoLevel)
								continue;
							int[] q = new int[4];
							for (int i = 0; i < 4; i++)
							{
								int[] cell = { s[0], s[1], s[2] };
								cell[b] -= (i == 0 || i == 3) ? 1 : 0;
								cell[c] -= (i == 0 || i == 1) ? 1 : 0;
								q[i] = index[cell[0] + 1, cell[1] + 1, cell[2] + 1];
							}
							// (q0, q1, q2) turns from axis b to axis c, so its normal points along +a:
							// kept when the solid is behind (at s), flipped when it is in front.
							if (inside)
								triangles.AddRange(new int[] { q[0], q[1], q[2], q[0], q[2], q[3] });
							else
								triangles.AddRange(new int[] { q[0], q[2], q[1], q[0], q[3], q[2] });
						}
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateBounds();
		}

		static Vector3 Corner(int k)
		{
			return new Vector3(k & 1, (k >> 1) & 1, (k >> 2) & 1);
		}
	}

	/// <summary>
	/// Morphological closing with a 3x3x3 box: a dilation (the max of each voxel's neighbourhood) then an
	/// erosion (the min), each done one axis at a time. Gaps and dents one voxel wide are filled; the
	/// solid never shrinks. The grid is padded by one voxel while filtering, so shapes touching its
	/// border are not eaten, and cut back afterwards: the size stays the same.
	/// </summary>
	public static class ClosingFilter
	{
		public static float[,,] Apply(float[,,] voxels, Vector3 size, out Vector3 newSize)
		{
			int nx = voxels.GetLength(0), ny = voxels.GetLength(1), nz = voxels.GetLength(2);
			var grid = new float[nx + 2, ny + 2, nz + 2];
			for (int x = 0; x < nx; x++)
				for (int y = 0; y < ny; y++)
					for (int z = 0; z < nz; z++)
						grid[x + 1, y + 1, z + 1] = voxels[x, y, z];
			for (int axis = 0; axis < 3; axis++)
				grid = Filter(grid, axis, true);
			for (int axis = 0; axis < 3; axis++)
				grid = Filter(grid, axis, false);
			var result = new float[nx, ny, nz];
			for (int x = 0; x < nx; x++)
				for (int y = 0; y < ny; y++)
					for (int z = 0; z < nz; z++)
						result[x, y, z] = grid[x + 1, y + 1, z + 1];
			newSize = size;
			return result;
		}

		/// <summary>
		/// Max (dilate) or min (erode) of each voxel and its two neighbours along one axis; outside is empty.
		/// </summary>
		static float[,,] Filter(float[,,] g, int axis, bool dilate)
		{
			int nx = g.GetLength(0), ny = g.GetLength(1), nz = g.GetLength(2);
			int dx = axis == 0 ? 1 : 0, dy = axis == 1 ? 1 : 0, dz = axis == 2 ? 1 : 0;
			var r = new float[nx, ny, nz];
			for (int x = 0; x < nx; x++)
				for (int y = 0; y < ny; y++)
					for (int z = 0; z < nz; z++)
					{
						float before = x - dx < 0 || y - dy < 0 || z - dz < 0 ? 0 : g[x - dx, y - dy, z - dz];
						float after = x + dx >= nx || y + dy >= ny || z + dz >= nz ? 0 : g[x + dx, y + dy, z + dz];
						float m = g[x, y, z];
						r[x, y, z] = dilate ? Mathf.Max(m, Mathf.Max(before, after)) : Mathf.Min(m, Mathf.Min(before, after));
					}
			return r;
		}
	}
}
