using System.Collections;
using UnityEngine;

/// <summary>
/// A patch in a row of patches linked through leftPatch/rightPatch; each patch's stage is capped at
/// one above the lower of its two neighbours, so the row slopes up from its open ends.
/// </summary>
public class Grass : MonoBehaviour {

    // min and max states
    // NOTE: When adding stages at the bottom of the scale, be sure to initialized stage to ensure that the bottom-left and bottom-right don't create new grass patches when they get initialized as 0
    public const int MinStage = 0;
    public const int MaxStage = 7;

    // prefabs
    public GameObject thicketPrefab;

    // time between updates
    public float updateInterval;

    // cache
    SpriteRenderer _spriteRenderer;

    // state
    int _variation;
    int _stage;
    GameObject _thicket;


    #region Properties

    public int stage {
        get {
            return _stage;
        }
        set {
            // if thicket spawned and stage value is descending, remove thicket
            if (_thicket != null && value < MaxStage) {
                // Any value below MaxStage drops the thicket, including a write of the same stage.
                RemoveThicket();
            }

            // Clamped to 0..7, so the sprite index below stays within 64 entries: with stage 3 and
            // variation 5 it is 3*8+5 = 29.
            _stage = Mathf.Clamp(value, MinStage, MaxStage);

            // update sprite
            _spriteRenderer.sprite = Managers.holder.grassSprites[(_stage * 8) + _variation];
        }
    }

    // neighbours
    public Grass leftPatch { get; set; }
    public Grass rightPatch { get; set; }

    #endregion

    #region Lifecycle

    [HideInInspector]
    public float spacing = 0.5f;

    //
    // lifecycle

    void Awake() {
        // get components
        _spriteRenderer = Require.Component<SpriteRenderer>(this);

        // randomize the graphics variation
        _variation = Random.Range(0, 8);

        // set initial stage
        stage = MinStage;
    }

    void OnEnable() {
        // register at world
        Managers.world.AddGrass(this);
    }

    void Start() {
        // update conditions
        StartCoroutine(GrassUpdate());
    }

    IEnumerator GrassUpdate() {
        // wait for a random time to de-sync updates
        yield return new WaitForSeconds(Random.value * updateInterval);

        // Above winterness 0.5 the patch only grows; at or beyond it, it only decays.
        while (true) {
            // if world is not freezing, grow additively
            if(Managers.world.winterness < 0.5f) {
                Expand(false);
                // Non-recursive, so each tick raises only this patch, and only when both
                // neighbours allow it.
                UpdateHeight(1, false);

                // if reached the top, spawn thicket
                if(stage == MaxStage && Managers.world.CanSpawnThicket(this)) {
                    SpawnThicket();

                // else, if there is a thicket, remove it
                } else {
                    // Runs when the top stage is reached but the world refuses a thicket, so at
                    // most one thicket exists per patch and is taken away when refused.
                    RemoveThicket();
                }

            // else, decay
            } else {
                Decay();
            }

            // wait
            yield return new WaitForSeconds(updateInterval);
        }
    }

    //
    // decay

    // called when the world is cold
    void Decay() {
        // decrement size
        UpdateHeight(-1);

        // remove self if only one neighbour is left
        if (stage == MinStage && (leftPatch == null) != (rightPatch == null)) {
            // A patch with exactly one neighbour is an end of the row, so rows shrink from their
            // ends at stage 0; a patch with no neighbours or with two stays.
            Destroy(gameObject);
        }
    }

    #endregion

    #region Mechanics


    //
    // height calculations

    // update the height of the patch and its neighbours, using recursion if required
    // if the patch shouldn't exist anymore, destroy it
    void UpdateHeight(int delta, bool recursive = false) {
        // A missing neighbour counts as -1, which caps this patch at 0, so edge patches never rise
        // above MinStage.
        int leftStage = (leftPatch != null ? leftPatch.stage : -1);
        int rightStage = (rightPatch != null ? rightPatch.stage : -1);

        // calculate maximum height based on neighbours
        int maxHeight = Mathf.Min(leftStage, rightStage) + 1;
        // With neighbours at 2 and 5 the cap is min(2,5)+1 = 3.
        maxHeight = Mathf.Min(maxHeight, MaxStage);

        // calc new height
        int newStage = Mathf.Max(MinStage, Mathf.Min(maxHeight, stage + delta));

        // update tile height if needed, propagate update to neighbours
        if (stage != newStage) {
            stage = newStage;

            // prop to neighbours
            if (recursive) {
                // Neighbours get the same delta, so after a change the growth spreads along the
                // row until a patch stops changing.
                if (leftPatch != null) leftPatch.UpdateHeight(delta, recursive);
                if (rightPatch != null) rightPatch.UpdateHeight(delta, recursive);
            }
        }
    }

