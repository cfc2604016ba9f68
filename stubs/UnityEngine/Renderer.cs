// Stand-in for the Unity engine: Renderer, which stores its enabled flag and material and gives its world bounds.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material _sharedMaterial;
        [NonSerialized] private bool _instanced;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterial != null ? _sharedMaterial : DefaultMaterial; }
            set
            {
                _sharedMaterial = value;
                _instanced = false;
            }
        }

        public Material material
        {
            get
            {
                if (!_instanced)
                {
                    Material source = sharedMaterial;
                    _sharedMaterial = source != null ? new Material(source) : new Material((Shader)null);
                    _instanced = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _instanced = true;
            }
        }

        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        internal virtual Material DefaultMaterial
        {
            get { return null; }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal Bounds ToWorld(Bounds local)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 size = local.size;
            // The size is only scaled, never rotated, so a rotated renderer keeps its unrotated
            // extents; Unity's bounds enclose the rotated box.
            size = new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z));
            return new Bounds(transform.TransformPoint(local.center), size);
        }
    }
}
