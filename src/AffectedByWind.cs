/*
 * Offsets a sprite's shader by the world wind, but only while the sprite is visible on screen.
 * Start samples the wind at a fixed x position and then disables the component. The visibility
 * callbacks switch Update on and off. Each Update pushes the anchor height and the scaled sway
 * amount into the material's "_WindParams" vector.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class AffectedByWind : MonoBehaviour {

    const float StepIncrement = 64f;

    public float maxOffset = 3f / 16f;

    private SpriteRenderer _spriteRenderer;

    public float fixtureY;

    public bool stepped;

    public float samplePositionOffset;

    private float _windPosition;

    private Vector4 _windParams;

    void Awake() {
        _spriteRenderer = Require.Component<SpriteRenderer>(this);
        _windParams = new Vector4();
    }

    void Start() {
        // The sample x is fixed once here, so a sprite that moves later keeps swaying with the
        // wind at its starting point.
        _windPosition = transform.position.x + samplePositionOffset * transform.lossyScale.x;
        this.enabled = false;
    }

    void OnBecameInvisible() {
        this.enabled = false;
    }

    void OnBecameVisible() {
        this.enabled = true;
    }

    void Update() {
        _windParams.y = fixtureY + transform.position.y;
        _windParams.x = maxOffset * Managers.world.WindSpeedCapped(_windPosition);
        if (stepped) {
            // This snaps the value to multiples of 1/64. For example, 0.1 becomes round(6.4)/64 =
            // 0.09375.
            _windParams.x = Mathf.Round(_windParams.x * StepIncrement) / StepIncrement;
        }
        _spriteRenderer.material.SetVector("_WindParams", _windParams);
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.white;
        var center = transform.position;
        center.y += fixtureY;
        // Draws a flat line as wide as the sprite, at the fixture height passed to the shader.
        Gizmos.DrawWireCube(
            center,
            new Vector3(GetComponent<SpriteRenderer>().bounds.extents.x * 2f, 0f, 0f)
        );
    }
}
