// Stand-in for the Unity engine: renderers, materials, shaders, meshes, sprites and textures — data holders, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Renderer : Component
    {
        Material shared, instance;
        Bounds? boundsSet;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// In Unity, isVisible is true only while some camera renders the renderer; this stub has
        /// no cameras, so it only checks that the renderer is enabled and its object is active in
        /// the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        // A plain stored value; unset, the renderer works it out from what it shows (or a point at its position).
        public Bounds bounds { get => boundsSet ?? ComputeBounds(); set => boundsSet = value; }
        protected virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial { get => shared; set { shared = value; instance = null; } }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (instance == null && shared != null)
                {
                    instance = new Material(shared) { name = shared.name + " (Instance)" };
                    shared = instance;
                }
                return instance;
            }
            set { shared = value; instance = value; }
        }

        protected Bounds WorldBounds(Bounds local) => Transformed(transform.localToWorldMatrix, local);

        // The axis-aligned box around the eight transformed corners of a box.
        internal static Bounds Transformed(Matrix4x4 m, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var b = new Bounds(m.MultiplyPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds ComputeBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            return mesh != null && mesh.vertexCount > 0 ? WorldBounds(mesh.bounds) : base.ComputeBounds();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        protected override Bounds ComputeBounds() => sprite != null ? WorldBounds(sprite.bounds) : base.ComputeBounds();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Reading mesh returns the shared mesh itself, so edits reach every filter that shares it;
        /// in Unity, the first read of MeshFilter.mesh makes this filter its own copy of a shared
        /// mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name gives a shader, created and cached on first request; Unity's
            // Shader.Find returns null for a shader it cannot find.
            if (!known.TryGetValue(name, out Shader s)) known[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
        public static float GetGlobalFloat(string name) => globalFloats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Material : Object
    {
        [Serializable] class Prop { public string key; public object value; }
        List<Prop> props = new List<Prop>();   // a list of a [Serializable] type: Instantiate copies it

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (Prop p in source.props) Set(p.key, p.value);
        }

        void Set(string key, object value)
        {
            Prop p = props.Find(x => x.key == key);
            if (p == null) props.Add(new Prop { key = key, value = value }); else p.value = value;
        }
        bool TryGet(string key, out object value)
        {
            Prop p = props.Find(x => x.key == key);
            value = p?.value;
            return p != null;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// The answer depends only on which keys have been set, plus _MainTex and _Color, whatever
        /// the shader; in Unity, HasProperty checks the properties that the material's shader
        /// declares.
        /// </summary>
        public bool HasProperty(string name) => TryGet(name, out _) || TryGet(name + "_ST", out _) || name == "_MainTex" || name == "_Color";
        public void SetTexture(string name, Texture value) => Set(name, value);
        public Texture GetTexture(string name) => TryGet(name, out object v) ? v as Texture : null;
        public void SetFloat(string name, float value) => Set(name, value);
        public float GetFloat(string name) => TryGet(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => Set(name, value);
        public Color GetColor(string name) => TryGet(name, out object v) && v is Color c ? c : Color.white;
        public void SetTextureScale(string name, Vector2 value) => Set(name + "_ST", value);
        public Vector2 GetTextureScale(string name) => TryGet(name + "_ST", out object v) && v is Vector2 s ? s : Vector2.one;
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Vector2[] uvs = new Vector2[0];
        Color32[] cols = new Color32[0];
        int[] tris = new int[0];

        public int vertexCount => verts.Length;
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])tans.Clone(); set => tans = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
        /// <summary>
        /// Triangles are stored as given: indices are not checked against vertexCount and bounds
        /// are not recalculated, whereas Unity rejects out-of-range indices with an error and
        /// recalculates the bounds when triangles are assigned.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = Copy(value); }
        public Color32[] colors32 { get => (Color32[])cols.Clone(); set => cols = Copy(value); }
        public Color[] colors
        {
            get => Array.ConvertAll(cols, c => (Color)c);
            set => cols = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c);
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0];
            uvs = new Vector2[0]; cols = new Color32[0]; tris = new int[0];
            bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], e1 = verts[tris[i + 1]] - a, e2 = verts[tris[i + 2]] - a;
                var face = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                for (int k = 0; k < 3; k++) n[tris[i + k]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);
        /// <summary>
        /// mergeSubMeshes and subMeshIndex are ignored, so every input mesh's triangles always end
        /// up in one list, and tangents are always dropped; in Unity, mergeSubMeshes false keeps
        /// each instance as its own submesh, and tangents are combined.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>();
            var c = new List<Color32>(); var t = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = v.Count;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (Vector3 p in m.verts) v.Add(mat.MultiplyPoint(p));
                if (m.norms.Length == m.verts.Length) foreach (Vector3 p in m.norms) n.Add(mat.MultiplyVector(p).normalized);
                if (m.uvs.Length == m.verts.Length) u.AddRange(m.uvs);
                if (m.cols.Length == m.verts.Length) c.AddRange(m.cols);
                foreach (int i in m.tris) t.Add(i + offset);
            }
            verts = v.ToArray();
            norms = n.Count == v.Count ? n.ToArray() : new Vector3[0];
            uvs = u.Count == v.Count ? u.ToArray() : new Vector2[0];
            cols = c.Count == v.Count ? c.ToArray() : new Color32[0];
            tans = new Vector4[0];
            tris = t.ToArray();
            RecalculateBounds();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((0.5f - pivot.x / rect.width) * size.x, (0.5f - pivot.y / rect.height) * size.y, 0f);
                return new Bounds(center, size);
            }
        }

        // pivot is given relative (0..1) as in Unity, and kept in pixels as Sprite.pivot reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public float mipMapBias { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// A new texture is made on every call and release does nothing, since nothing is
        /// allocated; Unity pools temporary render textures and reuses them between calls.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;   // row by row, bottom row first, as Unity counts y

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Resize(width, height, new Color32(205, 205, 205, 255));
        }

        public TextureFormat format { get; private set; }
        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }

        void Resize(int w, int h, Color32 fill)
        {
            base.width = Math.Max(w, 0);
            base.height = Math.Max(h, 0);
            pixels = new Color32[base.width * base.height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are ignored here, and GetPixel below clamps them to
            // the edge; in Unity, both follow the texture's wrap mode (clamp or repeat).
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        // Nothing is drawn, so the screen read back is black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var black = new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, black);
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    if (alpha) raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Decodes 8-bit non-interlaced grey/RGB/grey+alpha/RGBA PNGs; other PNGs keep their size with blank pixels,
        // and data that is not a PNG leaves a blank 2x2 texture (and returns false).
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            var blank = new Color32(255, 255, 255, 255);
            // Only PNG data is recognised, so JPG data returns false here, even though Unity's
            // LoadImage decodes JPG as well as PNG.
            if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
            {
                Resize(2, 2, blank);
                return false;
            }
            int w = (int)ReadBE(data, 16), h = (int)ReadBE(data, 20);
            int depth = data[24], type = data[25], interlace = data[28];
            format = type == 2 || type == 0 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            Resize(w, h, blank);
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || channels == 0 || interlace != 0) return true;
            try { Decode(data, channels); } catch (Exception) { }
            return true;
        }

        void Decode(byte[] data, int channels)
        {
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int len = (int)ReadBE(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IDAT") idat.Write(data, pos + 8, len);
                if (type == "IEND") break;
                pos += 12 + len;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            byte[] b = raw.ToArray();
            int stride = width * channels;
            var prev = new byte[stride];
            var row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int start = y * (stride + 1), filter = b[start];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0, up = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = b[start + 1 + i];
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += up; break;
                        case 3: x += (a + up) / 2; break;
                        case 4:
                            int p = a + up - c, pa = Math.Abs(p - a), pb = Math.Abs(p - up), pc = Math.Abs(p - c);
                            x += pa <= pb && pa <= pc ? a : pb <= pc ? up : c;
                            break;
                    }
                    row[i] = (byte)x;
                }
                int ty = height - 1 - y;
                for (int xx = 0; xx < width; xx++)
                {
                    int o = xx * channels;
                    pixels[ty * width + xx] = channels switch
                    {
                        1 => new Color32(row[o], row[o], row[o], 255),
                        2 => new Color32(row[o], row[o], row[o], row[o + 1]),
                        3 => new Color32(row[o], row[o + 1], row[o + 2], 255),
                        _ => new Color32(row[o], row[o + 1], row[o + 2], row[o + 3]),
                    };
                }
                (prev, row) = (row, prev);
            }
        }

        static uint ReadBE(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(byte[] b, int offset, int count, uint crc)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
