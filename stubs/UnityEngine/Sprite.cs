// Stand-in for the Unity engine: Sprite, a placeholder with a size in pixels and a pixels-per-unit scale.
namespace UnityEngine
{
    /// <summary>
    /// Bounds: rect size over pixelsPerUnit, offset by pivot; 200x100 pixels at 100, pivot (0,0),
    /// give size 2x1, centre (1,0.5).
    /// </summary>
    public sealed class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { _texture = texture, _rect = rect, _pivot = pivot, _pixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture
        {
            get { return _texture; }
        }

        public Rect rect
        {
            get { return _rect; }
        }

        public float pixelsPerUnit
        {
            get { return _pixelsPerUnit; }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
                Vector3 center = new Vector3((0.5f - _pivot.x) * size.x, (0.5f - _pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
