/*
 * Reads a named BlenderFloat field from the blender's live state, resolving the field by
 * reflection on first use only.
 */
using System;
using System.Reflection;

[Serializable]
public class BlenderFloatReference {
    public string parameterName;

    FieldInfo _field;

    public float GetValue() {
        if (_field == null) {
            _field = typeof(BlenderState).GetField(parameterName);
        }

        return ((BlenderFloat)_field.GetValue(Managers.blender.state)).value;
    }
}
