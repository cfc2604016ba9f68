// Stand-in for the Unity engine: Font, a named placeholder with a material holding a placeholder texture.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        private Material _material;

        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public Material material
        {
            get
            {
                if (_material == null)
                    _material = new Material((Shader)null) { name = name, mainTexture = new Texture2D(1, 1) };
                return _material;
            }
            set { _material = value; }
        }
    }
}
