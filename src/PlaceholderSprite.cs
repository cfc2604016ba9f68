/*
 * Deactivates its own object as soon as it wakes.
 */
using UnityEngine;

public class PlaceholderSprite : MonoBehaviour {
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
