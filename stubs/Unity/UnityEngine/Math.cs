// Stand-in for Unity's UnityEngine.Mathf, Random and Debug (the host, Unity, cannot run here).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Wraps System.Math in single precision, beside static Random and Debug helpers.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Max(params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}

		public static float Clamp(float value, float min, float max) { if (value < min) value = min; else if (value > max) value = max; return value; }
		public static float Clamp01(float value) { if (value < 0f) return 0f; if (value > 1f) return 1f; return value; }

		public static bool Approximately(float a, float b) { return Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f); }

		public static int NextPowerOfTwo(int value)
		{
			if (value <= 0) return 0;
			value--;
			value |= value >> 1; value |= value >> 2; value |= value >> 4; value |= value >> 8; value |= value >> 16;
			return value + 1;
		}
	}

	public static class Random
	{
		/// <summary>
		/// One System.Random serves the whole run and nothing here sets its seed, unlike Unity's
		/// Random.InitState.
		/// </summary>
		static System.Random rng = new System.Random();

		// Inclusive of both 0 and 1, as Unity's.
		public static float value { get { return rng.Next(0, 0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (min < max) return min + rng.Next(max - min);
			if (min > max) return max + 1 + rng.Next(min - max);
			return min;
		}
	}

	/// <summary>
	/// These write to standard output with a text prefix, unlike Unity, which shows entries in its
	/// Console window.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + (message == null ? "Null" : message.ToString())); }
		public static void LogError(object message) { Console.WriteLine("Error: " + (message == null ? "Null" : message.ToString())); }
	}
}
