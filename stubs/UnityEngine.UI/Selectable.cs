// Stand-in for Unity UI: Selectable, with its navigation links, interactable flag and selection.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        private Navigation _navigation = new Navigation { mode = Navigation.Mode.Automatic };
        private bool _interactable = true;

        public Navigation navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public void Select()
        {
            EventSystem current = EventSystem.current;
            if (current == null || current._selecting)
                return;
            current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Interactable unless switched off here or by an enabled CanvasGroup above it, up to one that ignores its parents.</summary>
        internal bool IsInteractable()
        {
            if (!_interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        return true;
                }
            return true;
        }

        /// <summary>The Selectable a move of (dx, dy) leads to: the explicit link, or the nearest one that way.</summary>
        internal Selectable FindSelectableOn(int dx, int dy)
        {
            switch (_navigation.mode)
            {
                case Navigation.Mode.Explicit:
                    if (dy > 0)
                        return _navigation.selectOnUp;
                    if (dy < 0)
                        return _navigation.selectOnDown;
                    return dx < 0 ? _navigation.selectOnLeft : _navigation.selectOnRight;
                case Navigation.Mode.None:
                    return null;
                case Navigation.Mode.Horizontal:
                    if (dy != 0)
                        return null;
                    break;
                case Navigation.Mode.Vertical:
                    if (dx != 0)
                        return null;
                    break;
            }
            // Distances run from this object's position, not from the edge of its rect as in Unity
            // UI, and the move is taken along world axes without turning it by the object's
            // rotation.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (GameObject go in EngineHost.AllGameObjects)
            {
                foreach (Selectable other in go.GetComponents<Selectable>())
                {
                    if (other == this || !other.isActiveAndEnabled || !other.IsInteractable() || other._navigation.mode == Navigation.Mode.None)
                        continue;
                    Vector3 v = other.transform.position - from;
                    float dot = dx * v.x + dy * v.y;
                    if (dot <= 0f)
                        continue;
                    float score = dot / v.sqrMagnitude;
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = other;
                    }
                }
            }
            return best;
        }
    }
}
