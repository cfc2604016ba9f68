/*
 * Glow pulses a Light's intensity on a sine wave around its starting intensity. An object that
 * also has a SpriteFX throws every Update.
 */
using UnityEngine;

public class Glow : MonoBehaviour
{
    public float period = 1.0f;

    private float _time;
    private SpriteFX _spriteFX;
    private Light _light;
    private float _lightOriginalIntensity;

    void Awake()
    {
        _spriteFX = GetComponent<SpriteFX>();
        _light = GetComponent<Light>();
        if (_light != null)
        {
            _lightOriginalIntensity = _light.intensity;
        }
    }

    void Update()
    {
        _time += Time.deltaTime;

        // The factor swings between 0.4 and 1.0, and one cycle takes 2π × period seconds, about
        // 6.3 s at period 1.
        var intensityFactor = Mathf.Sin(_time / period) * 0.3f + 0.7f;
        
        if (_spriteFX != null)
        {
            throw new System.NotImplementedException("Glow can only be used for Lights");
        }
        if (_light != null)
        {
            _light.intensity = _lightOriginalIntensity * intensityFactor;
        }
    }
}
