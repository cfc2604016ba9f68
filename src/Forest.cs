/*
 * Tracks a group of ForestItems and stores the forest's horizontal extent in a GAPS region on the
 * same object. Adding an item widens the region. Removing an item near an edge makes UpdateRegion
 * rebuild the x-extent from the remaining items, fade out non-controlling items that are now near
 * the edge, and destroy the forest once it is empty. Each rebuild raises the static
 * OnForestSizeChanged event, and MergeWith moves another forest's items into this one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Forest : MonoBehaviour
{
    public delegate void ForestEvent();

    /// <summary>
    /// The event is static, so subscribers hear size changes from every forest.
    /// </summary>
    public static event ForestEvent OnForestSizeChanged;

    private GAPS _gaps;
    private List<ForestItem> _forestItems;

    void Awake()
    {
        _forestItems = new List<ForestItem>();
        _gaps = Require.Component<GAPS>(this);
    }

    void Start()
    {
        UpdateRegion();
    }

    public void Add(ForestItem forestItem)
    {
        // Add can run before Awake, which is why GetRegion and SetRegion fetch GAPS lazily.
        SetRegion(Util.RectUnion(GetRegion(), forestItem.rect));
        if (_forestItems != null)
        {
            // SetRegion happens later in the initialization of the Forest item,
            // so it's possible the _forestItems list hasn't been initialized yet
            _forestItems.Add(forestItem);
        }
    }

    public void RemoveAndUpdate(ForestItem forestItem)
    {
        _forestItems.Remove(forestItem);
        // Only items within 1 unit of an edge trigger a rebuild, because removing an inner item
        // cannot shrink the extent.
        if (forestItem.DistanceFromForestEdge() < 1)
        {
            // It's possible that the forest might shrink,
            // so update the bounding box and maybe cull some tree stumps.
            UpdateRegion();
        }
    }

    public bool Overlaps(Forest other)
    {
        Rect a = GetRegion();
        Rect b = other.GetRegion();
        // Only the x axis is compared, and forests whose edges just touch do not count as
        // overlapping.
        return a.xMin < b.xMax && a.xMax > b.xMin;
    }

    public void MergeWith(Forest other)
    {
        // The other forest keeps its own list and object; only the items change owner.
        foreach (ForestItem item in other._forestItems)
        {
            _forestItems.Add(item);
            item.SetForest(this);
        }
        SetRegion(Util.RectUnion(GetRegion(), other.GetRegion())); 
    }

    public Rect GetRegion()
    {
        if (_gaps == null)
        {
            _gaps = Require.Component<GAPS>(this);
        }
        return _gaps.GetRegion();
    }

    public void SetRegion(Rect region)
    {
        if (_gaps == null)
        {
            _gaps = Require.Component<GAPS>(this);
        }
        _gaps.SetRegion(region);
    }

    void UpdateRegion()
    {
        // Remove things that have been destroyed
        _forestItems.RemoveAll(item => item == null);
        // The size-changed event is still raised below after the empty forest is queued for
        // destruction.
        if (_forestItems.Count == 0)
        {
            Managers.world.RemoveForest(this);
            Destroy(gameObject);
        }
        else
        {
            // Rebound extent of forest
            float xMin = float.MaxValue;
            float xMax = float.MinValue;
            foreach (ForestItem item in _forestItems)
            {
                xMin = Mathf.Min(xMin, item.rect.xMin);
                xMax = Mathf.Max(xMax, item.rect.xMax);
            }
            Rect r = GetRegion();
            r.xMin = xMin;
            r.xMax = xMax;
            SetRegion(r);
            // Fade out sticks eaten by trees
            foreach (ForestItem item in _forestItems)
            {
                // Non-controlling items within 1 unit of the new edge fade out, and
                // removedByForest stops the same item from being faded twice.
                if (!item.controlsForestSize && item.DistanceFromForestEdge() < 1
                    && !item.removedByForest)
                {
                    item.FadeAndRemove();
                }
            }
        }
        if (OnForestSizeChanged != null)
        {
            OnForestSizeChanged();
        }
    }
}
