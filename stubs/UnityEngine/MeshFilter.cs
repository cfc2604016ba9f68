// Stand-in for the Unity engine: MeshFilter; reading mesh gives this filter its own copy of the shared mesh.
using System;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        [NonSerialized] private bool _instanced;

        public Mesh mesh
        {
            get
            {
                if (!_instanced)
                {
                    _sharedMesh = _sharedMesh != null ? _sharedMesh.Copy() : new Mesh();
                    _instanced = true;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _instanced = true;
            }
        }

        internal Mesh SharedMesh
        {
            get { return _sharedMesh; }
        }
    }
}
