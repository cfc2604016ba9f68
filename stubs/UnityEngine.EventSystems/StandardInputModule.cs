// Stand-in for Unity's event system: the standard input module (arrow keys move, Return/Space submit, Escape cancels).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    internal static class StandardInputModule
    {
        [ModuleInitializer]
        internal static void Register()
        {
            EngineHost.BeforeUpdate += Process;
            EngineHost.OnReset += Clear;
        }

        private static void Clear()
        {
            EventSystem._systems.Clear();
            Graphic._defaultMaterial = null;
        }

        private static void Process()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
                return;
            GameObject selected = eventSystem.currentSelectedGameObject;

            // Moves fire only on the frame an arrow key goes down, with no repeat while it is
            // held, unlike Unity's StandaloneInputModule, which repeats navigation after a delay;
            // mouse and touch pointers are not processed here either.
            if (Input.GetKeyDown(KeyCode.UpArrow))
                Move(eventSystem, selected, 0, 1);
            else if (Input.GetKeyDown(KeyCode.DownArrow))
                Move(eventSystem, selected, 0, -1);
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
                Move(eventSystem, selected, -1, 0);
            else if (Input.GetKeyDown(KeyCode.RightArrow))
                Move(eventSystem, selected, 1, 0);

            selected = eventSystem.currentSelectedGameObject;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
            {
                EventSystem.Execute<Button>(selected, b => b.Press());
                EventSystem.Execute<Toggle>(selected, t => t.Flip());
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BaseEventData data = new BaseEventData(eventSystem);
                EventSystem.Execute<ICancelHandler>(selected, h => h.OnCancel(data));
            }
        }

        private static void Move(EventSystem eventSystem, GameObject selected, int dx, int dy)
        {
            EventSystem.Execute<Selectable>(selected, s =>
            {
                Selectable next = s.FindSelectableOn(dx, dy);
                if (next != null && next.isActiveAndEnabled)
                    eventSystem.SetSelectedGameObject(next.gameObject);
            });
        }
    }
}
