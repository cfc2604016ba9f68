/*
 * Makes a tree a one-worker job once it is marked for chopping. Each finished work unit lowers
 * strength, and when it reaches zero the tree is chopped: a sound plays, leaves spawn outside
 * wintry conditions, a fall animation is triggered to a random side, and coins drop. The work is
 * then withdrawn. FadeOutTree and StopLeaves handle the tree's removal and the leaf particles,
 * detaching the particles so they outlive the tree. Only the marked flag is saved, and loading
 * re-marks the tree, which registers the work again.
 */
using UnityEngine;

public class WorkableTree : Workable, IPersistent
{
    /// <summary>
    /// Starts at 3 by default, so the third finished unit chops the tree.
    /// </summary>
    public int strength = 3;
    public IntRange coinYield;
    public Vector2 coinDropForce;
    public PoolSpawner leavesSpawner;
    public SpriteFX moss;
    public SpriteRenderer chopMark;
    public AudioEmitter chopSound;

    static readonly int APLeft = Animator.StringToHash("Left");
    static readonly int APRight = Animator.StringToHash("Right");

    bool _marked;
    bool _chopped;
    Animator _animator;
    SpriteFX[] _childSpriteFX;
    ParticleSystem _particleSystem;

    void Awake()
    {
        _animator = Require.Component<Animator>(this);
        // The animator stays disabled until the chop so that the tree keeps still before then.
        _animator.enabled = false;
        _childSpriteFX = Require.ComponentsInChildren<SpriteFX>(this);
        chopMark.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        Managers.kingdom.RemoveWork(this);
    }

    public override int GetMaxWorkers() { return 1; }

    /// <summary>
    /// Work exists only between marking and chopping. Once chopped, the worker's loop sees no more
    /// work and stops.
    /// </summary>
    public override bool WorkAvailable()
    {
        return _marked && !_chopped;
    }

    public override float GetWorkOffset(Worker worker)
    {
        // Each worker stands 0.35 to the side that the sign of its random offset picks.
        return worker.workPositionOffset < 0 ? -0.35f : 0.35f;
    }

    public override bool OnWorkFinish(Worker worker)
    {
        strength--;

        // The _chopped check keeps extra finishes after strength runs out from dropping coins
        // again.
        if (strength <= 0 && !_chopped)
        {
            _chopped = true;

            chopSound.Play(transform.position);

            // Leaves spawn only while winterness is below 0.5.
            if (Managers.world.winterness < 0.5f)
            {
                _particleSystem = leavesSpawner.Spawn().GetComponent<ParticleSystem>();
                _particleSystem.transform.SetParent(leavesSpawner.transform.parent);
                _particleSystem.Play();
                var emission = _particleSystem.emission;
                emission.enabled = true;
            }

            _animator.enabled = true;
            // Random.value < 0.5 picks the Left or Right trigger with equal odds.
            _animator.SetTrigger(Random.value < 0.5 ? APLeft : APRight);

            int numCoins = coinYield.Random();

            for (int i = 0; i < numCoins; ++i)
            {
                // Each coin gets a random horizontal push within ±coinDropForce.x and a fixed
                // upward push of coinDropForce.y, and is released 1 unit above the tree's origin.
                Vector2 force = new Vector2(Random.Range(-coinDropForce.x, coinDropForce.x), coinDropForce.y);
                Vector2 offset = new Vector2(0f, 1f);
                var coin = Pool.Spawn(Managers.holder.coinPrefab);
                coin.nobodyCooldown = 0.8f;
                coin.Drop(gameObject, force, offset, Droppable.PickUpPolicy.Nobody);
            }

            Managers.kingdom.RemoveWork(this);
        }

        // Always returns true, so the worker's loop condition, which checks WorkAvailable, is what
        // ends work after the chop.
        return true;
    }

    /// <summary>
    /// Besides registering the work, marking shows the chop mark and fades out the moss over 0.1 s.
    /// </summary>
    public void MarkForChopping()
    {
        _marked = true;
        chopMark.gameObject.SetActive(true);
        moss.FadeOut(0.1f);
        Managers.kingdom.AddWork(this);
    }

    public bool IsMarked()
    {
        return _marked;
    }

    public void FadeOutTree()
    {
        foreach (var spriteFX in _childSpriteFX)
        {
            // Only sprites active in the hierarchy are faded. The tree itself is destroyed after 1
            // s, when the 1 s fades end.
            if (spriteFX.gameObject.activeInHierarchy)
            {
                spriteFX.FadeOut(1f);
            }
        }

        chopMark.gameObject.SetActive(false);

        if (_particleSystem != null)
        {
            // The leaves are detached so that Destroy on the tree does not take them with it.
            _particleSystem.transform.SetParent(null);
        }
        Destroy(gameObject, 1f);
    }

    public void StopLeaves()
    {
        if (_particleSystem != null)
        {
            // Emits a final burst of 150 particles, turns emission off, and detaches the system
            // while keeping its world position.
            _particleSystem.Emit(150);
            var emission = _particleSystem.emission;
            emission.enabled = false;
            _particleSystem.transform.SetParent(null, true);
        }
    }

    object IPersistent.RetrieveData()
    {
        WorkableTreeData retData = new WorkableTreeData();
        retData.marked = _marked;
        return retData;
    }

    /// <summary>
    /// Strength and the chopped state are not restored; only the marked flag is reapplied.
    /// </summary>
    void IPersistent.ApplyData(object data)
    {
        var treeData = data as WorkableTreeData;

        if (treeData.marked)
        {
            MarkForChopping();
        }
    }
}

[System.Serializable]
class WorkableTreeData
{
    public bool marked;
}
