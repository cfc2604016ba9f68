/*
 * Snaps an object's world position to a grid of 32 steps per unit and keeps the unrounded offset
 * from its parent separately, so later moves start from the exact value.
 */
using UnityEngine;

public class Dejiggler : MonoBehaviour {
  public const float pixelsPerUnit = 32f;
  protected Vector3 _rawLocalPosition;
  public Vector3 rawLocalPosition { get => _rawLocalPosition;
    set { _rawLocalPosition = value;
      transform.position = RoundToPixels(transform.parent.position + _rawLocalPosition);
    }
  }

  private void Awake() {
    rawLocalPosition = transform.localPosition;
  }

  public static Vector3 RoundToPixels(Vector3 p) {
    return new Vector3(RoundToPixels(p.x), RoundToPixels(p.y), p.z);
  }

  public static float RoundToPixels(float p) {
    // For example, 1.02 × 32 = 32.64, which rounds to 33 and gives 1.03125.
    return Mathf.Round(p * pixelsPerUnit) / pixelsPerUnit;
  }
}
