// Stand-in for UnityEngine.Texture2D: a real pixel array (row 0 at the bottom), bilinear sampling, PNG encode/decode.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] _pixels;
        static Texture2D _white, _black;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        internal override Color[] Pixels => _pixels;

        public static Texture2D whiteTexture => _white ??= Filled(Color.white);
        public static Texture2D blackTexture => _black ??= Filled(Color.black);

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            Array.Fill(t._pixels, c);
            return t;
        }

        void Allocate(int w, int h)
        {
            base.width = w;
            base.height = h;
            _pixels = new Color[w * h];
        }

        public override int width { get => base.width; set => throw new UnityException("Texture2D width is read-only"); }
        public override int height { get => base.height; set => throw new UnityException("Texture2D height is read-only"); }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y) => Texel(x, y);

        public Color GetPixelBilinear(float u, float v) => Sample(u, v);

        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, _pixels.Length);

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = colors[i];
        }

        public Color32[] GetPixels32() => Array.ConvertAll(_pixels, c => (Color32)c);

        public void Apply() { }

        // Copies a rectangle of RenderTexture.active's pixels to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    if (sx + i < rt.width && sy + j < rt.height)
                        SetPixel(destX + i, destY + j, rt.Pixels[(sy + j) * rt.width + sx + i]);
        }

        #region PNG
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] _crcTable;

        static uint Crc(byte[] data, int start, int length)
        {
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                _crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + length; i++) crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static uint ReadUInt(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) chunk[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, chunk, 4, data.Length);
            WriteUInt(s, (uint)data.Length);
            s.Write(chunk, 0, chunk.Length);
            WriteUInt(s, Crc(chunk, 0, chunk.Length));
        }

        // 8-bit RGBA, filter type 0 on every row; PNG rows run top to bottom.
        public byte[] EncodeToPNG()
        {
            int w = width, h = height;
            var header = new MemoryStream();
            WriteUInt(header, (uint)w); WriteUInt(header, (uint)h);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            var raw = new byte[h * (1 + w * 4)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = _pixels[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        // Decodes 8-bit RGB or RGBA non-interlaced PNG (all five filter types); resizes the texture to the image.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int w = 0, h = 0, channels = 0;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = (int)ReadUInt(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int body = p + 8;
                if (body + len > data.Length) return false;
                if (type == "IHDR")
                {
                    w = (int)ReadUInt(data, body); h = (int)ReadUInt(data, body + 4);
                    byte depth = data[body + 8], colorType = data[body + 9], interlace = data[body + 12];
                    if (depth != 8 || interlace != 0 || (colorType != 2 && colorType != 6)) return false;
                    channels = colorType == 6 ? 4 : 3;
                }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                p = body + len + 4;
            }
            if (channels == 0 || w <= 0 || h <= 0) return false;
            int stride = w * channels;
            var raw = new byte[h * (stride + 1)];
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return false;
            }
            catch (InvalidDataException) { return false; }

            var prev = new byte[stride];
            var cur = new byte[stride];
            var pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int start = row * (stride + 1);
                byte filter = raw[start];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = raw[start + 1 + i];
                    switch (filter)
                    {
                        case 0: break;
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) / 2; break;
                        case 4: x += Paeth(a, b, c); break;
                        default: return false;
                    }
                    cur[i] = (byte)x;
                }
                int y = h - 1 - row;
                for (int px = 0; px < w; px++)
                {
                    int q = px * channels;
                    pixels[y * w + px] = new Color32(cur[q], cur[q + 1], cur[q + 2], channels == 4 ? cur[q + 3] : (byte)255);
                }
                (prev, cur) = (cur, prev);
            }
            Allocate(w, h);
            _pixels = pixels;
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        #endregion
    }
}
