/*
 * The town center. On Start it registers itself with the kingdom, starts its sounds and, only when
 * freshly built, performs one-time setup for its level: swapping shop placeholders, upgrading the
 * walls and towers nearest on each side, spawning a banker, or creating shield shops that stay
 * marked as constructing until the keep is finished. ApplyData completes the keep and clears
 * _justBuilt, so a castle restored from a save skips that setup only if ApplyData runs after Awake
 * and before Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * Town center
 */
[Serializable]
internal class CastleData
{
}

public class Castle : MonoBehaviour, IPersistent
{
    /// <summary>
    /// Name of the animator bool that OpenDoor and CloseDoor set.
    /// </summary>
    private static readonly string APOpen = "Open";

    public enum Level { Castle1 = 0, Castle2, Castle3, Castle4, Castle5, Castle6 }
    public Level level;

    /// <summary>
    /// Maps the coin count to the stash sprite's local height.
    /// </summary>
    public AnimationCurve stashHeight;

    public AudioEmitter fireKindledSound;
    public AudioEmitter fireBurningSound;
    public AudioEmitter setupSound;
    public AudioEmitter bustleSound;

    /// <summary>
    /// Positions for the Castle6 shield shops; Start destroys them whatever the level.
    /// </summary>
    public GameObject[] shieldShopPlaceholders;

    public SpriteRenderer stash;
    public PayableShield shieldShopPrefab;
    public Banker bankerPrefab;

    private Animator _animator;
    private AudioEmitter _fireSoundEmitter;
    private AudioEmitter _bustleEmitter;
    private bool _justBuilt;
    private List<PayableShield> _shields;
    private WorkableBuilding _keep;

    private void Awake ()
    {
        _justBuilt = true;
        Managers.kingdom.OnBecameSafe += HandleOnBecameSafe;
    }

