// Stand-in of Unity: textures, the webcam, sprites, render textures, materials, meshes and renderers.
// Textures hold a real RGBA pixel buffer (origin bottom-left as in Unity); LoadImage reads the PNG/JPEG size and keeps
// the bytes; EncodeToPNG writes a valid PNG of the buffer; EncodeToJPG returns the loaded JPEG bytes when the texture
// is unchanged since LoadImage, otherwise it writes PNG bytes (no JPEG encoder). Rendering itself is not done.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Each texture keeps its pixels in one Color32 array on Texture, allocated on first use.
    /// Graphics and Texture2D.ReadPixels copy between these arrays on the CPU. A Texture2D forgets
    /// its LoadImage bytes when its own pixel-setting methods run, and that decides whether the
    /// encoders hand back the loaded bytes or build a fresh PNG.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ASTC_4x4 = 48, ETC2_RGBA8 = 47, R8 = 63 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        internal Color32[] m_Pixels;   // lazily allocated, row-major from the bottom row
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual bool isReadable => true;
        public int mipmapCount { get; protected set; } = 1;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0, m_Height > 0 ? 1f / m_Height : 0);
        /// <summary>
        /// Always zero, where Unity returns the texture's native GPU handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        internal Color32[] Pixels => m_Pixels ??= new Color32[Math.Max(0, m_Width * m_Height)];
        internal void ResizeBuffer(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); m_Pixels = null; }

        // Nearest-neighbour copy of the whole source into the whole destination.
        internal static void CopyScaled(Texture src, Texture dst)
        {
            if (src == null || dst == null || dst.m_Width <= 0 || dst.m_Height <= 0) return;
            var d = dst.Pixels;
            if (src.m_Width <= 0 || src.m_Height <= 0 || src.m_Pixels == null) { Array.Clear(d); return; }
            var s = src.m_Pixels;
            for (int y = 0; y < dst.m_Height; y++)
            {
                int sy = y * src.m_Height / dst.m_Height;
                for (int x = 0; x < dst.m_Width; x++) d[y * dst.m_Width + x] = s[sy * src.m_Width + x * src.m_Width / dst.m_Width];
            }
        }
    }

    public class Texture2D : Texture
    {
        byte[] m_Loaded;          // bytes given to LoadImage, while the pixels are untouched since
        bool m_LoadedIsJpeg;
        bool m_Readable = true;
        public TextureFormat format { get; private set; }
        public override bool isReadable => m_Readable;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat; mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
        }

        static Texture2D Filled(Color32 c, string n) { var t = new Texture2D(4, 4) { name = n }; Array.Fill(t.Pixels, c); return t; }
        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture => s_White ??= Filled(new Color32(255, 255, 255, 255), "UnityWhite");
        public static Texture2D blackTexture => s_Black ??= Filled(new Color32(0, 0, 0, 255), "UnityBlack");

        void Touch() => m_Loaded = null;
        int Index(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return -1;
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
            else { x = Math.Clamp(x, 0, m_Width - 1); y = Math.Clamp(y, 0, m_Height - 1); }
            return y * m_Width + x;
        }
        public void SetPixel(int x, int y, Color color) { if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return; Pixels[y * m_Width + x] = color; Touch(); }
        public Color GetPixel(int x, int y) { int i = Index(x, y); return i < 0 ? Color.clear : (Color)Pixels[i]; }
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) =>
            SetPixels32(x, y, blockWidth, blockHeight, colors == null ? null : Array.ConvertAll(colors, c => (Color32)c));
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) p[py * m_Width + px] = colors[j * blockWidth + i];
                }
            Touch();
        }
        public void Apply() { }
        /// <summary>
        /// Marking the texture non-readable changes only isReadable. GetPixel and the other pixel
        /// methods keep working, where Unity throws for them.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) m_Readable = false; }
        public bool Reinitialize(int width, int height) { ResizeBuffer(width, height); Touch(); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Reinitialize(width, height); }
        public bool Resize(int width, int height) => Reinitialize(width, height);

        public byte[] GetRawTextureData()
        {
            var p = Pixels; var b = new byte[p.Length * 4];
            for (int i = 0; i < p.Length; i++) { b[i * 4] = p[i].r; b[i * 4 + 1] = p[i].g; b[i * 4 + 2] = p[i].b; b[i * 4 + 3] = p[i].a; }
            return b;
        }
        // Copies from RenderTexture.active (blank when rendering to the screen, which is not drawn).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            var p = Pixels;
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    Color32 c = default;
                    if (rt != null && rt.m_Pixels != null && sx + i < rt.width && sy + j < rt.height && sx + i >= 0 && sy + j >= 0) c = rt.m_Pixels[(sy + j) * rt.width + sx + i];
                    p[dy * m_Width + dx] = c;
                }
            Touch();
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize.TryRead(data, out int w, out int h, out bool jpeg)) return false;
            ResizeBuffer(w, h);
            format = jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            // The pixels are opaque white, not decoded as they are in Unity, so only the size
            // follows the image.
            m_Pixels = new Color32[w * h];
            Array.Fill(m_Pixels, new Color32(255, 255, 255, 255));
            m_Loaded = (byte[])data.Clone(); m_LoadedIsJpeg = jpeg;
            m_Readable = !markNonReadable;
            return true;
        }
        public byte[] EncodeToPNG() => m_Loaded != null && !m_LoadedIsJpeg ? (byte[])m_Loaded.Clone() : Png.Encode(this);
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        /// <summary>
        /// The quality argument is ignored. Unity encodes a new JPEG at that quality.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => m_Loaded != null && m_LoadedIsJpeg ? (byte[])m_Loaded.Clone() : Png.Encode(this);
    }

    /// <summary>The device camera. Stand-in only: NextFrame names the picture file that the camera sees when it is next started;
    /// with none, no camera is found (isPlaying stays false). Its frame has the picture's size.</summary>
    public class WebCamTexture : Texture
    {
        public static string NextFrame;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// True on every query while playing, where Unity reports true only when a new camera frame
        /// has arrived.
        /// </summary>
        public bool didUpdateThisFrame => isPlaying;
        public void Play()
        {
            int w = 0, h = 0;
            isPlaying = File.Exists(NextFrame) && ImageSize.TryRead(File.ReadAllBytes(NextFrame), out w, out h, out _);
            // The frame is opaque white rather than the picture's pixels.
            if (isPlaying) { ResizeBuffer(w, h); Array.Fill(Pixels, new Color32(255, 255, 255, 255)); }
            NextFrame = null;
        }
        public void Stop() => isPlaying = false;
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
    }

    internal static class ImageSize
    {
        public static bool TryRead(byte[] d, out int w, out int h, out bool jpeg)
        {
            w = h = 0; jpeg = false;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                int len = d[i + 2] << 8 | d[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; jpeg = true;
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    internal static class Png
    {
        static uint[] s_Crc;
        static uint Crc(byte[] b, int off, int len)
        {
            if (s_Crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_Crc = t;
            }
            uint r = 0xFFFFFFFFu;
            for (int i = off; i < off + len; i++) r = s_Crc[(r ^ b[i]) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFFu;
        }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[data.Length + 4];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buf, 4, data.Length);
            WriteBE(s, (uint)data.Length); s.Write(buf, 0, buf.Length); WriteBE(s, Crc(buf, 0, buf.Length));
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        public static byte[] Encode(Texture tex)
        {
            int w = Math.Max(1, tex.width), h = Math.Max(1, tex.height);
            var px = tex.width > 0 && tex.height > 0 ? tex.Pixels : new Color32[1];
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 });   // 8-bit RGBA, no interlace
            Chunk(ms, "IHDR", ihdr.ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[w * 4 + 1];
                for (int y = h - 1; y >= 0; y--)   // PNG rows go top-down; Unity's pixel rows bottom-up
                {
                    row[0] = 0;
                    for (int x = 0; x < w; x++) { var c = px[y * w + x]; int o = 1 + x * 4; row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b; row[o + 3] = c.a; }
                    z.Write(row, 0, row.Length);
                }
            }
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();
        bool m_Created;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; m_Pixels = null; }
        public bool IsCreated() => m_Created;
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (s_Pool)
            {
                int i = s_Pool.FindIndex(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
                if (i >= 0) { var r = s_Pool[i]; s_Pool.RemoveAt(i); return r; }
            }
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp == null) return; lock (s_Pool) if (!s_Pool.Contains(temp)) s_Pool.Add(temp); }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Texture.CopyScaled(source, dest);
        /// <summary>
        /// The material is ignored, so this does the same scaled copy as the overload without one.
        /// Unity draws the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Texture.CopyScaled(source, dest);
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) return;
            if (src.m_Pixels == null) { dst.m_Pixels = null; return; }
            var d = dst.Pixels; int w = Math.Min(src.width, dst.width), h = Math.Min(src.height, dst.height);
            for (int y = 0; y < h; y++) Array.Copy(src.m_Pixels, y * src.width, d, y * dst.width, w);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot { get; private set; }          // in pixels, from the rect's bottom-left
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        public Texture2D associatedAlphaSplitTexture => null;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit <= 0 ? 100f : pixelsPerUnit, name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Never null, even for an unknown name, where Unity returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
        T Get<T>(string n, T def) => m_Props.TryGetValue(n, out var v) && v is T t ? t : def;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for properties set on this material, where Unity answers from the properties
        /// its shader declares.
        /// </summary>
        public bool HasProperty(string n) => m_Props.ContainsKey(n);
        public void SetFloat(string n, float v) => m_Props[n] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetColor(string n, Color v) => m_Props[n] = v;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetTexture(string n, Texture v) => m_Props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Bounds bounds { get; set; }
        public void Clear() { vertices = Array.Empty<Vector3>(); triangles = Array.Empty<int>(); uv = Array.Empty<Vector2>(); normals = Array.Empty<Vector3>(); bounds = default; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns and edits the shared mesh itself. Unity duplicates an assigned shared mesh on
        /// first access, so that edits stay with this object.
        /// </summary>
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Returns the shared material itself, where Unity gives this renderer its own copy on
        /// first access.
        /// </summary>
        public Material material { get => sharedMaterial ??= new Material(Shader.Find("Standard")); set => sharedMaterial = value; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
