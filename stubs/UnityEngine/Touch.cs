// Stand-in for the Unity engine: a touch on the screen, as the host feeds it.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum TouchType
    {
        Direct,
        Indirect,
        Stylus
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        public TouchType type { get; set; }
    }
}
