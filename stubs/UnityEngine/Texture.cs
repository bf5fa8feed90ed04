// Stand-in for the Unity engine (not the engine itself): Texture, Texture2D and RenderTexture.
// Nothing is drawn: a texture holds its size and pixels. LoadImage takes the size from a PNG or JPEG
// header (the pixels are not decoded); EncodeToPNG writes the held pixels as a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
		RGBA4444 = 13, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, DefaultHDR = 9 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_Width = width;
			m_Height = height;
		}

		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is read-only"); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is read-only"); } }

		Color32[] Pixels
		{
			get
			{
				if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
				return m_Pixels;
			}
		}

		/// <summary>Takes the size of the PNG or JPEG in data. Data that is neither gives Unity's 8x8 stand-in and false.</summary>
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			if (!ImageHeader.TryRead(data, out w, out h))
			{
				m_Width = 8;
				m_Height = 8;
				m_Pixels = null;
				return false;
			}
			m_Width = w;
			m_Height = h;
			m_Pixels = null;
			return true;
		}

		public byte[] EncodeToPNG() { return ImageHeader.EncodePNG(m_Width, m_Height, Pixels); }

		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
				throw new ArgumentException("Texture rectangle is out of bounds");
			Color32[] pixels = Pixels;
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = pixels[(y + j) * m_Width + x + i];
			return result;
		}
		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Array size must be at least width*height");
			Color32[] pixels = Pixels;
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
		}
		public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length < m_Width * m_Height)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, Pixels, m_Width * m_Height);
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

		public static RenderTexture active;
		public RenderTextureFormat format = RenderTextureFormat.ARGB32;
		public int depth;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < s_Pool.Count; i++)
			{
				RenderTexture rt = s_Pool[i];
				if (rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
				{
					s_Pool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Pool.Contains(temp)) s_Pool.Add(temp);
		}

	}

	// Reads the size of a PNG or JPEG image from its header, and writes pixels as a PNG.
	static class ImageHeader
	{
		public static bool TryRead(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
				&& data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				return width > 0 && height > 0;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 3 < data.Length)
				{
					if (data[i] != 0xFF) return false;
					byte marker = data[i + 1];
					if (marker == 0xFF) { i++; continue; }
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
					if (marker == 0xD9 || marker == 0xDA) return false;
					int length = BigEndian(data, i + 2, 2);
					bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (startOfFrame)
					{
						if (i + 9 > data.Length) return false;
						height = BigEndian(data, i + 5, 2);
						width = BigEndian(data, i + 7, 2);
						return width > 0 && height > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int k = 0; k < count; k++) value = (value << 8) | data[offset + k];
			return value;
		}

		public static byte[] EncodePNG(int width, int height, Color32[] pixels)
		{
			MemoryStream raw = new MemoryStream();
			// PNG rows run top to bottom; Unity's pixel rows run bottom to top.
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] ihdr = new byte[13];
			PutBigEndian(ihdr, 0, (uint)width);
			PutBigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8;  // bit depth
			ihdr[9] = 6;  // colour type RGBA
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PutBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] head = new byte[8];
			PutBigEndian(head, 0, (uint)body.Length);
			for (int k = 0; k < 4; k++) head[4 + k] = (byte)type[k];
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFFu;
			crc = Crc(crc, head, 4, 4);
			crc = Crc(crc, body, 0, body.Length);
			byte[] tail = new byte[4];
			PutBigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
			s.Write(tail, 0, 4);
		}

		static uint[] s_CrcTable;

		static uint Crc(uint crc, byte[] data, int offset, int count)
		{
			if (s_CrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_CrcTable = table;
			}
			for (int i = offset; i < offset + count; i++) crc = s_CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
