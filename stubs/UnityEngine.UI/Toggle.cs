// Stand-in for Unity UI: Toggle, whose isOn the submit key flips while it is selected.
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        private bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set { _isOn = value; }
        }

        internal void Flip()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }
}
