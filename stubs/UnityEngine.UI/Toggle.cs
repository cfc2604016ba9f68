// Stand-in for Unity UI: Toggle, whose isOn the submit key flips while it is selected.
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [System.Serializable]
        public class ToggleEvent : UnityEngine.Events.UnityEvent<bool>
        {
        }

        private bool _isOn;
        private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        /// <summary>
        /// Unlike Unity UI, no ToggleGroup is consulted, so turning this on never switches others
        /// off.
        /// </summary>
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }

        internal void Flip()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }
}
