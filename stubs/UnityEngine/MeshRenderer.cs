// Stand-in for the Unity engine: MeshRenderer; bounds come from the MeshFilter's mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null || filter.SharedMesh == null)
                return base.WorldBounds();
            return ToWorld(filter.SharedMesh.LocalBounds());
        }
    }
}
