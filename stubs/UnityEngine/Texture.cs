// Stand-in for UnityEngine.Texture and Texture2D: size, format and pixels kept in memory; LoadImage
// reads the size from a PNG or JPEG header (the pixels are not decoded).
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int m_Width;
		public int m_Height;
		public FilterMode m_FilterMode = FilterMode.Bilinear;
		public TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
		public int m_AnisoLevel = 1;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
	}

	public sealed class Texture2D : Texture
	{
		public TextureFormat m_Format = TextureFormat.RGBA32;
		public bool m_MipMap = true;
		public bool m_Linear = false;
		public bool m_Readable = true;
		public Color[] m_Pixels;
		// The image file last given to LoadImage.
		public byte[] m_ImageData;

		private static Texture2D s_White;
		private static Texture2D s_Black;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_MipMap = mipmap;
			m_Linear = linear;
		}

		public TextureFormat format { get { return m_Format; } }

		public static Texture2D whiteTexture
		{
			get
			{
				if (s_White == null) { s_White = new Texture2D(4, 4); s_White.Fill(Color.white); }
				return s_White;
			}
		}

		public static Texture2D blackTexture
		{
			get
			{
				if (s_Black == null) { s_Black = new Texture2D(4, 4); s_Black.Fill(Color.black); }
				return s_Black;
			}
		}

		private void Fill(Color c)
		{
			m_Pixels = new Color[m_Width * m_Height];
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
		}

		private Color[] Pixels()
		{
			int n = Math.Max(0, m_Width * m_Height);
			if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n];
			return m_Pixels;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (m_Width <= 0 || m_Height <= 0) return;
			Color[] p = Pixels();
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			p[y * m_Width + x] = color;
		}

		/// <summary>
		/// m_Readable is not checked here, so pixels can still be read after the texture is marked
		/// non-readable, whereas Unity throws.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			if (m_Width <= 0 || m_Height <= 0) return Color.clear;
			Color[] p = Pixels();
			// Out-of-range coordinates are always clamped here, whereas Unity clamps or repeats
			// them by wrapMode; with the default Repeat, x equal to width reads column 0 in Unity
			// but the last column here.
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return p[y * m_Width + x];
		}

		// Uploading does nothing here; the pixels stay as set.
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			if (makeNoLongerReadable) m_Readable = false;
		}

		public void Compress(bool highQuality) { }

		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = null;
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			m_Format = format;
			m_MipMap = hasMipMap;
			return Resize(width, height);
		}

		// Takes the image's size from its PNG or JPEG header; anything else leaves an 8x8 texture and false.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			// Because the pixels are dropped and never decoded, GetPixel reads transparent black
			// everywhere after a successful load, whereas Unity returns the image's colours.
			m_Pixels = null;
			if (data != null && (ReadPngSize(data, out w, out h) || ReadJpegSize(data, out w, out h)))
			{
				m_Width = w;
				m_Height = h;
				m_ImageData = data;
				return true;
			}
			m_Width = 8;
			m_Height = 8;
			m_ImageData = null;
			return false;
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			bool ok = LoadImage(data);
			if (markNonReadable) m_Readable = false;
			return ok;
		}

		private static int BigEndian32(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
		private static int BigEndian16(byte[] d, int i) { return (d[i] << 8) | d[i + 1]; }

		private static bool ReadPngSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length < 24) return false;
			if (d[0] != 0x89 || d[1] != 0x50 || d[2] != 0x4E || d[3] != 0x47) return false;
			// IHDR is the first chunk: width and height at bytes 16 and 20.
			w = BigEndian32(d, 16);
			h = BigEndian32(d, 20);
			return w > 0 && h > 0;
		}

		private static bool ReadJpegSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			int i = 2;
			while (i + 4 <= d.Length)
			{
				if (d[i] != 0xFF) return false;
				byte marker = d[i + 1];
				if (marker == 0xFF) { i++; continue; }
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
				if (marker == 0xD9 || marker == 0xDA) return false;
				int len = BigEndian16(d, i + 2);
				bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (sof)
				{
					if (i + 9 > d.Length) return false;
					h = BigEndian16(d, i + 5);
					w = BigEndian16(d, i + 7);
					return w > 0 && h > 0;
				}
				i += 2 + len;
			}
			return false;
		}
	}
}