    void SpawnThicket() {
        if(_thicket == null) {
            _thicket = Instantiate(thicketPrefab);
            _thicket.transform.parent = Managers.world.gameLayer;
            // The thicket sits in the game layer at the patch's x and a fixed height of 0.88,
            // keeping its own z.
            _thicket.transform.localPosition = new Vector3(transform.localPosition.x, 0.88f, _thicket.transform.localPosition.z);

            // register at world
            Managers.world.AddThicket(this);
        }
    }

    void RemoveThicket() {
        if (_thicket != null) {
            Destroy(_thicket);
            _thicket = null;

            Managers.world.RemoveThicket(this);
        }
    }

    /// <summary>
    /// Grows the row out to both ends first, then raises the heights recursively so the new patches
    /// can climb.
    /// </summary>
    public void ExpandToEdge() {
        Expand(true);
        UpdateHeight(1, true);
    }

    void Expand(bool recursive) {
        // left
        if (leftPatch == null) {
            CreateGrassPatch(true);
            if (leftPatch != null && recursive) {
                leftPatch.Expand(recursive);
            }
        }

        // right
        if (rightPatch == null) {
            CreateGrassPatch(false);
            if (rightPatch != null && recursive) {
                rightPatch.Expand(recursive);
            }
        }

    }

    void CreateGrassPatch(bool onTheLeft) {
        // ignore if patch already exists
        if ((onTheLeft && leftPatch == null) || (!onTheLeft && rightPatch == null)) {
            Grass createdInstance = null;
            float offset = onTheLeft ? -spacing : spacing;

            // check if the instancing spot is free
            Vector2 leftCorner = new Vector2(transform.localPosition.x + offset + (spacing * 0.25f), transform.localPosition.y);
            Vector2 rightCorner = leftCorner + new Vector2(spacing * 0.5f, 1);

            // check against the world bounds
            if (leftCorner.x > Managers.world.worldBounds.left && rightCorner.x < Managers.world.worldBounds.right) {
                // A hit on the NotGrassable layer blocks a new patch; the hit is then read as
                // grass through its parent.
                Collider2D existingObject = Physics2D.OverlapArea(leftCorner, rightCorner, LayerMask.GetMask("NotGrassable"));

                // spawn grass patch
                if (existingObject == null) {
                    createdInstance = Instantiate(Managers.holder.grassPrefab);
                    createdInstance.transform.parent = transform.parent;
                    createdInstance.transform.localPosition = new Vector3(transform.localPosition.x + offset, transform.localPosition.y, transform.localPosition.z);

                    // assign neighbour
                } else {
                    // The hit collider's parent gives the Grass to link to; if the parent has
                    // none, the result is null and no link is made.
                    createdInstance = existingObject.transform.parent.GetComponent<Grass>();
                }
            }

            // make connection to created instance (either be a new patch, or an existing object)
            if (createdInstance != null) {
                // The link is set on both sides so that neighbour counts stay symmetric for Decay
                // and UpdateHeight.
                if (onTheLeft) {
                    createdInstance.rightPatch = this;
                    leftPatch = createdInstance;
                } else {
                    createdInstance.leftPatch = this;
                    rightPatch = createdInstance;
                }
            }
        }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Neighbours unlink first and then re-check their height with delta 0, so losing a neighbour
    /// clamps them down to the new cap.
    /// </summary>
    void OnDestroy() {
        // remove from world, notify neighbours
        Managers.world.RemoveGrass(this);
        if (leftPatch != null) {
            leftPatch.rightPatch = null;
            leftPatch.UpdateHeight(0);
        }
        if (rightPatch != null) {
            rightPatch.leftPatch = null;
            rightPatch.UpdateHeight(0);
        }

        RemoveThicket();
    }

    #endregion
}
