// Stand-in for the Unity engine: CanvasGroup; its interactable flag also gates the Selectables below it, up to a group that ignores its parents.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;
        private bool _interactable = true;
        private bool _blocksRaycasts = true;
        private bool _ignoreParentGroups;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return _blocksRaycasts; }
            set { _blocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return _ignoreParentGroups; }
            set { _ignoreParentGroups = value; }
        }
    }
}
