// Stand-in for Unity UI: CanvasScaler, which stores its reference resolution; nothing is scaled.
using UnityEngine;

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        private Vector2 _referenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return _referenceResolution; }
            set { _referenceResolution = value; }
        }

        protected virtual void Handle()
        {
        }
    }
}
