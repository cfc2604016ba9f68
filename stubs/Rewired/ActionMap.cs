// Stand-in for Rewired: the map from keyboard keys and touch-controller elements to the game's action ids.
using UnityEngine;

namespace Rewired
{
    internal static class ActionMap
    {
        internal const string TouchControllerTag = "TouchController";

        // action id, key, value the key gives (axes: -1 negative, +1 positive; buttons: +1).
        internal static readonly (int action, KeyCode key, float value)[] Keyboard =
        {
            (0, KeyCode.LeftArrow, -1f), (0, KeyCode.A, -1f),     // Horizontal
            (0, KeyCode.RightArrow, 1f), (0, KeyCode.D, 1f),
            (1, KeyCode.DownArrow, 1f), (1, KeyCode.S, 1f),       // Pay
            (2, KeyCode.LeftShift, 1f),                           // Gallop
            (3, KeyCode.UpArrow, 1f), (3, KeyCode.W, 1f),         // Vertical (menu)
            (3, KeyCode.DownArrow, -1f), (3, KeyCode.S, -1f),
            (5, KeyCode.Escape, 1f),                              // Start (menu)
            (10, KeyCode.F1, 1f),                                 // Debug
            (14, KeyCode.J, -1f), (14, KeyCode.L, 1f),            // HorizontalP2
            (15, KeyCode.K, 1f),                                  // PayP2
        };

        // Touch controller: axis 0 horizontal, button 0 pay, button 1 gallop.
        internal static readonly (int action, int axis)[] TouchAxes = { (0, 0) };
        internal static readonly (int action, int button)[] TouchButtons = { (1, 0), (2, 1) };

        internal static readonly int[] Actions = { 0, 1, 2, 3, 5, 10, 13, 14, 15 };
    }
}
