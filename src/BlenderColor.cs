/*
 * Serializable colour parameter that lerps toward another only when both sides are enabled,
 * otherwise staying unchanged.
 */
using System;

using UnityEngine;

[Serializable]
public struct BlenderColor {
    public bool enabled;

    public Color value;

    public void BlendTo(BlenderColor other
                      , float weight
    ) {
        if (enabled && other.enabled) {
            value = ColorFunctions.Lerp(value, other.value, weight);
        }
    }
}
