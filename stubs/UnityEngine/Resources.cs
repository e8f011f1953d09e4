// Stand-in for UnityEngine.Resources and the asset types it hands out: TextAsset, Texture/Texture2D (PNG size and encoding), Sprite, Font, Material, Shader.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] textExts = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        /// <summary>Where the build copies every Resources/ folder of the code.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host: an asset (a prefab built in code, a clip...) under a Resources path. A GameObject becomes a prefab asset:
        /// it leaves the scene and gets no messages (build its children under it after registering).</summary>
        public static void Register(string path, Object asset)
        {
            registered[path] = asset;
            if (asset is GameObject g && !g.asset)
            {
                bool wasActive = g.activeInHierarchy;
                g.asset = true;
                if (wasActive) Player.Propagate(g, false);
            }
        }
        internal static void ResetCache() => cache.Clear();

        static string FindFile(string path, IEnumerable<string> exts) => exts.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
        static string LastSegment(string path) => path.Substring(path.LastIndexOf('/') + 1);

        /// <summary>
        /// With type Object only the text extensions below are searched, so this stub's Load(path)
        /// finds no texture, clip or other asset, unlike Unity, which returns whatever asset lies
        /// at the path.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var r) && r)
            {
                if (type.IsInstanceOfType(r)) return r;
                if (r is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (cache.TryGetValue((path, type), out var c) && c) return c;
            Object made = null;
            string name = LastSegment(path), file;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                if ((file = FindFile(path, textExts)) != null) made = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if ((file = FindFile(path, new[] { ".json", ".asset" })) != null)
                {
                    var json = File.ReadAllText(file);
                    try { made = ScriptableObject.Create(type, so => { so.name = name; JsonUtility.FromJsonOverwrite(json, so); }); }
                    catch (ArgumentException e) { Debug.LogError($"Resources.Load: {file}: {e.Message}"); }
                }
            }
            else if (type == typeof(AudioClip)) made = AudioClip.Create(name, 44100, 1, 44100, false);
            else if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                // A missing image file still yields a 1x1 texture or sprite here, where Unity
                // would return null.
                var tex = new Texture2D(1, 1);
                if ((file = FindFile(path, new[] { ".png", ".jpg", ".jpeg" })) != null) tex.LoadImage(File.ReadAllBytes(file));
                tex.name = name;
                made = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            else if (type == typeof(Material)) made = new Material((Shader)null);
            else if (type == typeof(Font)) made = new Font();
            if (made is null) return null;
            made.name = name;
            return cache[(path, type)] = made;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Text(data);
        /// <summary>Bytes read as UTF-8 text, a leading byte-order mark dropped (a text asset's, a download's).</summary>
        internal static string Text(byte[] bytes) => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public Vector2 texelSize => new Vector2(1f / Math.Max(1, width), 1f / Math.Max(1, height));
    }

    public class Texture2D : Texture
    {
        Color32[] px;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip-chain arguments are ignored; every texture keeps one Color32 per
        /// pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height); }

        public bool Resize(int w, int h) { width = Math.Max(1, w); height = Math.Max(1, h); px = new Color32[width * height]; return true; }

        /// <summary>Takes the size from a PNG or JPEG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored here, unlike in Unity.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            int Be(int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | data[at + i]; return v; }
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { Resize(Be(16, 4), Be(20, 4)); return true; }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) { Resize(Be(i + 7, 2), Be(i + 5, 2)); return true; }
                i += 2 + Be(i + 2, 2);
            }
            return false;
        }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            void Chunk(string type, byte[] body)
            {
                var all = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
                ms.Write(BigEndian((uint)body.Length)); ms.Write(all); ms.Write(BigEndian(Crc(all)));
            }
            Chunk("IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++) { var c = px[y * width + x]; z.Write(new[] { c.r, c.g, c.b, c.a }); }
                }
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", new byte[0]);
            return ms.ToArray();
        }
        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored and no target is allocated, unlike Unity's RenderTexture.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Bounds bounds => new Bounds((rect.size / 2 - pivot) / pixelsPerUnit, (Vector3)(rect.size / pixelsPerUnit));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);
        /// <summary>
        /// extrude, meshType and border are accepted but ignored, unlike Unity, which uses them to
        /// build the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public class Font : Object { }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; renderQueue = source.renderQueue; props = new Dictionary<string, object>(source.props); name = source.name; }
        T Get<T>(string key, T fallback) => props.TryGetValue(key, out var v) && v is T t ? t : fallback;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color c) => props[name] = c;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTextureScale(string name, Vector2 s) => props[name + "_ST_scale"] = s;
    }
}
