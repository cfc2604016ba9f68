/*
 * Configuration holder for slope and wooden bridge sprite sets, with a width limited to 2–10.
 */
using UnityEngine;

public class Bridge : MonoBehaviour
{
    // Sprites
    [Header("Sprites")]
    public Sprite[] slopes;
    public Sprite[] woodenBridge;

    // Config
    [Header("Config")]
    [Range(2, 10)]
    public int width;
}
