/*
 * Serializable float parameter that lerps toward another only when both it and the other are
 * enabled.
 */
using System;

using UnityEngine;

[Serializable]
public struct BlenderFloat {
    public bool enabled;

    public float value;

    public void BlendTo(BlenderFloat other
                      , float weight
    ) {
        if (enabled && other.enabled) {
            value = Mathf.Lerp(value, other.value, weight);
        }
    }
}
