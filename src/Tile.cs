/*
 * Represents one rectangular ground piece of the level, with flags for what gets scattered on it,
 * and saves its snow link and ground setting. On Start it either hides its sprite for noGround
 * tiles, or turns the renderer back on and picks a random sprite. TileData is what the IPersistent
 * methods exchange. RetrieveData stores the snow as a PersistentObjectLink, and ApplyData resolves
 * that link back to a Snow component.
 */
using UnityEngine;

[System.Serializable]
internal class TileData {
  public PersistentObjectLink snow;
  public bool noGround;
}

// A rectangle building block for the level.
public class Tile : MonoBehaviour, IPersistent {
  private const float NoGroundZ = 1.5f;

  [Header("Ground Settings")]
  public Sprite noGroundPlaceholder;
  public bool noGround;

  [Header("Scattered Objects")]
  public bool scatterTree;
  public bool scatterTreeBG;
  public bool scatterShrub;
  public bool scatterShrubBig;
  public bool scatterShrubBigBG;
  public bool scatterShrubBirds;
  public bool scatterMoss;
  public bool scatterWaterReed;
  public bool scatterRoots;
  public bool scatterFireflies;
  
  [Header("Buildings")]
  public bool scatterWall0;
  public bool scatterFarmhouse0;
  public bool scatterTower0;
  
  [Header("Environment")]
  public bool scatterHill;
  public bool scatterRocks;
  public bool scatterTreeCurtain;
  public bool scatterLightBeamBG;
  public bool scatterBackdropNear = true;
  public bool scatterBackdropFar = true;

  /// <summary>
  /// This is the local x of the pivot, so it is the true left edge only when the sprite's pivot
  /// sits at its left side; width comes from the renderer's world bounds.
  /// </summary>
  public float GetLeft() {
    return transform.localPosition.x;
  }

  public float GetRight() {
    return GetLeft() + GetWidth();
  }

  public float GetWidth() {
    return GetComponent<SpriteRenderer>().bounds.size.x;
  }

  public Snow snow { get; set; }

  private void Start() {
    ApplyNoGround();
  }

  private void ApplyNoGround() {
    if (noGround) {
      // Simply disable
      GetComponent<SpriteRenderer>().enabled = false;
    } else {
      // The reason we enable the renderer here is that it could have been turned off to mask the original sprite.
      GetComponent<SpriteRenderer>().enabled = true;
        
      // Pick a random tile.
      GetComponent<RandomizeSprite>().Randomize();
    }
  }

  object IPersistent.RetrieveData() {
    return new TileData {
      snow = new PersistentObjectLink(snow),
      noGround = noGround
    };
  }

  void IPersistent.ApplyData(object data) {
    TileData tileData = (TileData) data;
    snow = tileData.snow.GetComponent<Snow>();
    noGround = tileData.noGround;
  }
}
