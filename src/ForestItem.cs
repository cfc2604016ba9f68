/*
 * A member of a forest. It computes a horizontal footprint from its sprite bounds plus padding,
 * placed at its local x corrected for any parent Parallax2D. Forest uses this rect for its extent
 * and for edge distances. FadeAndRemove removes the item at most once, after a random delay and a
 * fade if it is active, and a destroyed item reports back to its forest during play.
 */
using System.Collections;
using UnityEngine;

public class ForestItem : MonoBehaviour
{
    public Rect rect { get; private set; }
    public bool controlsForestSize;
    public float sizePadding;
    public bool removedByForest { get; private set; }

	private Forest _forest;

    public float removeDelay = 10;

    public void UpdateRect()
    {
        // Attempt to find rect using the sprite renderer
        float x = transform.localPosition.x;
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        Vector2 size;
        if (spriteRenderer != null)
        {
            size = spriteRenderer.bounds.size;
        }
        else
        {
            // Without a sprite, the width is 0 before padding and the height is 2.
            size = new Vector2(0, 2);
        }
        size.x += 2 * sizePadding;
        var parallax = GetComponentInParent<Parallax2D>();
        if (parallax != null)
        {
            // Dividing by the parallax ratio rescales x; x 10 with a ratio of 0.5 gives 20.
            x /= parallax.ratio.x;
        }
        // The bottom of the rect is always at y 0, centred on x.
        rect = new Rect(x - size.x / 2, 0, size.x, size.y);
    }

    public void SetForest(Forest forest)
    {
        _forest = forest;
    }

    public void FadeAndRemove()
    {
        if (!removedByForest)
        {
            removedByForest = true;
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FadeAndDestroy());
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    IEnumerator FadeAndDestroy()
    {
        // The delay is 0.5 to 1.5 times removeDelay, so 5 to 15 seconds with the default of 10.
        yield return new WaitForSeconds(removeDelay * Random.Range(0.5f, 1.5f));
        SpriteFX[] spriteFXs = GetComponentsInChildren<SpriteFX>();
        foreach (SpriteFX spriteFX in spriteFXs)
        {
            spriteFX.FadeOut(0.4f, SpriteFX.EndAction.None);
        }
        Fire[] fires = GetComponentsInChildren<Fire>();
        foreach (Fire fire in fires)
        {
            fire.StopFire();
        }
        // The object is destroyed one second after the 0.4-second fade begins.
        Destroy(gameObject, 1);
    }

    public bool OverlapsForest(Forest forest)
    {
        Rect r = forest.GetRegion();
        return r.xMin < rect.xMax && r.xMax > rect.xMin;
    }

    public float DistanceFromForestEdge()
    {
		if (_forest != null)
		{
	        Rect r = _forest.GetRegion();
	        // Gives the distance to the nearer forest edge, minus the padding. With a forest from
	        // 0 to 20, an item from 2 to 6 and padding 1, that is min(2, 14) - 1 = 1. Without a
	        // forest it returns float.MaxValue, so the item never counts as near an edge.
	        return Mathf.Min(rect.xMin - r.xMin, r.xMax - rect.xMax) - sizePadding;
		}
        return float.MaxValue;
    }

    void OnDestroy()
    {
        // The forest is only updated during the Playing state, so destruction at other times does
        // not rebuild forest regions.
        if (_forest != null && Managers.game.state == Game.State.Playing)
        {
            _forest.RemoveAndUpdate(this);
        }
    }
}