    private void Start ()
    {
        Managers.kingdom.CastleBuilt(this);
        PlayFireSound(level == Level.Castle1);
        PlaySetupSound();
        PlayBustleSound();
        // May be null at levels without an Animator, which is why the door methods check for null;
        // Castle4–6 require one.
        _animator = GetComponent<Animator>();
        if (_justBuilt)
        {
            if (level == Level.Castle1)
            {
                // Each tag must match exactly one object, and swapping puts the real shop in place
                // of its placeholder.
                var placeholder = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag("ShopBow"));
                placeholder.Swap();
                placeholder = Require.Component<PrefabPlaceholder> (Require.UniqueGameObjectWithTag("ShopHammer"));
                placeholder.Swap();
                Managers.stats.SetBool(Stat.LitFire, true);
            }
            else if (level == Level.Castle3)
            {
                var placeholder = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag("ShopScythe"));
                placeholder.Swap();
                // Raises the walls nearest on each side, within 12 units, to level 1.
                UpgradeWallsOrWrecks (12f, 1);
            }
            else if (level == Level.Castle4)
            {
                _animator = Require.Component<Animator> (this);
                var placeholder = Require.Component<PrefabPlaceholder>(Require.UniqueGameObjectWithTag("Workshop"));
                placeholder.Swap();
                // The banker is placed at the castle position under the world's game layer.
                Banker banker = Instantiate(bankerPrefab);
                banker.transform.SetParent(Managers.world.gameLayer);
                banker.transform.position = transform.position;
            }
            else if (level == Level.Castle5)
            {
                _animator = Require.Component<Animator> (this);
                UpgradeWallsOrWrecks(12f, 3);
                UpgradeTowers(12f, 2);
            }
            else if (level == Level.Castle6)
            {
                _animator = Require.Component<Animator> (this);
                // The search includes inactive children, so the keep is found even when it isn't
                // shown yet.
                _keep = GetComponentInChildren<WorkableBuilding>(true);
                _keep.OnConstructionComplete += HandleOnKeepConstructionComplete;
                _shields = new List<PayableShield> ();
                foreach (var placeholder in shieldShopPlaceholders)
                {
                    PayableShield shield = Instantiate(shieldShopPrefab);
                    shield.transform.SetParent(transform.parent);
                    Vector3 position = placeholder.transform.position;
                    // Shields keep the placeholder's x and z but sit at ground level.
                    position.y = 0f;
                    shield.transform.position = position;
                    shield.castleConstructing = true;
                    _shields.Add(shield);
                }
            }
        }
        foreach (var placeholder in shieldShopPlaceholders)
        {
            Destroy(placeholder);
        } 
    }

    public void OpenDoor ()
    {
        if (_animator != null)
        {
            _animator.SetBool(APOpen, true);
        }
    }

    public void CloseDoor ()
    {
        if (_animator != null)
        {
            _animator.SetBool(APOpen, false);
        }
    }

    public void SetStash (int coins)
    {
        if (stash != null)
        {
            Vector3 position = stash.transform.localPosition;
            // Only the height changes: for example, with 5 coins the stash moves to the curve's
            // value at 5.
            position.y = stashHeight.Evaluate(coins);
            stash.transform.localPosition = position;
        }
    }

    private void PlayFireSound (bool justKindled = false)
    {
        StartCoroutine (PlayFireSoundInternal(justKindled));
    }

    private IEnumerator PlayFireSoundInternal (bool justKindled)
    {
        // The kindled clip plays only for a new Castle1. The wait matches the length of its first
        // clip, and then the burning sound starts and is kept so OnDestroy can stop it.
        if (justKindled && _justBuilt)
        {
            fireKindledSound.Play();
            yield return new WaitForSeconds(fireKindledSound.clips[0].length);
        }
        _fireSoundEmitter = fireBurningSound.Play(transform.position);
    }

    private void PlaySetupSound ()
    {
        if (setupSound != null)
        {
            setupSound.Play(transform.position);
        }
    }

    private void PlayBustleSound ()
    {
        if (bustleSound != null)
        {
            _bustleEmitter = bustleSound.Play(transform.position);
        }
    }

    private void UpgradeTowers (float range, int level)
    {
        List<GameObject> gameObjects = new List<GameObject>();
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("Tower"));
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("ScaffoldingTower"));
        // Towers and tower scaffoldings within range compete together, and the closest one on each
        // side is upgraded to level 2.
        GameObject leftTower = Util.FindClosestGameObjectOnSide(transform.position.x, gameObjects, -1, range);
        GameObject rightTower = Util.FindClosestGameObjectOnSide(transform.position.x, gameObjects, 1, range);
        UpgradeTowerToLevel(leftTower, 2);
        UpgradeTowerToLevel(rightTower, 2);
    }

    private void UpgradeTowerToLevel(GameObject currentTower, int level)
    {
        if (currentTower != null)
        {
            Tower tower = currentTower.GetComponent<Tower>();
            Scaffolding scaffolding = currentTower.GetComponent<Scaffolding>();
            if (tower == null && scaffolding != null)
            {
                // For a scaffolding, the Tower is read from the building it belongs to.
                tower = scaffolding.building.GetComponent<Tower>();
            }
            if (tower.level < level)
            {
                // Prefab lists are indexed by level minus one, so level 2 uses towerPrefabs[1].
                // The old tower and any scaffolding are removed.
                Tower newTower = Instantiate(Managers.holder.towerPrefabs[level - 1]);
                newTower.transform.SetParent(currentTower.transform.parent);
                newTower.transform.position = currentTower.transform.position;
                Destroy(tower.gameObject);
                if (scaffolding != null)
                {
                    Destroy(scaffolding.gameObject);
                }
            }
        }
    }

    private void UpgradeWallsOrWrecks(float range, int level)
    {
        List<GameObject> gameObjects = new List<GameObject>();
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("WallWreck"));
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("WallFoundation"));
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("Wall"));
        gameObjects.AddRange(GameObject.FindGameObjectsWithTag("ScaffoldingWall"));
        GameObject leftWall = Util.FindClosestGameObjectOnSide(transform.position.x, gameObjects, -1, range);
        GameObject rightWall = Util.FindClosestGameObjectOnSide(transform.position.x, gameObjects, 1, range);
        UpgradeWallToLevel(leftWall, level);
        UpgradeWallToLevel(rightWall, level);
    }

    private bool UpgradeWallToLevel(GameObject currentWall, int level)
    {
        bool success = false;
        if (currentWall != null)
        {
            int newLevel = 0;
            PayableUpgrade payableUpgrade = currentWall.GetComponent<PayableUpgrade>() ??
                                            currentWall.GetComponentInParent<PayableUpgrade>();
            switch(currentWall.tag)
            {
                case "WallFoundation":
                    newLevel = level;
                    success = true;
                    break;
                case "WallWreck":
                    if (payableUpgrade.nextPrefab != null)
                    {
                        var wall = payableUpgrade.nextPrefab.GetComponent<Wall>();
                        // A wreck is rebuilt at the higher of the requested level and the level of
                        // the wall it would upgrade to: requesting 1 where the next wall is level
                        // 2 gives level 2.
                        newLevel = Mathf.Max(level, wall.level);
                        success = true;
                    }
                    break;
                case "Wall":
                    var wallComponent = payableUpgrade.GetComponent<Wall>();
                    // Existing walls and scaffoldings are only replaced if they are below the
                    // requested level.
                    if (level > wallComponent.level)
                    {
                        newLevel = level;
                        success = true;
                    }
                    break;
                case "ScaffoldingWall":
                    var scaffoldingComponent = currentWall.GetComponent<Scaffolding>();
                    var parentWall = scaffoldingComponent.building.GetComponent<Wall>();
                    // For a scaffolding, the replaced object is the wall it builds, not the
                    // scaffolding itself.
                    payableUpgrade = parentWall.GetComponent<PayableUpgrade>();
                    if (level > parentWall.level)
                    {
                        newLevel = level;
                        success = true;
                    }
                    break;
            }
            if (success)
            {
                // The new wall takes the place and parent of the replaced object, and building it
                // sets the FreeWallBuilt stat.
                Wall wall = Instantiate(Managers.holder.wallPrefabs[newLevel - 1]);
                wall.transform.SetParent(payableUpgrade.transform.parent);
                wall.transform.position = payableUpgrade.transform.position;
                Destroy(payableUpgrade.gameObject);
                Managers.stats.SetBool(Stat.FreeWallBuilt, true);
            }
        }
        return success;
    }

    private void HandleOnKeepConstructionComplete ()
    {
        // Unsubscribes first so the shields are released only once.
        _keep.OnConstructionComplete -= HandleOnKeepConstructionComplete;
        for (int i = 0; i < _shields.Count; ++i)
        {
            _shields[i].castleConstructing = false;
        }
    }

    private void HandleOnBecameSafe ()
    {
    }

    object IPersistent.RetrieveData()
    {
        return new CastleData ();
    }

    /// <summary>
    /// Restoring a saved castle finishes any keep construction at once and marks the castle as not
    /// just built.
    /// </summary>
    void IPersistent.ApplyData(object data)
    {
        WorkableBuilding workableBuilding = GetComponentInChildren<WorkableBuilding> ();
        if (workableBuilding != null)
        {
            workableBuilding.CompleteConstruction();
        }
        _justBuilt = false;
    }

    private void OnDestroy ()
    {
        // While the game is quitting, the unsubscribe and sound stops are skipped.
        if (Managers.game.state != Game.State.Quitting)
        {
            Managers.kingdom.OnBecameSafe -= HandleOnBecameSafe;
            if (_fireSoundEmitter != null)
            {
                _fireSoundEmitter.Stop();
            }
            if (_bustleEmitter != null)
            {
                _bustleEmitter.Stop();
            }
        }
    }
}
