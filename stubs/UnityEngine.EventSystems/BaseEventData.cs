// Stand-in for Unity's event system: BaseEventData, which gives handlers the event system's selection.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return _eventSystem.currentSelectedGameObject; }
            set { _eventSystem.SetSelectedGameObject(value); }
        }
    }
}
