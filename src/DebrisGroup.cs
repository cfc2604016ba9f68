/*
 * Gathers every Debris under this object, inactive ones included, and drives them as one group. It
 * can crumble those whose crumbleOrder is at or below a fraction, reset them, freeze them or flash
 * their overlays. In demo mode it repeatedly crumbles the group in steps and then resets it.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable 0618

public class DebrisGroup : MonoBehaviour
{
    public bool demo;
    Debris[] _allDebris;

    void Awake()
    {
        // Inactive pieces are included so that pieces DisappearLater deactivated can still be
        // reset.
        _allDebris = GetComponentsInChildren<Debris>(true);
        if (demo)
            StartCoroutine(CrumbleDemo());
    }

    void Start()
    {
    }

    public void SwitchParent(Transform parent, Vector3 scale)
    {
        transform.parent = parent;
        // Children take the given scale while the group's own scale goes back to one.
        foreach (Transform t in transform)
            t.localScale = scale;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Loops through all SpriteFX's to flash Overlay color.
    /// </summary>
    public void FlashOverlay(Color color, float duration)
    {
        foreach (SpriteFX fx in GetComponentsInChildren<SpriteFX>())
        {
            // Checked per object, so pieces whose parents are inactive are skipped.
            if (fx.gameObject.activeInHierarchy)
            {
                fx.FlashOverlay(color, duration);
            }
        }
    }

    public void ResetAll()
    {
        foreach (var debris in _allDebris)
        {
            // Unity's null check also catches destroyed pieces that are still in the array.
            if (debris != null)
                debris.ResetPosition();
            else
                Debug.LogWarning("Resetting debris that was Destroyed.", this);
        }
    }

    public void Cleanup()
    {
        foreach (var debris in _allDebris)
        {
            if (debris != null)
            {
                debris.GetComponent<Collider2D>().enabled = false;
                // Freezes pieces so that Crumble and collisions no longer affect them until a
                // reset.
                debris.GetComponent<Rigidbody2D>().isKinematic = true;
            }
        }
    }

    IEnumerator CrumbleDemo()
    {
        while (true)
        {
            // Steps i from 0 to 20 give fractions 0, 0.05, … 1.0, one every 0.3 s. That is about
            // 6.3 s per cycle before the 5 s pause.
            for (int i = 0; i <= 20; ++i)
            {
                yield return new WaitForSeconds(0.3f);
                CrumblePercentage(i/20f);
            }
            yield return new WaitForSeconds(5);
            ResetAll();
        }
    }

    public void CrumblePercentage(float percentage)
    {
        foreach (var debris in _allDebris)
        {
            if (debris != null)
            {
                // For example, 0.5 crumbles every piece with the default crumbleOrder of 0.5.
                if (debris.crumbleOrder <= percentage)
                    debris.Crumble();
            }
        }
    }
}
