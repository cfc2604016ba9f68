/*
 * An asset describing one environment look. It has tagging fields (category, part of day, weather,
 * season) plus colour and float parameters, and each parameter carries its own enabled flag.
 * BlendTo moves each parameter toward the matching parameter of another state by one shared
 * weight, and a parameter only changes when it is enabled on both states. A layer asset can
 * therefore leave parameters disabled and let earlier layers show through. SetAllParamsEnabled
 * sets every listed flag at once; Blender uses it so its working copy accepts any layer.
 */
using UnityEngine;

public class BlenderState : ScriptableObject {
    public bool testOnly;
    public bool placeholder;

    /// <summary>
    /// Blender matches layers by this value; a new layer replaces the last one with the same
    /// category, and None never replaces anything.
    /// </summary>
    public enum Category {
        None   = 0,
        Weather = 1,
        Forest = 2,
    }

    public Category category;

    public enum PartOfDay {
        Dawn    = 0x0,
        Day     = 0x1,
        Evening = 0x2,
        Night   = 0x3,
    }

    public PartOfDay partOfDay;

    // global weather
    public enum Weather {
        /// <summary>
        /// Each value is a distinct bit, so conditions combine with bitwise or, e.g. Cloudy |
        /// Precipitation is 0x22.
        /// </summary>
        Clear  = 0x1,
        Cloudy = 0x2,
        Foggy  = 0x4,

        Overcast           = 0x8,
        Fresh              = 0x10,
        Precipitation      = 0x20,
        HeavyPrecipitation = 0x40,

        First = 0x80,
        Dusty = 0x100,
    }
    public Weather weather;

    public Season season;


    /////////////////////////////////////////// Colors
    [Header("Colors")] public BlenderColor ambientColor;
    public BlenderColor additiveColor;
    public BlenderColor hazeColor;

    public BlenderColor fillTop;
    public BlenderColor fillBottom;

    public BlenderColor skyTopColor;
    public BlenderColor skyBottomColor;

    public BlenderColor waterColor;

    /////////////////////////////////////////// Sun
    [Header("Sun / Moon")] public BlenderColor sunTint;
    public BlenderColor sunGlowColor;

    public BlenderColor moonTint;
    public BlenderColor moonGlowColor;

    /////////////////////////////////////////// Clouds
    [Header("Clouds")] [BlenderFloatRange(0f, 1f)]
    public BlenderFloat cloudDensity;

    public BlenderColor cloudBaseColor;
    public BlenderColor cloudHighlightColor;


    /// <summary>
    /// These 0 to 1 bounds are attribute data only; nothing in BlendTo reads or enforces them.
    /// </summary>
    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat cloudStratusDensity;

    public BlenderColor cloudStratusColor;


    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat fogDensity;

    public BlenderColor fogColor;


    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat mistDensity;

    public BlenderColor mistColor;


    /////////////////////////////////////////// Other
    [Header("Other")] [BlenderFloatRange(0f, 1f)]
    public BlenderFloat iceFloeDensity;

    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat stars;

    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat rain;

    [BlenderFloatRange(0f, 1f)]
    public BlenderFloat snow;

    /// <summary>
    /// Each parameter moves weight of the way toward other's value, e.g. fogDensity 0.2 blended
    /// toward 0.6 with weight 0.25 becomes 0.3. A parameter disabled on either side keeps its
    /// value. Float parameters go through Mathf.Lerp, which clamps the weight to 0..1.
    /// </summary>
    public void BlendTo(BlenderState other
                      , float weight
    ) {
        // Parameters are listed by hand here and in SetAllParamsEnabled, so a new parameter must
        // be added to both or it neither blends nor gets enabled. Calling BlendTo on the struct
        // field itself updates the field in place.
        ambientColor.BlendTo(other.ambientColor, weight);
        additiveColor.BlendTo(other.additiveColor, weight);
        hazeColor.BlendTo(other.hazeColor, weight);

        fillTop.BlendTo(other.fillTop, weight);
        fillBottom.BlendTo(other.fillBottom, weight);

        skyTopColor.BlendTo(other.skyTopColor, weight);
        skyBottomColor.BlendTo(other.skyBottomColor, weight);

        waterColor.BlendTo(other.waterColor, weight);

        sunTint.BlendTo(other.sunTint, weight);
        sunGlowColor.BlendTo(other.sunGlowColor, weight);

        moonTint.BlendTo(other.moonTint, weight);
        moonGlowColor.BlendTo(other.moonGlowColor, weight);


        cloudDensity.BlendTo(other.cloudDensity, weight);
        cloudBaseColor.BlendTo(other.cloudBaseColor, weight);
        cloudHighlightColor.BlendTo(other.cloudHighlightColor, weight);


        cloudStratusDensity.BlendTo(other.cloudStratusDensity, weight);
        cloudStratusColor.BlendTo(other.cloudStratusColor, weight);


        fogDensity.BlendTo(other.fogDensity, weight);
        fogColor.BlendTo(other.fogColor, weight);


        mistDensity.BlendTo(other.mistDensity, weight);
        mistColor.BlendTo(other.mistColor, weight);


        iceFloeDensity.BlendTo(other.iceFloeDensity, weight);

        stars.BlendTo(other.stars, weight);

        rain.BlendTo(other.rain, weight);
        snow.BlendTo(other.snow, weight);
    }

    /// <summary>
    /// Only parameter flags change; category, partOfDay, weather and season are left alone.
    /// </summary>
    public void SetAllParamsEnabled(bool enabled) {

        ambientColor.enabled = enabled;
        additiveColor.enabled = enabled;
        hazeColor.enabled = enabled;

        fillTop.enabled = enabled;
        fillBottom.enabled = enabled;

        skyTopColor.enabled = enabled;
        skyBottomColor.enabled = enabled;

        waterColor.enabled = enabled;

        sunTint.enabled = enabled;
        sunGlowColor.enabled = enabled;

        moonTint.enabled = enabled;
        moonGlowColor.enabled = enabled;

        cloudDensity.enabled = enabled;
        cloudBaseColor.enabled = enabled;
        cloudHighlightColor.enabled = enabled;

        cloudStratusDensity.enabled = enabled;
        cloudStratusColor.enabled = enabled;

        fogDensity.enabled = enabled;
        fogColor.enabled = enabled;

        mistDensity.enabled = enabled;
        mistColor.enabled = enabled;

        iceFloeDensity.enabled = enabled;

        stars.enabled = enabled;

        rain.enabled = enabled;
        snow.enabled = enabled;
    }
}
