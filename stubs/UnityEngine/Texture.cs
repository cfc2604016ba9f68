// Stand-in for the Unity engine: Texture, which stores its size and sampling settings.
namespace UnityEngine
{
    /// <summary>
    /// Holds width, height, filter mode and wrap mode as plain stored values.
    /// </summary>
    public class Texture : Object
    {
        private int _width;
        private int _height;
        private FilterMode _filterMode;
        private TextureWrapMode _wrapMode;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public FilterMode filterMode
        {
            get { return _filterMode; }
            set { _filterMode = value; }
        }

        public TextureWrapMode wrapMode
        {
            get { return _wrapMode; }
            set { _wrapMode = value; }
        }
    }
}
