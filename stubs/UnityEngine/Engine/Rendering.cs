// Stand-in for UnityEngine (Unity engine API): renderers, materials, sprites, textures and meshes; they hold what is set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder, sortingLayerID;
        Material[] shared = new Material[0];
        bool instanced;

        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; instanced = false; } }
        public Material material { get { return materials.Length > 0 ? shared[0] : null; } set { sharedMaterial = value; instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!instanced)
                    for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]);
                instanced = true;
                return (Material[])shared.Clone();
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself. In Unity, the first read gives a copy, so edits don't
        /// reach other users of that mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1f;
        public int fontSize;
        public Font font;
        public Color color = Color.white;
    }

    public class Font : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader in this stub. Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Vector2 mainTextureOffset { get { Vector2 v; offsets.TryGetValue("_MainTex", out v); return v; } set { SetTextureOffset("_MainTex", value); } }
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] image;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        /// <summary>
        /// The format, mipChain and linear arguments are ignored here; Unity builds the texture
        /// with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Throws when RenderTexture.active is null. Unity reads from the screen in that case.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
        public void Apply(bool updateMipmaps = true) { }
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }
        /// <summary>
        /// Only stores the bytes and keeps the size and pixels, unlike Unity, which decodes the
        /// image and resizes the texture to it.
        /// </summary>
        public bool LoadImage(byte[] data) { image = data; return data != null && data.Length > 0; }
        /// <summary>
        /// Gives back the bytes from LoadImage, not an encoding of the pixels as Unity does.
        /// </summary>
        public byte[] EncodeToPNG() { return image ?? new byte[0]; }
    }

    public enum SpritePackingMode { Tight, Rectangle }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public bool packed { get { return false; } }
        public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }
        public Vector2[] uv
        {
            get
            {
                float w = texture != null ? texture.width : rect.width, h = texture != null ? texture.height : rect.height;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }

        public Vector2[] vertices
        {
            get
            {
                float l = -pivot.x / pixelsPerUnit, b = -pivot.y / pixelsPerUnit, r = l + rect.width / pixelsPerUnit, t = b + rect.height / pixelsPerUnit;
                return new[] { new Vector2(l, t), new Vector2(r, t), new Vector2(l, b), new Vector2(r, b) };
            }
        }
        public ushort[] triangles { get { return new ushort[] { 0, 1, 2, 2, 1, 3 }; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public class Mesh : Object
    {
        List<int[]> submeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        public int subMeshCount { get { return submeshes.Count; } set { while (submeshes.Count < value) submeshes.Add(new int[0]); submeshes.RemoveRange(value, submeshes.Count - value); } }
        public int[] triangles { get { var all = new List<int>(); foreach (var s in submeshes) all.AddRange(s); return all.ToArray(); } set { submeshes = new List<int[]> { value }; } }
        public void SetTriangles(List<int> triangles, int submesh) { submeshes[submesh] = triangles.ToArray(); }
        public void SetTriangles(int[] triangles, int submesh) { submeshes[submesh] = (int[])triangles.Clone(); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// Channels other than 0 are dropped here; Unity keeps them as extra UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; submeshes = new List<int[]> { new int[0] }; }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { bounds = Physics.Enclose(vertices); }
    }

    public enum RenderTextureFormat { Default }
    public enum RenderTextureReadWrite { Linear }

    public class RenderTexture : Texture
    {
        internal Color[] pixels;
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always allocates a new texture; Unity reuses released temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture { width = width, height = height, pixels = new Color[width * height] };
        }
        public static void ReleaseTemporary(RenderTexture temp) { temp.pixels = null; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Only a Texture2D source works here. Its pixel array replaces dest's without scaling,
        /// while Unity accepts any texture and scales it to dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { dest.pixels = ((Texture2D)source).GetPixels(); }
    }

    public struct SortingLayer
    {
        static readonly string[] layers = { "Default", "Background", "Objects", "UI", "Overlay" };
        public static int NameToID(string name) { return Array.IndexOf(layers, name); }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
