// Stand-in for Unity UI: Navigation, how a Selectable hands the selection on.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        private Mode _mode;
        private Selectable _selectOnUp;
        private Selectable _selectOnDown;
        private Selectable _selectOnLeft;
        private Selectable _selectOnRight;

        public Mode mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public Selectable selectOnUp
        {
            get { return _selectOnUp; }
            set { _selectOnUp = value; }
        }

        public Selectable selectOnDown
        {
            get { return _selectOnDown; }
            set { _selectOnDown = value; }
        }

        public Selectable selectOnLeft
        {
            get { return _selectOnLeft; }
            set { _selectOnLeft = value; }
        }

        public Selectable selectOnRight
        {
            get { return _selectOnRight; }
            set { _selectOnRight = value; }
        }
    }
}
