// Stand-in for Rewired: a player, whose actions take their values from the keyboard map and the touch controller.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        private const float ButtonThreshold = 0.5f;
        /// <summary>
        /// The double-press window is fixed at 0.3 seconds in this stub, whereas Rewired takes it
        /// from the action's input behavior, where it can be configured.
        /// </summary>
        private const float DoublePressTime = 0.3f;

        private readonly ControllerHelper _controllers;
        private readonly Dictionary<int, ActionState> _actions = new Dictionary<int, ActionState>();

        internal Player(Keyboard keyboard, CustomController touch)
        {
            _controllers = new ControllerHelper(keyboard);
            _controllers.AddController(touch, false);
            foreach (int action in ActionMap.Actions)
            {
                _actions[action] = new ActionState();
            }
        }

        public ControllerHelper controllers
        {
            get { return _controllers; }
        }

        public bool GetButton(int actionId)
        {
            return State(actionId)._positive;
        }

        public bool GetButtonDown(int actionId)
        {
            ActionState s = State(actionId);
            return s._positive && !s._wasPositive;
        }

        public bool GetButtonUp(int actionId)
        {
            ActionState s = State(actionId);
            return !s._positive && s._wasPositive;
        }

        public bool GetNegativeButtonDown(int actionId)
        {
            ActionState s = State(actionId);
            return s._negative && !s._wasNegative;
        }

        public bool GetButtonDoublePressDown(int actionId)
        {
            return State(actionId)._positiveDouble;
        }

        public bool GetNegativeButtonDoublePressDown(int actionId)
        {
            return State(actionId)._negativeDouble;
        }

        /// <summary>
        /// In this stub this returns the same unsmoothed value as GetAxisRaw, whereas Rewired's
        /// GetAxis applies the input behavior's sensitivity and, for digital sources, gravity.
        /// </summary>
        public float GetAxis(int actionId)
        {
            return State(actionId)._value;
        }

        public float GetAxisRaw(int actionId)
        {
            return State(actionId)._value;
        }

        public float GetAxisTimeActive(int actionId)
        {
            return GetAxisRawTimeActive(actionId);
        }

        public float GetAxisRawTimeActive(int actionId)
        {
            ActionState s = State(actionId);
            return s._value != 0f ? Time.unscaledTime - s._activeSince : 0f;
        }

        private ActionState State(int actionId)
        {
            ActionState s;
            return _actions.TryGetValue(actionId, out s) ? s : new ActionState();
        }

        // One input update: every action's value from the keys and the touch controller, with last frame's state kept.
        internal void Update()
        {
            CustomController touch = _controllers.GetControllerWithTag<CustomController>(ActionMap.TouchControllerTag);
            float now = Time.unscaledTime;
            foreach (KeyValuePair<int, ActionState> pair in _actions)
            {
                ActionState s = pair.Value;
                float value = Read(pair.Key, touch);
                if (value != 0f && s._value == 0f)
                {
                    s._activeSince = now;
                }
                s._value = value;
                s._wasPositive = s._positive;
                s._wasNegative = s._negative;
                s._positive = value > ButtonThreshold;
                s._negative = value < -ButtonThreshold;
                s._positiveDouble = s._positive && !s._wasPositive && DoublePress(ref s._lastPositivePress, now);
                s._negativeDouble = s._negative && !s._wasNegative && DoublePress(ref s._lastNegativePress, now);
            }
        }

        private static bool DoublePress(ref float lastPress, float now)
        {
            if (now - lastPress <= DoublePressTime)
            {
                lastPress = float.NegativeInfinity;
                return true;
            }
            lastPress = now;
            return false;
        }

        private static float Read(int action, CustomController touch)
        {
            float keys = 0f;
            foreach ((int action, KeyCode key, float value) entry in ActionMap.Keyboard)
            {
                if (entry.action == action && Input.GetKey(entry.key))
                {
                    keys += entry.value;
                }
            }
            keys = Math.Max(-1f, Math.Min(1f, keys));
            float pad = 0f;
            if (touch != null)
            {
                foreach ((int action, int axis) entry in ActionMap.TouchAxes)
                {
                    if (entry.action == action)
                    {
                        pad = touch._axes[entry.axis];
                    }
                }
                foreach ((int action, int button) entry in ActionMap.TouchButtons)
                {
                    if (entry.action == action && touch._buttons[entry.button])
                    {
                        pad = 1f;
                    }
                }
            }
            return Math.Abs(pad) > Math.Abs(keys) ? pad : keys;
        }

        private sealed class ActionState
        {
            internal float _value;
            internal float _activeSince;
            internal bool _positive;
            internal bool _wasPositive;
            internal bool _negative;
            internal bool _wasNegative;
            internal bool _positiveDouble;
            internal bool _negativeDouble;
            internal float _lastPositivePress = float.NegativeInfinity;
            internal float _lastNegativePress = float.NegativeInfinity;
        }

        public sealed class ControllerHelper
        {
            private readonly Keyboard _keyboard;
            private readonly List<Joystick> _joysticks = new List<Joystick>();
            private readonly List<Controller> _custom = new List<Controller>();

            internal ControllerHelper(Keyboard keyboard)
            {
                _keyboard = keyboard;
            }

            public Keyboard Keyboard
            {
                get { return _keyboard; }
            }

            public IList<Joystick> Joysticks
            {
                get { return _joysticks; }
            }

            /// <summary>
            /// This stub ignores removeFromOtherPlayers, whereas in Rewired passing true also
            /// removes the controller from every other player.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller is Joystick joystick)
                {
                    if (!_joysticks.Contains(joystick))
                    {
                        _joysticks.Add(joystick);
                    }
                }
                else if (controller != null && controller != _keyboard && !_custom.Contains(controller))
                {
                    _custom.Add(controller);
                }
            }

            public T GetControllerWithTag<T>(string tag) where T : Controller
            {
                foreach (Controller c in _custom)
                {
                    if (c is T match && c._tag == tag)
                    {
                        return match;
                    }
                }
                return null;
            }
        }
    }
}
