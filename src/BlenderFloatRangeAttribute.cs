/*
 * Property attribute holding min and max bounds, placed on BlenderFloat fields of BlenderState.
 */
using UnityEngine;

public class BlenderFloatRangeAttribute : PropertyAttribute {
    public float min;
    public float max;

    public BlenderFloatRangeAttribute(float min
                                    , float max
    ) {
        this.min = min;
        this.max = max;
    }
}
