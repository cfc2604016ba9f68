// Stand-in for Unity UI: Button, whose onClick the submit key invokes while it is selected.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return _onClick; }
            set { _onClick = value; }
        }

        internal void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            _onClick.Invoke();
        }
    }
}
