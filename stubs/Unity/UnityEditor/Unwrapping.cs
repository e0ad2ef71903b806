// Stand-in for Unity's UnityEditor.Unwrapping, UnwrapParam and MeshUtility: per-triangle charts packed in a grid (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
	public struct UnwrapParam
	{
		public float angleError;
		public float areaError;
		public float hardAngle;
		public float packMargin;

		public static void SetDefaults(out UnwrapParam param)
		{
			param.angleError = 0.08f;
			param.areaError = 0.15f;
			param.hardAngle = 88f;
			param.packMargin = 1f / 256f;
		}
	}

	public static class Unwrapping
	{
		public static Vector2[] GeneratePerTriangleUV(Mesh src)
		{
			UnwrapParam p;
			UnwrapParam.SetDefaults(out p);
			return GeneratePerTriangleUV(src, p);
		}

		// Each triangle is laid flat with its true edge lengths (longest edge along x), all at one
		// scale, and placed in its own cell of a square grid, packMargin apart from its neighbours.
		public static Vector2[] GeneratePerTriangleUV(Mesh src, UnwrapParam settings)
		{
			Vector3[] v = src.vertices;
			int[] tris = src.triangles;
			int n = tris.Length / 3;
			Vector2[] uv = new Vector2[n * 3];
			if (n == 0) return uv;
			Vector2[] flat = new Vector2[n * 3];
			int[] order = new int[n * 3];
			float maxExtent = 0f;
			for (int t = 0; t < n; t++)
			{
				// Rotate the corners so the longest edge runs from corner a to corner b.
				int start = 0;
				float best = -1f;
				for (int k = 0; k < 3; k++)
				{
					float len = (v[tris[t * 3 + (k + 1) % 3]] - v[tris[t * 3 + k]]).magnitude;
					if (len > best) { best = len; start = k; }
				}
				int ia = t * 3 + start, ib = t * 3 + (start + 1) % 3, ic = t * 3 + (start + 2) % 3;
				Vector3 a = v[tris[ia]], b = v[tris[ib]], c = v[tris[ic]];
				float ab = (b - a).magnitude;
				float x = 0f, y = 0f;
				if (ab > 0f)
				{
					Vector3 dir = (b - a) / ab;
					x = Vector3.Dot(c - a, dir);
					y = (c - a - dir * x).magnitude;
				}
				flat[ia] = new Vector2(0f, 0f);
				flat[ib] = new Vector2(ab, 0f);
				flat[ic] = new Vector2(x, y);
				maxExtent = Mathf.Max(maxExtent, Mathf.Max(ab, y));
			}
			int cols = Mathf.CeilToInt(Mathf.Sqrt(n));
			float cell = 1f / cols;
			float margin = Mathf.Max(0f, settings.packMargin);
			if (margin > cell * 0.5f) margin = cell * 0.5f;
			float usable = cell - margin;
			float scale = maxExtent > 0f ? usable / maxExtent : 0f;
			for (int t = 0; t < n; t++)
			{
				Vector2 origin = new Vector2((t % cols) * cell + margin * 0.5f, (t / cols) * cell + margin * 0.5f);
				for (int k = 0; k < 3; k++) uv[t * 3 + k] = origin + flat[t * 3 + k] * scale;
			}
			return uv;
		}

		public static void GenerateSecondaryUVSet(Mesh src)
		{
			MeshUtility.SetPerTriangleUV2(src, GeneratePerTriangleUV(src));
		}

		public static void GenerateSecondaryUVSet(Mesh src, UnwrapParam settings)
		{
			MeshUtility.SetPerTriangleUV2(src, GeneratePerTriangleUV(src, settings));
		}
	}

	public static class MeshUtility
	{
		// Gives every triangle corner its own vertex (copying the other channels) so each corner can
		// take its own uv2; submeshes keep their triangles in order.
		public static void SetPerTriangleUV2(Mesh src, Vector2[] triUV)
		{
			int[][] subs = new int[src.subMeshCount][];
			int total = 0;
			for (int s = 0; s < subs.Length; s++) { subs[s] = src.GetTriangles(s); total += subs[s].Length; }
			if (triUV == null || triUV.Length != total) throw new ArgumentException("SetPerTriangleUV2: expected " + total + " UVs (3 per triangle), got " + (triUV == null ? 0 : triUV.Length));
			Vector3[] v = src.vertices;
			Vector3[] nrm = src.normals;
			Vector4[] tan = src.tangents;
			Vector2[] uv = src.uv;
			Color[] col = src.colors;
			bool hasN = nrm != null && nrm.Length == v.Length, hasT = tan != null && tan.Length == v.Length;
			bool hasUV = uv != null && uv.Length == v.Length, hasC = col != null && col.Length == v.Length;
			Vector3[] nv = new Vector3[total];
			Vector3[] nn = hasN ? new Vector3[total] : null;
			Vector4[] nt = hasT ? new Vector4[total] : null;
			Vector2[] nu = hasUV ? new Vector2[total] : null;
			Color[] nc = hasC ? new Color[total] : null;
			int[][] newSubs = new int[subs.Length][];
			int w = 0;
			for (int s = 0; s < subs.Length; s++)
			{
				newSubs[s] = new int[subs[s].Length];
				for (int i = 0; i < subs[s].Length; i++, w++)
				{
					int o = subs[s][i];
					nv[w] = v[o];
					if (hasN) nn[w] = nrm[o];
					if (hasT) nt[w] = tan[o];
					if (hasUV) nu[w] = uv[o];
					if (hasC) nc[w] = col[o];
					newSubs[s][i] = w;
				}
			}
			int subCount = subs.Length;
			src.Clear();
			src.vertices = nv;
			if (hasN) src.normals = nn;
			if (hasT) src.tangents = nt;
			if (hasUV) src.uv = nu;
			if (hasC) src.colors = nc;
			src.uv2 = (Vector2[])triUV.Clone();
			src.subMeshCount = subCount;
			for (int s = 0; s < subCount; s++) src.SetTriangles(newSubs[s], s);
			src.RecalculateBounds();
		}
	}
}
