// Stand-in for Unity's UnityEngine.Texture, Texture2D and TextureFormat (the host, Unity, cannot run here).
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

	public class Texture : Object { }

	public sealed class Texture2D : Texture
	{
		// A new texture's content as Unity fills it.
		static readonly Color32 s_Blank = new Color32(205, 205, 205, 205);

		int m_Width, m_Height;
		TextureFormat m_Format;
		/// <summary>
		/// Kept only so that LoadImage and PackTextures can pass it on when they re-initialise the
		/// texture; unlike Unity, no smaller mip levels are ever built.
		/// </summary>
		bool m_MipMap;
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Init(width, height, format, mipmap); }

		void Init(int w, int h, TextureFormat format, bool mipmap)
		{
			m_Width = Math.Max(w, 0);
			m_Height = Math.Max(h, 0);
			m_Format = format;
			m_MipMap = mipmap;
			m_Pixels = new Color32[m_Width * m_Height];
			Color32 blank = Store(s_Blank);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
		}

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.m_Pixels = (Color32[])m_Pixels.Clone();
			return t;
		}

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }

		// What the format keeps of a colour: 8 bits per channel, no alpha for RGB formats.
		Color32 Store(Color32 c)
		{
			if (m_Format == TextureFormat.RGB24) c.a = 255;
			return c;
		}
		static Color32 ToColor32(Color c)
		{
			return new Color32((byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f),
				(byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255f));
		}

		// Coordinates outside the texture repeat, as Unity's GetPixel/SetPixel do with the default wrap mode.
		int Index(int x, int y)
		{
			x %= m_Width; if (x < 0) x += m_Width;
			y %= m_Height; if (y < 0) y += m_Height;
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
			return m_Pixels[Index(x, y)];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (m_Pixels.Length == 0) return;
			m_Pixels[Index(x, y)] = Store(ToColor32(color));
		}

		public Color GetPixelBilinear(float u, float v)
		{
			if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
			float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.LerpUnclamped(a, b, fy);
		}

		void CheckBlock(int x, int y, int w, int h)
		{
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + w + ", " + h + ") for a " + m_Width + "x" + m_Height + " texture.");
		}

		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
			return result;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors.Length < blockWidth * blockHeight) { Debug.LogError("SetPixels: size of data to be filled was larger than the size of the data provided."); return; }
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					m_Pixels[(y + j) * m_Width + x + i] = Store(ToColor32(colors[j * blockWidth + i]));
		}

		// There is no GPU copy to upload to; the pixels set are the texture.
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			bool alpha = m_Format != TextureFormat.RGB24;
			PngBuilder b = PngBuilder.Create(m_Width, m_Height, alpha);
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					b.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_Height - 1 - y);
				}
			return b.Save();
		}

		// PNG (into ARGB32) or JPG (into RGB24), decoded by StbImageSharp; rows are stored top-down in the file, bottom-up here.
		public bool LoadImage(byte[] data)
		{
			bool png = data.Length > 1 && data[0] == 0x89 && data[1] == (byte)'P';
			bool jpg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
			if (!png && !jpg) return false;
			ImageResult image;
			try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Init(image.Width, image.Height, png ? TextureFormat.ARGB32 : TextureFormat.RGB24, m_MipMap);
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					int i = ((m_Height - 1 - y) * m_Width + x) * 4;
					m_Pixels[y * m_Width + x] = Store(new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
				}
			return true;
		}

		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048, false); }

		// Shelf packing: tallest first, rows left to right from the bottom; the atlas is the smallest power-of-two
		// size that holds them up to maximumAtlasSize, else every texture is halved until they fit.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			// makeNoLongerReadable is ignored and the atlas stays readable; in Unity, passing true
			// frees the CPU-side copy, after which reading the atlas's pixels throws.
			int n = textures.Length;
			Rect[] rects = new Rect[n];
			int[] w = new int[n], h = new int[n], px = new int[n], py = new int[n];
			int atlasW = 1, atlasH = 1;
			for (int scale = 1; ; scale *= 2)
			{
				for (int i = 0; i < n; i++)
				{
					w[i] = textures[i] == null ? 0 : Math.Max(1, textures[i].width / scale);
					h[i] = textures[i] == null ? 0 : Math.Max(1, textures[i].height / scale);
				}
				long area = 0;
				int maxW = 1;
				for (int i = 0; i < n; i++) { area += (long)(w[i] + padding) * (h[i] + padding); maxW = Math.Max(maxW, w[i] + padding); }
				bool found = false;
				for (atlasW = Math.Max(Mathf.NextPowerOfTwo(maxW), Mathf.NextPowerOfTwo((int)Math.Ceiling(Math.Sqrt(area)))); atlasW <= maximumAtlasSize; atlasW *= 2)
				{
					int used = Shelf(w, h, padding, atlasW, px, py);
					if (used > maximumAtlasSize) continue;
					atlasH = Mathf.NextPowerOfTwo(Math.Max(used, 1));
					found = true;
					break;
				}
				if (found) break;
				if (w.All(x => x <= 1) && h.All(x => x <= 1)) throw new ArgumentException("PackTextures: the textures do not fit in a " + maximumAtlasSize + " atlas.");
			}
			Init(atlasW, atlasH, m_Format, m_MipMap);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(new Color32(0, 0, 0, 0));
			for (int i = 0; i < n; i++)
			{
				if (textures[i] == null) continue;
				Texture2D src = textures[i];
				bool same = w[i] == src.width && h[i] == src.height;
				for (int y = 0; y < h[i]; y++)
					for (int x = 0; x < w[i]; x++)
					{
						Color32 c = same ? src.m_Pixels[y * src.width + x] : ToColor32(src.GetPixelBilinear((x + 0.5f) / w[i], (y + 0.5f) / h[i]));
						m_Pixels[(py[i] + y) * atlasW + px[i] + x] = Store(c);
					}
				rects[i] = new Rect((float)px[i] / atlasW, (float)py[i] / atlasH, (float)w[i] / atlasW, (float)h[i] / atlasH);
			}
			return rects;
		}

		static int Shelf(int[] w, int[] h, int padding, int atlasW, int[] px, int[] py)
		{
			int[] order = Enumerable.Range(0, w.Length).OrderByDescending(i => h[i]).ThenByDescending(i => w[i]).ToArray();
			int x = 0, y = 0, rowH = 0;
			foreach (int i in order)
			{
				if (w[i] == 0) { px[i] = 0; py[i] = 0; continue; }
				if (x > 0 && x + w[i] > atlasW) { y += rowH + padding; x = 0; rowH = 0; }
				if (w[i] > atlasW) return int.MaxValue;
				px[i] = x; py[i] = y;
				x += w[i] + padding;
				rowH = Math.Max(rowH, h[i]);
			}
			return y + rowH;
		}
	}
}
