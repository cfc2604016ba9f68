/*
 * Shows its object only while its position lies inside the camera's active bounds, checked again
 * on each bounds change; subscribing in Awake keeps the handler working while the object is
 * inactive.
 */
using UnityEngine;

public class DisableOutsideViewport : MonoBehaviour {
  private void Awake() {
    MainCamera.OnActiveBoundsChanged += HandleActiveBoundsChanged;
  }

  private void HandleActiveBoundsChanged(Bounds activeBounds) {
    gameObject.SetActive(activeBounds.Contains(transform.position));
  }

  private void OnDestroy() {
    MainCamera.OnActiveBoundsChanged -= HandleActiveBoundsChanged;
  }
}
