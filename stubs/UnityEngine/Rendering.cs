// Stand-in of the Unity engine's rendering side, written from the app's calls. Textures hold real
// pixels (decoded and encoded with StbImageSharp / StbImageWriteSharp) and materials real properties;
// the renderer itself is plain: cameras draw nothing and ReadPixels gives blank pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, DXT1 = 10, DXT5 = 12, ETC2_RGBA8 = 47, ASTC_6x6 = 50 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color32[] _pixels;
        public TextureFormat format = TextureFormat.RGBA32;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            _pixels = Enumerable.Repeat(new Color32(205, 205, 205, 255), width * height).ToArray();
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full image is returned. Unity, by contrast, gives the
        /// pixels of the requested level.
        /// </summary>
        public Color32[] GetPixels32(int mipLevel) => GetPixels32();
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) Put(x + i, y + j, colors[j * blockWidth + i]);
        }
        void Put(int x, int y, Color32 c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public void SetPixels32(Color32[] p) => _pixels = (Color32[])p.Clone();
        public Color[] GetPixels() => _pixels.Select(c => (Color)c).ToArray();
        public void SetPixels(Color[] p) => _pixels = p.Select(c => (Color32)c).ToArray();
        /// <summary>
        /// Out-of-range coordinates are always clamped, whatever wrapMode says, and
        /// GetPixelBilinear inherits this. Unity, by contrast, repeats them when the texture wraps.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        /// <summary>Bilinear sample at normalized coordinates (clamped), as a shader would.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(a, b, fx), Color.Lerp(c, d, fx), fy);
        }
        /// <summary>
        /// Empty here because the pixels live only in the array. Unity, by contrast, uploads them
        /// to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads a block of the active render target: the plain renderer gives blank (grey) pixels.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            bool drawn = rt != null && (object)rt._blit != null;
            var blank = new Color32(205, 205, 205, 255);
            int x0 = Math.Max(destX, 0), x1 = Math.Min(destX + (int)source.width, width);
            for (int y = 0; y < (int)source.height; y++)
                if (!drawn) { if (destY + y >= 0 && destY + y < height && x1 > x0) Array.Fill(_pixels, blank, (destY + y) * width + x0, x1 - x0); }
                else for (int x = 0; x < (int)source.width; x++) Put(destX + x, destY + y, rt.Sample((int)source.x + x, (int)source.y + y));
        }

        /// <summary>Decodes PNG/JPG bytes (rows bottom-up, as the engine keeps them); false when they are no image.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored and format is left as it was. Unity, by contrast, sets RGB24
        /// for JPG and ARGB32 for PNG.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            width = img.Width; height = img.Height;
            _pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
                }
            return true;
        }
        byte[] TopDownRgba()
        {
            var b = new byte[width * height * 4];
            for (int y = 0; y < height; y++)   // Color32 is r, g, b, a bytes: rows copy as they are
                System.Runtime.InteropServices.MemoryMarshal.AsBytes(_pixels.AsSpan(y * width, width)).CopyTo(b.AsSpan((height - 1 - y) * width * 4));
            return b;
        }
        public byte[] EncodeToPNG()
        {
            StbImageWrite.stbi_write_force_png_filter = 0;   // one row filter and a short match search: ten times faster, same pixels
            StbImageWrite.stbi_write_png_compression_level = 1;
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;
        public Rendering.TextureDimension dimension = Rendering.TextureDimension.Tex2D;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture GetTemporary(int w, int h, int depth = 0) => new RenderTexture(w, h, depth);
        public static RenderTexture GetTemporary(int w, int h, int depth, RenderTextureFormat f, RenderTextureReadWrite rw) => new RenderTexture(w, h, depth, f);
        /// <summary>
        /// Each GetTemporary call makes a new texture, and releasing does nothing. Unity, by
        /// contrast, pools and reuses temporaries.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture rt) { }
        internal Texture2D _blit;
        internal Color32 Sample(int x, int y) => _blit != null ? (Color32)_blit.GetPixel(x * _blit.width / Math.Max(1, width), y * _blit.height / Math.Max(1, height)) : new Color32(205, 205, 205, 255);
    }

    public static class Graphics
    {
        /// <summary>Copies a texture into a render target (scaled), the one draw the plain renderer does.</summary>
        public static void Blit(Texture source, RenderTexture dest) { if (dest != null) dest._blit = source as Texture2D; }
        /// <summary>
        /// The material is ignored and the texture is copied as is. Unity, by contrast, draws it
        /// through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader. Unity, by contrast, returns null when no shader of that
        /// name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = -1;
        readonly Dictionary<string, Texture> _textures = new();
        readonly Dictionary<string, Vector2> _scales = new(), _offsets = new();
        readonly Dictionary<string, Color> _colors = new();
        readonly Dictionary<string, float> _floats = new();
        readonly HashSet<string> _keywords = new();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }
        public void CopyPropertiesFromMaterial(Material m)
        {
            shader = m.shader; renderQueue = m.renderQueue;
            void Copy<T>(Dictionary<string, T> to, Dictionary<string, T> from) { to.Clear(); foreach (var kv in from) to[kv.Key] = kv.Value; }
            Copy(_textures, m._textures); Copy(_scales, m._scales); Copy(_offsets, m._offsets); Copy(_colors, m._colors); Copy(_floats, m._floats);
            _keywords.Clear(); _keywords.UnionWith(m._keywords);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Texture GetTexture(string p) => _textures.TryGetValue(p, out var t) ? t : null;
        public void SetTexture(string p, Texture t) => _textures[p] = t;
        public Vector2 GetTextureScale(string p) => _scales.TryGetValue(p, out var v) ? v : Vector2.one;
        public void SetTextureScale(string p, Vector2 v) => _scales[p] = v;
        public Vector2 GetTextureOffset(string p) => _offsets.TryGetValue(p, out var v) ? v : Vector2.zero;
        public void SetTextureOffset(string p, Vector2 v) => _offsets[p] = v;
        public Color GetColor(string p) => _colors.TryGetValue(p, out var c) ? c : Color.white;
        public void SetColor(string p, Color c) => _colors[p] = c;
        public float GetFloat(string p) => _floats.TryGetValue(p, out var f) ? f : 0;
        public void SetFloat(string p, float f) => _floats[p] = f;
        public void EnableKeyword(string k) => _keywords.Add(k);
        public bool IsKeywordEnabled(string k) => _keywords.Contains(k);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool _instanced;
        /// <summary>The renderer's own copies: made from the materials it was given at the first read after, named "… (Instance)".</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _shared = _shared.Select(m => m == null ? null : new Material(m) { name = m.name.EndsWith(" (Instance)") ? m.name : m.name + " (Instance)" }).ToArray();
                    _instanced = true;
                }
                return (Material[])_shared.Clone();
            }
            set { _shared = (Material[])(value ?? new Material[0]).Clone(); _instanced = false; }
        }
        public Material[] sharedMaterials { get => (Material[])_shared.Clone(); set { _shared = (Material[])(value ?? new Material[0]).Clone(); _instanced = false; } }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { var m = materials; if (m.Length == 0) m = new Material[1]; m[0] = value; materials = m; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
    }
    public class BoxCollider : Collider { public Vector3 size = Vector3.one, center; }
    public class MeshCollider : Collider { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, orthographicSize = 5;
        public bool orthographic;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;
        /// <summary>
        /// Falls back to any enabled camera when none is tagged MainCamera. Unity, by contrast,
        /// returns null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera") ?? Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
        /// <summary>The plain renderer draws nothing: the target keeps blank pixels.</summary>
        public void Render() { }
        /// <summary>
        /// Reports success without drawing any face.
        /// </summary>
        public bool RenderToCubemap(RenderTexture rt, int faceMask) => true;

        float Tan => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Ray ScreenPointToRay(Vector3 p)
        {
            // Screen points map to the whole screen, and perspective rays start at the camera
            // position. Unity, by contrast, honours the viewport rect and starts rays on the near
            // clip plane.
            float nx = p.x / pixelWidth * 2 - 1, ny = p.y / pixelHeight * 2 - 1;
            if (orthographic)
                return new Ray(transform.TransformPoint(new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0)), transform.forward);
            var dir = transform.rotation * new Vector3(nx * Tan * aspect, ny * Tan, 1);
            return new Ray(transform.position, dir);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float nx = p.x / pixelWidth * 2 - 1, ny = p.y / pixelHeight * 2 - 1;
            var local = orthographic ? new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, p.z) : new Vector3(nx * Tan * aspect * p.z, ny * Tan * p.z, p.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Light : Behaviour { public float intensity = 1; }
    public class Skybox : Behaviour { public Material material; }
    public class LightProbeGroup : Component { }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2, Tex3D = 3, Cube = 4 }
}
