// Stand-in for Unity's event system: EventSystem, the current selection and the select/deselect events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        internal static List<EventSystem> _systems = new List<EventSystem>();

        [NonSerialized] private GameObject _currentSelected;
        [NonSerialized] internal bool _selecting;

        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            if (selected != _currentSelected)
            {
                BaseEventData data = new BaseEventData(this);
                Execute<IDeselectHandler>(_currentSelected, h => h.OnDeselect(data));
                _currentSelected = selected;
                Execute<ISelectHandler>(_currentSelected, h => h.OnSelect(data));
            }
            _selecting = false;
        }

        /// <summary>Calls the handlers of type T on target's components, skipping disabled or inactive ones.</summary>
        internal static void Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null)
                return;
            // A handler component that is not a Behaviour is still called on an inactive object
            // here, unlike Unity's ExecuteEvents, which skips a target that is not active in the
            // hierarchy.
            foreach (T handler in target.GetComponents<T>())
            {
                Behaviour behaviour = handler as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    EngineHost.Report(e);
                }
            }
        }

        private void OnEnable()
        {
            _systems.Add(this);
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }
    }
}
