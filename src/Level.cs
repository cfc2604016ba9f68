/*
 * Builds a level at runtime by laying block templates side by side across the content layers.
 * GenerateCurrentConfig marks generation, sets the game to Loading and clears every layer. It then
 * loads the blocks scene additively in a coroutine. Once loading finishes, GenerateInternal orders
 * the blocks through LevelLayout and clones them so the absoluteCenter block straddles x = 0. It
 * then sizes the ground, scatters extra objects over tile-flagged regions and stretches the
 * parallax layers. The _contentLayers map, built once from child objects named after
 * ContentLayers, is shared by clearing, cloning and scattering, so ClearLevel must run before any
 * GetLayer call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level : MonoBehaviour
{
    private const int ScatterAttempts = 10;
    private const string BlocksSceneName = "blocks";
    private const string BlocksScenePath = "Assets/blocks.unity";

    public int levelWidth = 50;
	public GameObject ground;
	public List<ScatteredObject> scatterableObjects;

    Scene _loadedBlocksScene;

    Dictionary<string, GameObject> _contentLayers;

    public bool isGenerating { get; private set; }

    public GameObject GetLayer(ContentLayers layer)
    {
        return GetLayer(layer.ToString());
    }

    /// <summary>
    /// Layer names must match ContentLayers member names, because CloneInto passes the names of a
    /// block's child objects; the dictionary indexer throws for any other name or when
    /// ValidateLayers has not yet run.
    /// </summary>
    public GameObject GetLayer(string layer)
    {
        return _contentLayers[layer];
    }

    /// <summary>
    /// Builds the map once; every ContentLayers member needs a direct child with exactly that name,
    /// since an absent one makes Find return null and the lookup throw.
    /// </summary>
    void ValidateLayers()
    {
        if (_contentLayers == null)
        {
            _contentLayers = new Dictionary<string, GameObject>();
            foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers)))
            {
                var layerName = layer.ToString();
                _contentLayers[layerName] = transform.Find(layerName).gameObject;
            }
        }
    }

    public void GenerateCurrentConfig()
    {
        isGenerating = true;
        Managers.game.SetState(Game.State.Loading);

        // Clearing happens before the config is read, so a null config is reported after the
        // layers are already emptied.
        ClearLevel();

        var config = Managers.game.currentLevelConfig;
        if (config == null)
        {
            throw new Exception("Current level config is null");
        }
       
        StartCoroutine(LoadBlocksAndGenerate(config));
    }

	public void GenerateInEditor(LevelConfig config)
	{
		isGenerating = true;
		ClearLevel();
	}

    IEnumerator LoadBlocksAndGenerate(LevelConfig config)
    {
        // Additive, so the running scene stays loaded; the blocks scene supplies the LevelBlock
        // templates that GenerateInternal searches for.
        var loading = SceneManager.LoadSceneAsync(BlocksSceneName, LoadSceneMode.Additive);
        Debug.LogFormat("F {0} Loading scene {1}", Time.frameCount, BlocksSceneName);

        while (!loading.isDone)
        {
            yield return null;
        }

        Debug.LogFormat("F {0} Load Complete", Time.frameCount);

        GenerateInternal(config);
    }

    public void ClearLevel()
    {
        ValidateLayers();

        // Children are gathered first and removed afterwards, so the layers' transforms are not
        // modified while they are being enumerated.
        var children = new List<GameObject>();

        foreach (var layer in _contentLayers.Values)
        {
            foreach (Transform child in layer.transform)
            {
                children.Add(child.gameObject);
            }

            var parallax = layer.GetComponent<Parallax2D>();
            if (parallax != null)
            {
                // Parallax layers go back to x = 0 and y = 0 but keep their depth z.
                var zero = Vector3.zero;
                zero.z = parallax.transform.position.z;
                parallax.transform.position = zero;
            }
        }

        for (int i = 0; i < children.Count; i++)
        {

            // In play mode removal goes through Pool; outside play mode objects are destroyed
            // immediately.
            if (Application.isPlaying)
            {
                Pool.DespawnOrDestroyImmediate(children[i]);
            }
            else
            {
                GameObject.DestroyImmediate(children[i]);
            }
        }

        if (Application.isPlaying)
        {
            AudioPool.Clean();
        }

        if (Application.isPlaying)
        {
            Managers.pools.ResetPools();
            Managers.kingdom.ResetLists();
        }
    }

    void GenerateInternal(LevelConfig config)
    {
        // FindObjectsOfTypeAll also returns inactive objects, which the templates are, since each
        // LevelBlock deactivates itself in Awake.
        var blockset = new List<LevelBlock>(Resources.FindObjectsOfTypeAll<LevelBlock>());
        Debug.LogFormat("Generating {0} from {1} blocks", config.name, blockset.Count);

        var layout = new LevelLayout(blockset, config);

        List<LevelBlock> blocks = layout.GetBlocks();

        int levelStart = 0; 
        int  totalWidth = 0; 
        //calc level width and "[xStart] position" for absoluteCenter LevelBlock
        foreach (var block in blocks)
        {
           if (block.absoluteCenter)
            {
                
                // Example: widths 20, 30 (absoluteCenter) and 40. At the centre block totalWidth
                // is 20, so levelStart = -20 - 15 = -35, and the blocks span -35..-15, -15..15 and
                // 15..55. With no such block levelStart stays 0; with several, the last one wins;
                // integer division floors odd widths.
                levelStart = -totalWidth - block.GetWidth() / 2;
            }
            totalWidth += block.GetWidth();
        }

        int posX = levelStart;

        foreach (var block in blocks)
        {
            // Subtracting GetLeft moves the block's leftmost tile edge to posX, whatever the
            // template's own origin.
            block.CloneInto(this, posX - block.GetLeft());
            posX += block.GetWidth();
        }

       var levelBlocks = GameObject.FindWithTag("LevelBlocks");
       GameObject.DestroyImmediate(levelBlocks);

        if (Application.isPlaying)
        {
            SceneManager.UnloadSceneAsync(BlocksSceneName);
            AudioPool.Clean();
        }
        var size = ground.GetComponent<BoxCollider2D>().size;
        size.x = totalWidth;
        ground.GetComponent<BoxCollider2D>().size = size;
        // Centres the ground on the laid-out span: with the example above, -35 + 90 / 2 = 10.
        ground.transform.position = new Vector3(levelStart + size.x/2, 0f);

        var tiles = GetComponentsInChildren<Tile>();
        // Sorted left to right because GetContiguousRegions joins only tiles that follow each
        // other in sequence.
        System.Array.Sort(tiles, delegate(Tile x, Tile y)
        {
            return x.transform.localPosition.x.CompareTo(y.transform.localPosition.x);
        });
        AddScatteredObjects(tiles);

        Randomizer.RandomizeChildren(transform);

        isGenerating = false;
        if (Application.isPlaying)
        {
            Managers.OnLevelLoaded();
        }
    }

    void AddScatteredObjects(Tile[] tiles)
    {
        var scatterableToggles = new Dictionary<ScatteredObject, FieldInfo>();
        foreach (var prefab in scatterableObjects)
        {
            if (prefab == null)
            {
                continue;
            }

            // Each prefab is switched on per tile by a public Tile field named scatter plus the
            // prefab name with spaces removed, so Tile needs a bool field of that name for every
            // listed prefab.
            var fieldName = "scatter" + prefab.name.Replace(" ", string.Empty);
            var field = typeof(Tile).GetField(fieldName);

            scatterableToggles[prefab] = field;
        }

        // The parameters are swapped on purpose, so the list ends up sorted by spacing from
        // largest to smallest. Wide objects are placed first, before smaller ones fill the gaps;
        // empty slots sort last.
        scatterableObjects.Sort(delegate(ScatteredObject  y, ScatteredObject  x)
        {
            return (x == null ? float.MinValue : x.spacing).CompareTo(y == null ? float.MinValue : y.spacing);
        });

        foreach (var prefab in scatterableObjects)
        {
            if (prefab == null)
            {
                continue;
            }

            var regions = GetContiguousRegions(tiles, tile => (bool)scatterableToggles[prefab].GetValue(tile));

            foreach (var region in regions)
            {
                ScatterObjects(prefab, region);
            }
        }

        // Runs once, after all blocks and scattered objects are placed, because it scales the x of
        // every child in a parallax layer; a second pass would scale them again.
        ApplyParallaxCorrection();
    }

    /// <summary>
    /// While developing the level configs, most tiles have been drawn in their non-parallax
    /// position. If a layer contains a Parallax2D component, we need to stretch the horizontal 
    /// positions so they have the same spacing.
    /// </summary>
    void ApplyParallaxCorrection()
    {
        foreach (var parent in _contentLayers.Values)
        {
            var parallax = parent.GetComponent<Parallax2D>();
            if (parallax != null && parallax.ratio.x != 1f)
            {
                foreach (Transform child in parent.transform)
                {
                    var p = child.localPosition;
                    p.x *= parallax.ratio.x;
                    child.localPosition = Dejiggler.RoundToPixels(p);           
                }
            }
        }
    }

    /// <summary>
    /// Walks the tiles in order and merges each run of consecutive tiles that meet the condition
    /// into one Rect, from the first tile's left edge to the last tile's right edge and from height
    /// 0 to 6. Example: flags true, true, false, true give two regions, tiles 0 to 1 and tile 3.
    /// </summary>
    static List<Rect> GetContiguousRegions(IEnumerable<Tile> tiles,Func<Tile, bool>  condition)
    {
        var regions = new List<Rect>();

        var inRegion = false;
        Rect region = new Rect();
        foreach (var tile in tiles)
        {
            var isTrue = condition(tile);
            if (!inRegion && isTrue)
            {
                region = new Rect(tile.GetLeft(), 0, 0, 0);
                regions.Add(region);
            }

            if (isTrue)
            {
                region.max = new Vector2(tile.GetRight(), 6f);
                // Rect is a struct, so the edited copy must be written back into the list.
                regions[regions.Count - 1] = region;
            }
            inRegion = isTrue;
        }
        return regions;
    }

    /// <summary>
    /// Places one object near the middle first, then fills outward to both edges from wherever it
    /// landed; if that placement fails, both walks start from the exact centre.
    /// </summary>
    void ScatterObjects(ScatteredObject prefab, Rect region)
    {
        float centerpoint = region.center.x;
        ScatterObjectAround(prefab, region, ref centerpoint, ScatterAttempts);

        ScatterObjectsInRegion(prefab, region, centerpoint, region.xMin);
        ScatterObjectsInRegion(prefab, region, centerpoint, region.xMax);
    }

    void ScatterObjectsInRegion(ScatteredObject prefab, Rect region, float start, float end)
    {
        var x = start;
        // Testing direction * x < direction * end lets one loop handle both leftward and rightward
        // walks.
        var direction = end > start ? 1 : -1;
        var spacing = prefab.spacing;
        if (prefab.adjacent)
        {
            var parallax = GetLayer(prefab.layer).GetComponent<Parallax2D>();
            if (parallax != null)
            {
                // Adjacent prefabs must end up spacing apart after ApplyParallaxCorrection
                // multiplies x by the ratio. Example: spacing 2 at ratio 0.5 steps 4 here, which
                // becomes 2 afterwards.
                spacing /= parallax.ratio.x;
            }
        }

        while (direction * x < direction*end)
        {
            x += spacing * direction;
            // On success x becomes the actual placed position, so the next step measures from it;
            // on failure the walk continues from the unjittered step.
            ScatterObjectAround(prefab, region, ref x, ScatterAttempts);
        }
    }

    /// <summary>
    /// Tries to place one clone near x inside region. On success it returns true and writes the
    /// chosen position back into x; otherwise it returns false and leaves no clone behind.
    /// </summary>
    bool ScatterObjectAround(ScatteredObject prefab, Rect region, ref float x, int attempts)
    {
        while (attempts-- > 0)
        {
            // The random offset is up to irregularity times spacing in either direction.
            float irregularity = prefab.spacing * UnityEngine.Random.Range(-prefab.irregularity, prefab.irregularity);
            float halfWidth = prefab.GetHalfWidth();
            //Clamp irregularity so that objects can't go beyond the region width, 
            //and lean more towards the center of the region if too large
            float maxIrregularity = region.size.x / 2 - halfWidth;
            // When the region is narrower than the object, maxIrregularity is negative and the clamp
            // limits are reversed.
            irregularity = Mathf.Clamp(irregularity, -maxIrregularity, maxIrregularity);
            // Example: region width 10 and half width 1 give a limit of 4, so a random offset of 6
            // is cut to 4 before it is added to x.
            float finalX = x + irregularity;

            //collision with region edges
            if (finalX - halfWidth < region.xMin + prefab.distFromRegionEdge)
                break;
            if (finalX + halfWidth > region.xMax - prefab.distFromRegionEdge)
                break;

            // Keeps the prefab's own local y and z; only x changes.
            var pos = prefab.transform.localPosition;
            pos.x = finalX;
            var clone = Cloner.Clone(prefab.gameObject);
            var layerTransform = GetLayer(prefab.layer).transform;
            clone.transform.parent = layerTransform;
            clone.transform.localPosition = pos;

            var fixer = clone.GetComponent<FixedTransform>();
            if (fixer != null)
            {
                fixer.Fix();
            }

            var collision = false;
            foreach (var tag in prefab.avoidOverlapWith)
            {
                var others = new List<GameObject>(GameObject.FindGameObjectsWithTag(tag));
                var bounds = GetOverlapRegion(clone);
                foreach (var other in others)
                {
                    // Only objects under this Level count, so tagged objects elsewhere in the
                    // scene do not block placement.
                    if (!other.transform.IsChildOf(transform))
                        continue;

                    if (bounds.Overlaps(GetOverlapRegion(other)))
                    {
                        collision = true;
                        break;
                    }
                }
                if (collision)
                    break;
            }

            if (!collision)
            {
                x = finalX;
                return true;
            }
            else
            {
                GameObject.DestroyImmediate(clone);
                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Prefers a GAPS region, then the BoxCollider2D world bounds, and otherwise a 1 by 1 square
    /// centred on the object's world position.
    /// </summary>
    Rect GetOverlapRegion(GameObject go)
    {
        var gaps = go.GetComponent<GAPS>();
        if (gaps != null)
        {
            return gaps.GetRegion();
        }

        var collider = go.GetComponent<BoxCollider2D>();
        if (collider != null)
        {
            return new Rect(collider.bounds.min, collider.bounds.size);
        }

        return new Rect(go.transform.position - new Vector3(0.5f, 0.5f), new Vector2(1f, 1f));
    }
}
