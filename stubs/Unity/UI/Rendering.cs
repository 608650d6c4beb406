// Stand-in for the Unity engine: renderers, Material, Shader, textures, Sprite, TextMesh, GUIText and Gizmos (not the engine; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, materials and textures here only hold their values. Reading material or materials
    /// clones a shared material once per renderer slot. Nothing is drawn.
    /// </summary>
    public class Renderer : Component
    {
        Material[] materialsValue = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return materialsValue.Length > 0 ? materialsValue[0] : null; }
            set
            {
                Material[] copy = materialsValue.Length > 0 ? (Material[])materialsValue.Clone() : new Material[1];
                copy[0] = value;
                materialsValue = copy;
            }
        }

        // As Unity: reading material(s) gives this renderer its own copies of the shared materials.
        public Material material { get { return OwnMaterial(0); } set { sharedMaterial = value; } }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materialsValue.Length; i++)
                    OwnMaterial(i);
                return (Material[])materialsValue.Clone();
            }
        }

        Material OwnMaterial(int index)
        {
            if (index >= materialsValue.Length)
                return null;
            Material current = materialsValue[index];
            if (current == null || ReferenceEquals(current.owner, this))
                return current;
            var instance = new Material(current);
            instance.name = current.name + " (Instance)";
            instance.owner = this;
            Material[] copy = (Material[])materialsValue.Clone();
            copy[index] = instance;
            materialsValue = copy;
            return instance;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                var copy = new Vector3[Math.Max(0, value)];
                Array.Copy(positions, copy, Math.Min(positions.Length, copy.Length));
                positions = copy;
            }
        }

        public void SetVertexCount(int count) { positionCount = count; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            var copy = (Vector3[])positions.Clone();
            copy[index] = position;
            positions = copy;
        }
    }

    public class Material : Object
    {
        internal Renderer owner;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            colors = new Dictionary<string, Color>(source.colors);
            name = source.name;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();
        static readonly Dictionary<string, Matrix4x4> globalMatrices = new Dictionary<string, Matrix4x4>();
        static readonly Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture>();

        Shader() { }

        // Unlike Unity there are no shader files: Find gives a shader of that name.
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static void SetGlobalColor(string propertyName, Color color) { globalColors[propertyName] = color; }
        public static void SetGlobalMatrix(string propertyName, Matrix4x4 matrix) { globalMatrices[propertyName] = matrix; }
        public static void SetGlobalTexture(string propertyName, Texture texture) { globalTextures[propertyName] = texture; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Lays the textures side by side in equal slices and returns their UV rectangles.
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
                rects[i] = new Rect((float)i / textures.Length, 0f, 1f / textures.Length, 1f);
            return rects;
        }
    }

    public sealed class RenderTexture : Texture
    {
    }

    public sealed class Sprite : Object { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class TextMesh : Component
    {
        string textValue = "";

        public string text { get { return textValue; } set { textValue = value ?? ""; } }
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
    }

    public sealed class GUIText : Behaviour { }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
