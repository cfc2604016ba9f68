// Stand-in for the Unity engine: Mesh, which stores its vertices, colours and second uv set.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Color[] _colors = new Color[0];
        private Vector2[] _uv2 = new Vector2[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); }
        }

        public int vertexCount
        {
            get { return _vertices.Length; }
        }

        public Color[] colors
        {
            get { return (Color[])_colors.Clone(); }
            // Any length is kept here, as with uv2; Unity logs an error and does not assign a
            // colour array whose length differs from the vertex count.
            set { _colors = (Color[])value.Clone(); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])_uv2.Clone(); }
            set { _uv2 = (Vector2[])value.Clone(); }
        }

        internal Mesh Copy()
        {
            Mesh copy = new Mesh { name = name + " Instance" };
            copy._vertices = _vertices;
            copy._colors = _colors;
            copy._uv2 = _uv2;
            return copy;
        }

        internal Bounds LocalBounds()
        {
            if (_vertices.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
