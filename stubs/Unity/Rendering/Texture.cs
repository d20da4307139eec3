// Stand-in for the Unity engine (Texture, Texture2D, RenderTexture, ImageConversion): written for this project, not Unity's code.
// A Texture2D keeps its pixels as a Color32[] with row 0 at the bottom, like Unity; formats
// without alpha store alpha 255. PNG and JPEG are encoded and decoded with SkiaSharp (top row first there).
// A RenderTexture holds no pixels: it is blank (transparent) or the background colour of the last SolidColor
// camera that rendered into it, and ReadPixels copies that.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, RG16 = 62, R8 = 63, RG32 = 72, RGB48 = 73, RGBA64 = 74
    }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
        RG16 = 25, R16 = 28
    }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        [SerializeField] TextureWrapMode m_WrapU, m_WrapV;

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual bool isReadable => false;
        public TextureWrapMode wrapModeU { get => m_WrapU; set => m_WrapU = value; }
        public TextureWrapMode wrapModeV { get => m_WrapV; set => m_WrapV = value; }
        public void IncrementUpdateCount() => updateCount++;
        public uint updateCount { get; private set; }
    }

    public class Texture2D : Texture
    {
        [SerializeField] int m_Width, m_Height;
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] bool m_Readable = true;
        [SerializeField] Color32[] m_Pixels = new Color32[0];
        // Instantiate copies a texture member by member: the copy takes its own pixel array on first use.
        object pixelOwner;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The mipChain and linear arguments are ignored here, so a single level is always kept.
        /// Unity allocates a full mip chain when mipChain is true and treats the data as linear
        /// when linear is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
            Allocate(width, height, textureFormat);
        }

        void Allocate(int w, int h, TextureFormat format)
        {
            m_Width = w; m_Height = h; m_Format = format;
            m_Pixels = new Color32[w * h];
            if (!HasAlpha(format)) for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
            pixelOwner = this;
        }

        Color32[] Pixels
        {
            get
            {
                if (!ReferenceEquals(pixelOwner, this)) { m_Pixels = (Color32[])m_Pixels.Clone(); pixelOwner = this; }
                return m_Pixels;
            }
        }

        public override int width { get => m_Width; set => throw new UnityException("not implemented"); }
        public override int height { get => m_Height; set => throw new UnityException("not implemented"); }
        public override bool isReadable => m_Readable;

        static Texture2D white;
        public static Texture2D whiteTexture => white ??= Filled("UnityWhite", new Color32(255, 255, 255, 255));
        static Texture2D Filled(string name, Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        internal static bool HasAlpha(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: case TextureFormat.ARGB4444: case TextureFormat.RGBA32: case TextureFormat.ARGB32:
                case TextureFormat.DXT5: case TextureFormat.RGBA4444: case TextureFormat.BGRA32: case TextureFormat.RGBAHalf:
                case TextureFormat.RGBAFloat: case TextureFormat.BC7: case TextureFormat.DXT5Crunched:
                case TextureFormat.ETC2_RGBA8: case TextureFormat.RGBA64:
                    return true;
                default: return false;
            }
        }

        Color32 Store(Color32 c)
        {
            if (!HasAlpha(m_Format)) c.a = 255;
            return c;
        }

        void CheckReadable()
        {
            if (!m_Readable) throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts.");
        }

        static int Wrap(int i, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Clamp: return Mathf.Clamp(i, 0, size - 1);
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int m = ((i % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    int m = i < 0 ? -i - 1 : i;
                    return Mathf.Clamp(m, 0, size - 1);
                }
                default: return ((i % size) + size) % size;
            }
        }

        int Index(int x, int y) => Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU);

        // ---- pixels ----
        public Color GetPixel(int x, int y) => GetPixel(x, y, 0);
        /// <summary>
        /// The mipLevel argument is ignored here because only one level exists, so level 0 is
        /// always read; Unity reads from the requested mip level. GetPixelBilinear and GetPixels32
        /// ignore their level arguments in the same way.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel)
        {
            CheckReadable();
            if (m_Pixels.Length == 0) return new Color(0, 0, 0, 0);
            return m_Pixels[Index(x, y)];
        }

        public Color GetPixelBilinear(float u, float v) => GetPixelBilinear(u, v, 0);
        public Color GetPixelBilinear(float u, float v, int mipLevel)
        {
            CheckReadable();
            if (m_Pixels.Length == 0) return new Color(0, 0, 0, 0);
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = m_Pixels[Index(x0, y0)], b = m_Pixels[Index(x0 + 1, y0)];
            Color c = m_Pixels[Index(x0, y0 + 1)], d = m_Pixels[Index(x0 + 1, y0 + 1)];
            return Color.LerpUnclamped(Color.LerpUnclamped(a, b, tx), Color.LerpUnclamped(c, d, tx), ty);
        }

        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel)
        {
            CheckReadable();
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color) => SetPixel(x, y, color, 0);
        public void SetPixel(int x, int y, Color color, int mipLevel)
        {
            CheckReadable();
            if (m_Pixels.Length == 0) return;
            Pixels[Index(x, y)] = Store(color);
        }

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors, 0);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
        {
            CheckReadable();
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data passed in");
            var px = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    px[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException($"Texture2D: the block ({x},{y},{w},{h}) is outside the {m_Width}x{m_Height} texture");
        }

        public void Apply() => Apply(true, false);
        /// <summary>
        /// No pixels are uploaded here and updateMipmaps is ignored. The call only raises
        /// updateCount and can drop readability, whereas Unity copies the pixel data to the GPU and
        /// rebuilds the mip levels.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            IncrementUpdateCount();
            if (makeNoLongerReadable) m_Readable = false;
        }

        /// <summary>Reads from RenderTexture.active (or the screen): blank pixels, see the top of the file.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            var rt = RenderTexture.active;
            Color32 fill = rt != null ? rt.contents : new Color32(0, 0, 0, 0);
            fill = Store(fill);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            var px = Pixels;
            for (int y = Math.Max(0, destY); y < Math.Min(m_Height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(m_Width, destX + w); x++)
                    px[y * m_Width + x] = fill;
        }

        // ---- encoding (SkiaSharp) ----
        internal bool DecodeImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            using (var stream = new SKMemoryStream(data))
            using (var codec = SKCodec.Create(stream))
            {
                if (codec == null) return false;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                using (var bmp = new SKBitmap(info))
                {
                    var result = codec.GetPixels(info, bmp.GetPixels());
                    if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput) return false;
                    var bytes = new byte[info.BytesSize];
                    Marshal.Copy(bmp.GetPixels(), bytes, 0, bytes.Length);
                    int w = info.Width, h = info.Height, stride = info.RowBytes;
                    Allocate(w, h, png ? TextureFormat.ARGB32 : TextureFormat.RGB24);
                    for (int y = 0; y < h; y++)
                    {
                        int row = (h - 1 - y) * stride;
                        for (int x = 0; x < w; x++)
                        {
                            int o = row + x * 4;
                            m_Pixels[y * w + x] = Store(new Color32(bytes[o], bytes[o + 1], bytes[o + 2], bytes[o + 3]));
                        }
                    }
                }
            }
            m_Readable = !markNonReadable;
            IncrementUpdateCount();
            return true;
        }

        internal byte[] Encode(SKEncodedImageFormat format, int quality)
        {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0) return null;
            bool opaque = format == SKEncodedImageFormat.Jpeg;
            var info = new SKImageInfo(m_Width, m_Height, SKColorType.Rgba8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Unpremul);
            var bytes = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    var c = m_Pixels[y * m_Width + x];
                    int o = row + x * 4;
                    bytes[o] = c.r; bytes[o + 1] = c.g; bytes[o + 2] = c.b; bytes[o + 3] = opaque ? (byte)255 : c.a;
                }
            }
            using (var bmp = new SKBitmap(info))
            {
                Marshal.Copy(bytes, 0, bmp.GetPixels(), bytes.Length);
                using (var data = bmp.Encode(format, quality))
                    return data?.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new NullReferenceException("tex");
            return tex.DecodeImage(data, markNonReadable);
        }
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode(SKEncodedImageFormat.Png, 100);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.Encode(SKEncodedImageFormat.Jpeg, Mathf.Clamp(quality, 1, 100));
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        static RenderTexture activeTexture;

        [SerializeField] int m_Width, m_Height, m_Depth;
        [SerializeField] RenderTextureFormat m_Format = RenderTextureFormat.ARGB32;
        [SerializeField] int m_AntiAliasing = 1;
        bool created;
        // what a read of this texture gives: see the top of the file
        internal Color32 contents = new Color32(0, 0, 0, 0);

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        /// <summary>
        /// The readWrite argument is not stored here, so it changes nothing; in Unity it chooses
        /// between linear and sRGB reads and writes.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; m_Depth = depth;
            m_Format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        public static RenderTexture active { get => activeTexture; set => activeTexture = value; }

        public override int width { get => m_Width; set => m_Width = value; }
        public override int height { get => m_Height; set => m_Height = value; }
        public int antiAliasing { get => m_AntiAliasing; set => m_AntiAliasing = Mathf.Max(1, value); }

        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; contents = new Color32(0, 0, 0, 0); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            var f = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            pool.RemoveAll(t => t.destroyed);
            // The match here leaves out readWrite, so a pooled texture of either colour space can
            // be reused. Released temporaries also stay pooled until they are reused, while Unity
            // frees ones left unused for a few frames.
            var found = pool.Find(t => t.m_Width == width && t.m_Height == height && t.m_Depth == depthBuffer && t.m_Format == f && t.m_AntiAliasing == Mathf.Max(1, antiAliasing));
            if (found != null) { pool.Remove(found); found.contents = new Color32(0, 0, 0, 0); return found; }
            var rt = new RenderTexture(width, height, depthBuffer, f, readWrite) { antiAliasing = antiAliasing, name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || pool.Contains(temp)) return;
            pool.Add(temp);
        }
    }
}
