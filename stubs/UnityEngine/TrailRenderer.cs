// Stand-in for the Unity engine: TrailRenderer, a renderer that draws nothing.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
    }
}
