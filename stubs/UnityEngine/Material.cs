// Stand-in for the Unity engine: Material, which stores the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Shader _shader;
        private Texture _mainTexture;
        private Dictionary<int, float> _floats = new Dictionary<int, float>();
        private Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Vector2> _textureOffsets = new Dictionary<int, Vector2>();
        private Material _owner;

        public Material(Shader shader)
        {
            _shader = shader;
            _owner = this;
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            _shader = source._shader;
            _mainTexture = source._mainTexture;
            _floats = new Dictionary<int, float>(source._floats);
            _colors = new Dictionary<int, Color>(source._colors);
            _vectors = new Dictionary<int, Vector4>(source._vectors);
            _textureOffsets = new Dictionary<int, Vector2>(source._textureOffsets);
            _owner = this;
        }

        private void Own()
        {
            if (ReferenceEquals(_owner, this))
                return;
            _floats = new Dictionary<int, float>(_floats);
            _colors = new Dictionary<int, Color>(_colors);
            _vectors = new Dictionary<int, Vector4>(_vectors);
            _textureOffsets = new Dictionary<int, Vector2>(_textureOffsets);
            _owner = this;
        }

        public Texture mainTexture
        {
            get { return _mainTexture; }
            set { _mainTexture = value; }
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            Own();
            _floats[nameID] = value;
        }

        public float GetFloat(int nameID)
        {
            float value;
            Own();
            _floats.TryGetValue(nameID, out value);
            return value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            Own();
            _colors[nameID] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            Own();
            _vectors[nameID] = value;
        }

        /// <summary>
        /// Colours and vectors are kept in separate tables here, so a value set with SetColor is
        /// not seen by GetVector, unlike Unity, where both share one property and GetVector returns
        /// the colour.
        /// </summary>
        public Vector4 GetVector(int nameID)
        {
            Vector4 value;
            Own();
            _vectors.TryGetValue(nameID, out value);
            return value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Own();
            _textureOffsets[Shader.PropertyToID(name)] = value;
        }
    }
}
