// Stand-in for the Unity engine's Texture, Texture2D, RenderTexture and Sprite (scripting API), written for this build: see README.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0 }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		internal Color[] pixels = new Color[0];
		internal int w, h;
		internal bool hasAlpha = true;
		public int width => w;
		public int height => h;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		internal void Resize(int width, int height)
		{
			w = Math.Max(0, width); h = Math.Max(0, height);
			pixels = new Color[w * h];
			if (!hasAlpha) for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.black;
		}

		internal Color At(int x, int y) => w == 0 || h == 0 ? Color.clear : pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];

		internal void Put(int x, int y, Color c)
		{
			if (x < 0 || y < 0 || x >= w || y >= h) return;
			if (!hasAlpha) c.a = 1f;
			pixels[y * w + x] = c;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Resize(width, height); }
		public bool Create() => true;
		public void Release() { }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			hasAlpha = format != TextureFormat.RGB24;
			Resize(width, height);
		}

		public void SetPixel(int x, int y, Color color) => Put(x, y, color);

		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * w - 0.5f, y = v * h - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			return Color.Lerp(Color.Lerp(At(x0, y0), At(x0 + 1, y0), fx), Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), fx), fy);
		}

		public void Apply() { }

		// Copies from RenderTexture.active; with none active (the screen, which is not drawn) the pixels stay as they are.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture src = RenderTexture.active;
			if (src == null) return;
			int sx = (int)source.x, sy = (int)source.y;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					if (sx + i >= 0 && sx + i < src.width && sy + j >= 0 && sy + j < src.height)
						Put(destX + i, destY + j, src.pixels[(sy + j) * src.width + sx + i]);
		}

		public byte[] EncodeToPNG()
		{
			int ch = hasAlpha ? 4 : 3;
			var raw = new byte[(w * ch + 1) * h];
			int k = 0;
			for (int y = h - 1; y >= 0; y--)
			{
				raw[k++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b;
					if (hasAlpha) raw[k++] = c.a;
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			var ihdr = new byte[13];
			Png.BE(ihdr, 0, w); Png.BE(ihdr, 4, h);
			ihdr[8] = 8; ihdr[9] = (byte)(hasAlpha ? 6 : 2);
			var o = new MemoryStream();
			o.Write(Png.Signature, 0, 8);
			Png.Chunk(o, "IHDR", ihdr);
			Png.Chunk(o, "IDAT", z.ToArray());
			Png.Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}

		// Decodes 8-bit, non-interlaced PNGs (grey, RGB, palette, grey+alpha, RGBA); other PNGs get their size with transparent pixels.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Png.Signature)) return false;
			int pw = 0, ph = 0, depth = 0, type = 0, interlace = 0, p = 8;
			byte[] plte = null, trns = null;
			var idat = new MemoryStream();
			while (p + 8 <= data.Length)
			{
				int len = Png.BE(data, p);
				string t = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				if (p + 12 + len > data.Length) break;
				var d = new ArraySegment<byte>(data, p + 8, len);
				if (t == "IHDR") { pw = Png.BE(data, p + 8); ph = Png.BE(data, p + 12); depth = data[p + 16]; type = data[p + 17]; interlace = data[p + 20]; }
				else if (t == "PLTE") plte = d.ToArray();
				else if (t == "tRNS") trns = d.ToArray();
				else if (t == "IDAT") idat.Write(data, p + 8, len);
				else if (t == "IEND") break;
				p += 12 + len;
			}
			hasAlpha = true;
			Resize(pw, ph);
			int ch = type == 0 || type == 3 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (depth != 8 || interlace != 0 || ch == 0 || (type == 3 && plte == null)) return true;
			idat.Position = 0;
			var raw = new MemoryStream();
			using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
			byte[] r = raw.ToArray();
			int stride = pw * ch;
			var prev = new byte[stride];
			var row = new byte[stride];
			for (int y = 0; y < ph && (y + 1) * (stride + 1) <= r.Length; y++)
			{
				int f = r[y * (stride + 1)];
				Array.Copy(r, y * (stride + 1) + 1, row, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= ch ? row[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
					int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
					row[i] = (byte)(row[i] + add);
				}
				for (int x = 0; x < pw; x++)
				{
					int i = x * ch;
					Color32 c;
					if (type == 0) c = new Color32(row[i], row[i], row[i], 255);
					else if (type == 4) c = new Color32(row[i], row[i], row[i], row[i + 1]);
					else if (type == 2) c = new Color32(row[i], row[i + 1], row[i + 2], 255);
					else if (type == 6) c = new Color32(row[i], row[i + 1], row[i + 2], row[i + 3]);
					else
					{
						int n = row[i];
						c = 3 * n + 2 < plte.Length ? new Color32(plte[3 * n], plte[3 * n + 1], plte[3 * n + 2], trns != null && n < trns.Length ? trns[n] : (byte)255) : new Color32(0, 0, 0, 0);
					}
					pixels[(ph - 1 - y) * pw + x] = c;
				}
				var tmp = prev; prev = row; row = tmp;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
	}

	static class Png
	{
		public static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static readonly uint[] table = MakeTable();

		static uint[] MakeTable()
		{
			var t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		public static int BE(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
		public static void BE(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

		public static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			BE(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = table[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte b in data) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			var tail = new byte[4];
			BE(tail, 0, (int)~crc);
			s.Write(head, 0, 8); s.Write(data, 0, data.Length); s.Write(tail, 0, 4);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; } = new Texture2D(1, 1);
		public Rect rect { get; private set; } = new Rect(0f, 0f, 1f, 1f);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture, rect = rect };
	}
}
