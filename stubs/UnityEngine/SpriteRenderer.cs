// Stand-in for the Unity engine: SpriteRenderer, which stores its sprite and colour; bounds come from the sprite's size.
namespace UnityEngine
{
    /// <summary>
    /// World bounds are the sprite's, x of the centre mirrored under flipX; all share one lazily
    /// made Sprites-Default material.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        private static Material _defaultMaterial;

        private Sprite _sprite;
        private Color _color = Color.white;
        private bool _flipX;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public bool flipX
        {
            get { return _flipX; }
            set { _flipX = value; }
        }

        internal override Material DefaultMaterial
        {
            get
            {
                if (_defaultMaterial == null)
                    _defaultMaterial = new Material((Shader)null) { name = "Sprites-Default" };
                return _defaultMaterial;
            }
        }

        internal override Bounds WorldBounds()
        {
            if (_sprite == null)
                return base.WorldBounds();
            Bounds local = _sprite.bounds;
            if (_flipX)
                local.center = new Vector3(-local.center.x, local.center.y, local.center.z);
            return ToWorld(local);
        }
    }
}
