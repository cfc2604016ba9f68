// Stand-in for the Unity engine: RectTransform, a Transform of the UI, which the stand-in lays out with no size.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Rect rect
        {
            get { return new Rect(0f, 0f, 0f, 0f); }
        }
    }
}
