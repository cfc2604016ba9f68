/*
 * Every frame copies a blended colour parameter onto this object's SpriteRenderer.
 */
using UnityEngine;

public class BlenderControlledColor : MonoBehaviour {
    public BlenderColorReference parameter;

    public bool ignoreAlpha;

    SpriteRenderer _renderer;

    void Awake() {
        _renderer = Require.Component<SpriteRenderer>(this);
    }

    void Update() {
        var color = parameter.GetValue();

        if (ignoreAlpha) {
            // Keeps whatever alpha the renderer already has when ignoreAlpha is set.
            color.a = _renderer.color.a;
        }

        _renderer.color = color;
    }
}
