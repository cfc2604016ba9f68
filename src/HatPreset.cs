using UnityEngine;

// scriptable object corresponding to sprites of people with different hats
// this is required because the hat is sewn onto the sprite

[CreateAssetMenu]
public class HatPreset : ScriptableObject {
    /// <summary>
    /// Kingdom ruler sprites with this hat drawn in.
    /// </summary>
    public Sprite kingSprite;
    public Sprite queenSprite;

    // used when the royal couple is dead but the wall is up
    public Sprite separateSprite; 
}
