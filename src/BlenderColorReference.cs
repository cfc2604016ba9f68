/*
 * Reads a named BlenderColor field from the blender's live state by reflection, caching the field
 * lookup after first use.
 */
using System;
using System.Reflection;

using UnityEngine;

[Serializable]
public class BlenderColorReference {
    public string parameterName;

    FieldInfo _field;

    public Color GetValue() {
        if (_field == null) {
            _field = typeof(BlenderState).GetField(parameterName);
        }

        return ((BlenderColor)_field.GetValue(Managers.blender.state)).value;
    }
}
