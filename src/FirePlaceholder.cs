/*
 * Stands in for a Fire. It instantiates the shared fire prefab under the same parent at the same
 * local position, copies its own settings across, and destroys itself. This happens in Start, or
 * earlier if SwapNow is called first.
 */
using UnityEngine;

public class FirePlaceholder : MonoBehaviour
{
    public bool forceRealLight;
    public Vector2 size = new Vector2(0.25f, 0.25f);
    public bool burnsAtNightOnly = true;
    public bool autoStart = true;

    public bool swapped { get; private set; }

    void Start()
    {
        SwapNow();
    }

    // Useful for swapping at different times
    public void SwapNow()
    {
        Fire fire = Instantiate(Managers.holder.firePrefab);
        fire.transform.parent = transform.parent;
        fire.transform.localPosition = transform.localPosition;
        // size is assigned before useRealLight, and both setters rely on state that Fire sets up
        // in Awake.
        fire.size = size;
        fire.burnsAtNightOnly = burnsAtNightOnly;
        fire.autoStart = autoStart;
        fire.useRealLight = forceRealLight || Managers.game.highQuality;
        swapped = true;
        Destroy(gameObject);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, size);
    }
}
