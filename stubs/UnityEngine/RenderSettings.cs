// Stand-in for the Unity engine: RenderSettings, which stores the ambient colour.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
    }
}
