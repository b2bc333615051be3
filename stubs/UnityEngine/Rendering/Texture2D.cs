// Stand-in for Unity's Texture2D (UnityEngine): pixels held for real in memory.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipmap is ignored and no mip chain is kept, whereas Unity allocates one when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            Resize(width, height);
        }

        public override int width { get { return w; } set { Resize(value, h); } }
        public override int height { get { return h; } set { Resize(w, value); } }

        public bool Resize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            return true;
        }

        /// <summary>
        /// Colours are held at full float precision whatever the format, and only RGB24 loses
        /// alpha; Unity stores RGBA32 and RGB24 at 8 bits a channel, so a value read back there is
        /// rounded to a multiple of 1/255.
        /// </summary>
        Color Fix(Color c) { if (format == TextureFormat.RGB24) c.a = 1f; return c; }
        public Color GetPixel(int x, int y) { return pixels[Mod(y, h) * w + Mod(x, w)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = Fix(color); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Fix(colors[i]); }
        public Color32[] GetPixels32()
        {
            Color32[] r = new Color32[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
            return r;
        }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Fix(colors[i]); }
        public void Apply(bool updateMipmaps = true) { }
        // Block compression is not modelled: the pixels stay as they are.
        public void Compress(bool highQuality) { }

        static int Mod(int a, int m) { a %= m; return a < 0 ? a + m : a; }

        // Bilinear sample at normalised (u, v) with repeat wrapping, as Unity's default wrap mode does.
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * w - 0.5f, y = v * h - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        // Copies from RenderTexture.active; nothing is ever drawn into a render texture here, so the read pixels are clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
        }

        // Decodes 8-bit non-interlaced PNGs (grey, RGB, palette, with or without alpha) into the pixels, as
        // Unity does. Other data (JPEG, 16-bit or interlaced PNG, garbage) is not decoded: the texture becomes
        // 2x2 and false is returned, as on Unity's failed load.
        public bool LoadImage(byte[] data)
        {
            try
            {
                if (data != null && data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && DecodePng(data)) return true;
            }
            catch (Exception) { }
            Resize(2, 2);
            return false;
        }

        bool DecodePng(byte[] d)
        {
            int pw = 0, ph = 0, type = 0;
            byte[] palette = new byte[0], trns = new byte[0];
            MemoryStream idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = BigEndian(d, i);
                string t = System.Text.Encoding.ASCII.GetString(d, i + 4, 4);
                if (t == "IHDR")
                {
                    pw = BigEndian(d, i + 8); ph = BigEndian(d, i + 12); type = d[i + 17];
                    if (d[i + 16] != 8 || d[i + 20] != 0) return false;
                }
                else if (t == "PLTE") palette = Slice(d, i + 8, len);
                else if (t == "tRNS") trns = Slice(d, i + 8, len);
                else if (t == "IDAT") idat.Write(d, i + 8, len);
                else if (t == "IEND") break;
                i += len + 12;
            }
            int bpp = type == 0 || type == 3 ? 1 : type == 4 ? 2 : type == 2 ? 3 : type == 6 ? 4 : 0;
            if (bpp == 0 || pw <= 0 || ph <= 0) return false;
            idat.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            byte[] r = raw.ToArray();
            int stride = pw * bpp;
            byte[] prev = new byte[stride], cur = new byte[stride];
            Resize(pw, ph);
            for (int y = 0; y < ph; y++)
            {
                int f = r[y * (stride + 1)];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? cur[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[x] = (byte)(r[y * (stride + 1) + 1 + x] + pred);
                }
                for (int x = 0; x < pw; x++)
                {
                    int o = x * bpp;
                    Color32 c;
                    if (type == 0) c = new Color32(cur[o], cur[o], cur[o], 255);
                    else if (type == 4) c = new Color32(cur[o], cur[o], cur[o], cur[o + 1]);
                    else if (type == 2) c = new Color32(cur[o], cur[o + 1], cur[o + 2], 255);
                    else if (type == 6) c = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]);
                    else c = new Color32(palette[cur[o] * 3], palette[cur[o] * 3 + 1], palette[cur[o] * 3 + 2], cur[o] < trns.Length ? trns[cur[o]] : (byte)255);
                    // The texture keeps its own format, so an RGB24 texture drops the PNG's alpha,
                    // whereas Unity switches a texture that loads a PNG to a 32-bit format with
                    // alpha.
                    pixels[(ph - 1 - y) * pw + x] = Fix(c);
                }
                byte[] sw = prev; prev = cur; cur = sw;
            }
            return true;
        }

        static byte[] Slice(byte[] b, int start, int len) { byte[] r = new byte[len]; Buffer.BlockCopy(b, start, r, 0, len); return r; }

        static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        // A valid 8-bit RGBA PNG of the pixels (rows stored top first, Unity's rows go bottom up).
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[h * (w * 4 + 1)];
            int p = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    raw[p++] = c.r; raw[p++] = c.g; raw[p++] = c.b; raw[p++] = c.a;
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            PutBE(ihdr, 0, w); PutBE(ihdr, 4, h);
            // Colour type 6 (RGBA, 8 bits a channel) is written for every format, even RGB24,
            // which Unity encodes without an alpha channel.
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PutBE(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buf = new byte[data.Length + 12];
            PutBE(buf, 0, data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);
            PutBE(buf, data.Length + 8, (int)Crc32.Of(buf, 4, data.Length + 4));
            s.Write(buf, 0, buf.Length);
        }
    }
}
