// Stand-in for Rewired: the input manager: player 0, the controllers, and the input update on each engine frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private static PlayerHelper _players;
        private static ControllerHelper _controllers;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action InputSourceUpdateEvent;

        public static PlayerHelper players
        {
            get { return _players; }
        }

        public static ControllerHelper controllers
        {
            get { return _controllers; }
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Start();
            EngineHost.OnReset += Start;
            EngineHost.BeforeUpdate += Update;
            EngineHost.JoystickConnected += Connect;
        }

        private static void Connect(Guid hardwareTypeGuid)
        {
            Joystick joystick = new Joystick { hardwareTypeGuid = hardwareTypeGuid, name = "Joystick", hardwareName = "Joystick" };
            joystick._type = ControllerType.Joystick;
            joystick._id = _controllers.Add(joystick);
            if (ControllerConnectedEvent != null)
            {
                ControllerConnectedEvent(new ControllerStatusChangedEventArgs { controllerType = ControllerType.Joystick, controllerId = joystick._id });
            }
        }

        private static void Start()
        {
            Keyboard keyboard = new Keyboard();
            CustomController touch = new CustomController(ActionMap.TouchControllerTag, 1, 2);
            // Exactly one player exists here, with the keyboard and the touch controller, whatever
            // players a Rewired input configuration would define.
            _players = new PlayerHelper(new Player(keyboard, touch));
            _controllers = new ControllerHelper(keyboard, touch);
            ControllerConnectedEvent = null;
            InputSourceUpdateEvent = null;
        }

        private static void Update()
        {
            if (InputSourceUpdateEvent != null)
            {
                InputSourceUpdateEvent();
            }
            foreach (Player player in _players.Players)
            {
                player.Update();
            }
        }

        public sealed class PlayerHelper
        {
            private readonly List<Player> _players = new List<Player>();

            internal PlayerHelper(Player player)
            {
                _players.Add(player);
            }

            public IList<Player> Players
            {
                get { return _players; }
            }

            public Player GetPlayer(int playerId)
            {
                return playerId >= 0 && playerId < _players.Count ? _players[playerId] : null;
            }
        }

        public sealed class ControllerHelper
        {
            private readonly List<Controller> _all = new List<Controller>();

            internal ControllerHelper(params Controller[] controllers)
            {
                _all.AddRange(controllers);
            }

            internal int Add(Joystick joystick)
            {
                int id = 0;
                foreach (Controller c in _all)
                {
                    if (c._type == ControllerType.Joystick)
                    {
                        id++;
                    }
                }
                _all.Add(joystick);
                return id;
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                foreach (Controller c in _all)
                {
                    if (c._type == controllerType && c._id == controllerId)
                    {
                        return c;
                    }
                }
                return null;
            }

            public Joystick GetJoystick(int joystickId)
            {
                return GetController(ControllerType.Joystick, joystickId) as Joystick;
            }
        }
    }
}
