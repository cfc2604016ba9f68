/*
 * Describes one block template whose children are layer objects, named after ContentLayers, that
 * hold tiles and content; Awake deactivates it so the template itself never shows. Its width comes
 * from its Tile children, computed once and cached. CanPlace and RequiresPlace check up to three
 * group memberships against LevelConfig limits, using a counts array indexed by each group's enum
 * value. CloneInto copies the active content into a Level's matching layers, shifted by an x
 * offset.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LevelBlock : MonoBehaviour
{
    public bool validated;
    public string validationError;
    public string validationWarning;

    public bool needsUnlock;

    public Unlockable unlockID;
    /// <summary>
    /// Must be true for CanPlace to accept the block.
    /// </summary>
    public bool unlocked { get; set; }

    [Header("Placement")]
    [Range(0f, 1f)]
    public float minDistance;
    [Range(0f, 1f)]
    public float maxDistance = 1f;
    public bool maximizeMutualDistance;
    public LevelBlockSide side;
    public bool absoluteCenter;
    /// <summary>
    /// Adds 5 to the RequiresPlace score, which outranks any block that only fills minimums, since
    /// those score at most 3.
    /// </summary>
    public bool forcePlacement { get; set; }

    [Header("Groups")]
    public LevelBlockGroup groupOne;
    public LevelBlockGroup groupTwo;
    public LevelBlockGroup groupThree;

    /// <summary>
    /// Caches shared by every LevelBlock and filled once by BuildIndex.
    /// </summary>
    static Dictionary<ContentLayers, float> Depths;
    static Dictionary<string, ContentLayers> Layers;
    private bool _dimensionsComputed;
    private int _width;
    /// <summary>
    /// Stay infinite until ComputeDimensions runs.
    /// </summary>
    private float _left = float.PositiveInfinity;
    private float _right = float.NegativeInfinity;

    void Awake()
    {
        gameObject.SetActive(false);
    }

    void BuildIndex()
    {
        if (Depths == null)
        {
            Depths = new Dictionary<ContentLayers, float>();
            Depths[ContentLayers.BackdropFarLayer] = 30f;
            Depths[ContentLayers.BackdropNearLayer] = 26f;
            Depths[ContentLayers.BackgroundFarLayer] = 10f;
            Depths[ContentLayers.BackgroundNearLayer] = 8f;
            Depths[ContentLayers.GameLayer] = 0f;
            Depths[ContentLayers.ForegroundFarLayer] = -1f;
            Depths[ContentLayers.ForegroundNearLayer] = -3f;
        }

        if (Layers == null)
        {
            Layers = new Dictionary<string, ContentLayers>();
            foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers)))
            {
                Layers[layer.ToString()] = layer;
            }
        }
    }

    void ComputeDimensions()
    {
        // Passing true includes inactive tiles, which matters because templates are inactive. At
        // least one Tile is needed, and the right edge is taken from the tile that starts furthest
        // right.
        var tiles = new List<Tile>(GetComponentsInChildren<Tile>(true));
        tiles.Sort(delegate(Tile x, Tile y)
        {
            return x.GetLeft().CompareTo(y.GetLeft());
        });

        _left = tiles[0].GetLeft();
        _right = tiles[tiles.Count - 1].GetRight();

        // Example: left 0.5 and right 20.9 give a width of 20 after flooring.
        _width = Mathf.FloorToInt(_right - _left);
        _dimensionsComputed = true;
    }

    public int GetWidth()
    {
        if (!_dimensionsComputed)
        {
            ComputeDimensions();
        }
        return _width;
    }

    public float GetLeft()
    {
        if (!_dimensionsComputed)
        {
            ComputeDimensions();
        }
        return _left;
    }

    public bool CanPlace(LevelConfig config, int[] groupCounts)
    {
        if (!unlocked)
            return false;

        // A block whose first group is None is never placeable; the gizmo draws such a block grey.
        if (groupOne == LevelBlockGroup.None)
            return false;

        // Any of the three groups at its configured maximum blocks placement.
        if (CountAtMax(groupOne, config, groupCounts))
            return false;
        if (CountAtMax(groupTwo, config, groupCounts))
            return false;
        if (CountAtMax(groupThree, config, groupCounts))
            return false;

        return true;
    }

    /// <summary>
    /// Called when this block can be placed, but it's not chosen.
    /// Returns an integer indicating how many wanted features are in this block, higher == chosen
    /// </summary>
    public int RequiresPlace(LevelConfig config, int[] groupCounts)
    {
        int result = 0;
        if (!CanPlace(config, groupCounts))
        {
            return 0;
        }

        if (CountUnderMin(groupOne, config, groupCounts))
        {
            result += 1;
        }
        if (CountUnderMin(groupTwo, config, groupCounts))
        {
            result += 1;
        }
        if (CountUnderMin(groupThree, config, groupCounts))
        {
            result += 1;
        }

        // Example: groups one and three under their minimums plus forcePlacement score 1 + 1 + 5 =
        // 7; a block that cannot be placed scores 0.
        if (forcePlacement)
        {
            result += 5;
        }
        return result;
    }

    bool CountAtMax(LevelBlockGroup group, LevelConfig config, int[] groupCounts)
    {
        if (group == LevelBlockGroup.None)
            return false;

        // groupCounts is indexed by the group's enum value; config must list every group a block
        // uses, because GetCount throws for an absent one.
        return (groupCounts[(int)group] >= config.GetCount(group).max);
    }

    bool CountUnderMin(LevelBlockGroup group, LevelConfig config, int[] groupCounts)
    {
        if (group == LevelBlockGroup.None)
            return false;

        return groupCounts[(int)group] < config.GetCount(group).min;
    }

    public List<GameObject> CloneInto(Level level, float posX)
    {
        var created = new List<GameObject>();

        foreach (Transform layer in transform)
        {
            // Only active layer objects and active children are copied; inactive ones in the
            // template are left out.
            if (!layer.gameObject.activeSelf)
            {
                continue;
            }

            var destination = level.GetLayer(layer.transform.name);

            foreach (Transform child in layer)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }

                var localPosition = child.transform.localPosition;

                var clone = Cloner.Clone<Transform>(child);
                var placeholder = clone.GetComponent<PrefabPlaceholder>();
                // A placeholder is replaced by the object Swap returns unless doNotSwap is set.
                if (placeholder != null && !placeholder.doNotSwap)
                {
                    clone = placeholder.Swap().transform;
                }
                // The parent is set first; localPosition is then overwritten with the template's
                // local position plus posX, snapped to pixels.
                clone.SetParent(destination.transform, true);
                localPosition.x += posX;
                clone.localPosition = Dejiggler.RoundToPixels(localPosition);
                clone.gameObject.SetActive(true);

                var fixer = clone.GetComponent<FixedTransform>();
                if (fixer != null)
                {
                    fixer.Fix();
                }

                created.Add(clone.gameObject);
            }
        }

        return created;
    }

    void OnDrawGizmos()
    {
        var tiles = new List<Tile>(GetComponentsInChildren<Tile>());
        tiles.Sort(delegate(Tile x, Tile y)
        {
            return x.GetLeft().CompareTo(y.GetLeft());
        });

        if (groupOne == LevelBlockGroup.None)
            Gizmos.color = Color.gray;
        else
            Gizmos.color = Color.green;
        var left = tiles[0].GetLeft();
        var right = tiles[tiles.Count - 1].GetRight();
        // The box spans the tile extent and is 6 high, the same height as the scatter regions
        // built in Level.
        Gizmos.DrawWireCube(transform.position + new Vector3((left + right) / 2, 3f, 0f), new Vector3(right - left, 6f, 1f));
    }
}
