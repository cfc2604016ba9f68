// Stand-in for Unity UI: VerticalLayoutGroup, which stands its active children in a column going down from its
// top, first child first, at the end of each frame as the engine's layout rebuild does. UI elements here have no
// height, so each child stands the spacing below the one before.
using UnityEngine;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
        private float _spacing;

        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        private void LateUpdate()
        {
            float y = 0f;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                    continue;
                child.localPosition = new Vector3(0f, y, child.localPosition.z);
                y -= _spacing;
            }
        }
    }
}
