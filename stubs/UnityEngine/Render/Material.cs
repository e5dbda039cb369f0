// Stand-in for the Unity engine's Material, so the game's code runs here.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader and the named colours, numbers, vectors and textures set on it.</summary>
    public class Material : Object
    {
        private Shader _shader;
        private int _renderQueue = -1;
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> _textureOffsets = new Dictionary<string, Vector2>();

        /// <summary>A material with no shader, the placeholder for a missing one.</summary>
        public Material()
        {
            // Unity's Material has no public parameterless constructor. This stub gives one, which
            // makes a material with no shader and _Color already white.
            _colors["_Color"] = Color.white;
        }

        public Material(Shader shader)
            : this()
        {
            _shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            CopyFrom(source);
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        /// <summary>The queue set on the material, or the shader's when none is set (-1).</summary>
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : (_shader != null ? _shader.renderQueue : 2000); }
            set { _renderQueue = value; }
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }

        public Color GetColor(string propertyName)
        {
            Color value;
            if (_colors.TryGetValue(propertyName, out value))
            {
                return value;
            }
            Vector4 vector;
            return _vectors.TryGetValue(propertyName, out vector) ? (Color)vector : default(Color);
        }

        public void SetFloat(string propertyName, float value)
        {
            _floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float value;
            return _floats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public void SetInt(string propertyName, int value)
        {
            _floats[propertyName] = value;
        }

        public int GetInt(string propertyName)
        {
            return (int)GetFloat(propertyName);
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            _vectors[propertyName] = vector;
        }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 value;
            if (_vectors.TryGetValue(propertyName, out value))
            {
                return value;
            }
            Color color;
            return _colors.TryGetValue(propertyName, out color) ? (Vector4)color : Vector4.zero;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _textures[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture value;
            return _textures.TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            _textureOffsets[propertyName] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 value;
            return _textureOffsets.TryGetValue(propertyName, out value) ? value : Vector2.zero;
        }

        internal protected override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.CopyFrom(this);
            return copy;
        }

        private void CopyFrom(Material source)
        {
            _shader = source._shader;
            _renderQueue = source._renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _vectors = new Dictionary<string, Vector4>(source._vectors);
            _textures = new Dictionary<string, Texture>(source._textures);
            _textureOffsets = new Dictionary<string, Vector2>(source._textureOffsets);
        }
    }
}
