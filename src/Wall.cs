/*
 * A repairable wall registered with the kingdom. Damage arrives through its Damageable events;
 * while hit points are below the maximum, the wall offers itself as work, and each finished job
 * adds hit points. When the worker statue is charged, the maximum rises above the initial value by
 * bonusHitPointsMultiplier. The visuals switch between the intact sprite and crumbling debris by
 * damage ratio, and sparkles show when the wall is well into the bonus range. On death it leaves a
 * wreck and destroys itself, and OnDestroy unsubscribes every handler and unregisters from the
 * kingdom.
 */
using UnityEngine;

public class Wall : Workable
{
    /// <summary>
    /// The inspector limits level to the range 1 to 4.
    /// </summary>
    [Range(1, 4)]

    public int level;
    public bool isStone;
    public int repairRate = 1;
    public int repairRateAboveMax = 1;
    public float bonusHitPointsMultiplier = 1.8f;
    [Tooltip("A wall is considered intact if its hitpoints are at or above this percentage.")]
    [Range(0f, 1f)]
    public float minimumIntactHitPoints = 0.75f;

    [Header("Prefabs")]
    public DebrisGroup debrisPrefab;
    public GameObject wreckPrefab;
    public ParticlePlayground.PlaygroundParticlesC sparklesPrefab;

    private SpriteRenderer _spriteRenderer;
    private Damageable _damageable;
    private DebrisGroup _debrisGroup;
    private ParticlePlayground.PlaygroundParticlesC _sparkles;

    /// <summary>
    /// With 100 initial hit points and 0.75, the wall counts as intact at 75 or more.
    /// </summary>
    public bool isIntact { get { return _damageable.hitPoints >= _damageable.initialHitPoints * minimumIntactHitPoints; } }

    private void Awake()
    {
        _spriteRenderer = Require.Component<SpriteRenderer>(this);
        _damageable = Require.Component<Damageable>(this);
        // Registers with the kingdom in Awake, before Start subscribes to events. RemoveWall in
        // OnDestroy undoes this.
        Managers.kingdom.AddWall(this);
    }

    private void Start()
    {
        // The debris group is created before the first UpdateGraphics call, which dereferences it.
        // It starts inactive and is shown only when the wall is damaged.
        _debrisGroup = Instantiate(debrisPrefab, transform.position, Quaternion.identity);
        _debrisGroup.SwitchParent(transform.parent, transform.localScale);
        _debrisGroup.gameObject.SetActive(false);

        Managers.kingdom.OnBecameSafe += HandleOnBecameSafe;
        Managers.kingdom.OnStatueCharged += HandleOnStatueCharged;
        _damageable.OnReceiveDamage += HandleOnReceiveDamage;
        _damageable.OnDeath += HandleOnDeath;

        _sparkles = Instantiate(sparklesPrefab);
        _sparkles.transform.parent = transform;
        // Places the sparkles near the top of the wall and slightly in front on z.
        _sparkles.transform.localPosition = new Vector3(0, 0.875f, -0.001f);


        if (WorkAvailable())
        {
            Managers.kingdom.AddWork(this);
        }

        UpdateGraphics();
    }

    /// <summary>
    /// With 10 initial hit points and a 1.8 multiplier, the statue bonus raises the cap to
    /// floor(18) = 18.
    /// </summary>
    private int GetTotalMaxHitPoints()
    {
        if (Managers.kingdom.workerStatueCharged)
        {
            return Mathf.FloorToInt(_damageable.initialHitPoints * bonusHitPointsMultiplier);
        }
        else
        {
            return _damageable.initialHitPoints;
        }
    }

    public override int GetWorkPriority()
    {
        return -20;
    }

    public override float GetWorkOffset(Worker worker)
    {
        return -0.5f;
    }

    public override bool WorkAvailable()
    {
        // Work exists while hit points are below the current cap, including the bonus range above
        // the initial value.
        return _damageable.hitPoints < GetTotalMaxHitPoints();
    }

    /// <summary>
    /// Damaged walls repair at repairRate and trigger a border recalculation. Walls already at or
    /// above initial hit points climb into the bonus range at repairRateAboveMax. Once the cap is
    /// reached the job is withdrawn. Returns false in every case.
    /// </summary>
    public override bool OnWorkFinish(Worker worker)
    {
        if (WorkAvailable())
        {
            // restore wal
            if (_damageable.hitPoints < _damageable.initialHitPoints)
            {
                _damageable.hitPoints += repairRate;

                Managers.kingdom.CalculateBorders();
            }
            else
            {
                _damageable.hitPoints += repairRateAboveMax;
            }

            if (_damageable.hitPoints >= GetTotalMaxHitPoints())
            {
                Managers.kingdom.RemoveWork(this);
            }
            UpdateGraphics();
        }

        return false;
    }

    private void UpdateGraphics()
    {
        // Below the initial hit points, the sprite is hidden and debris is crumbled by the missing
        // fraction. For example, 4 of 10 hit points crumbles 0.6.
        if (_damageable.hitPoints < _damageable.initialHitPoints)
        {
            _spriteRenderer.enabled = false;
            _debrisGroup.gameObject.SetActive(true);

            float amount = 1f - (float)_damageable.hitPoints / _damageable.initialHitPoints;
            _debrisGroup.CrumblePercentage(amount);
        }
        else
        {
            _debrisGroup.ResetAll();
            _debrisGroup.gameObject.SetActive(false);
            _spriteRenderer.enabled = true;
        }

        // The sparkle threshold is midway between the initial and bonus maxima. With 10 hit points
        // and 1.8 it is 0.5 × 2.8 × 10 = 14, so sparkles show only above 14.
        var extraBonus = 0.5f * (1f + bonusHitPointsMultiplier) * _damageable.initialHitPoints;

        // Emission is toggled only when its state needs to change.
        if (!_sparkles.emit && _damageable.hitPoints > extraBonus)
        {
            _sparkles.Emit(true);
        }
        else if (_sparkles.emit && _damageable.hitPoints <= extraBonus)
        {
            _sparkles.Emit(false);
        }
    }

    private void HandleOnBecameSafe()
    {
        if (WorkAvailable())
        {
            Managers.kingdom.AddWork(this);
        }
    }

    private void HandleOnStatueCharged()
    {
        if (WorkAvailable())
        {
            Managers.kingdom.AddWork(this);
        }
    }

    private void HandleOnReceiveDamage(int damageMultiplier, GameObject damager, DamageSource source)
    {
        // Repair work is queued only while the kingdom is safe. HandleOnBecameSafe queues it later
        // otherwise.
        if (Managers.kingdom.isSafe && WorkAvailable())
        {
            Managers.kingdom.AddWork(this);
        }

        UpdateGraphics();

        _debrisGroup.FlashOverlay(_damageable.flashColor, 0.2f);

        Managers.kingdom.CalculateBorders();
    }

    /// <summary>
    /// Debris is fully crumbled and removed after 8 seconds. The wreck keeps its prefab z but takes
    /// the wall's parent, local x and y, and scale.
    /// </summary>
    private void HandleOnDeath(GameObject killer)
    {
        // update the sprite and the debris renderers
        _debrisGroup.CrumblePercentage(1f);
        Destroy(_debrisGroup.gameObject, 8f);

        // instantiate the wreck
        var wreck = Instantiate(wreckPrefab);
        float zOffset = wreck.transform.position.z;
        wreck.transform.parent = transform.parent;
        wreck.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, zOffset);
        wreck.transform.localScale = transform.localScale;

        Destroy(gameObject);
    }

    public void OnDestroy()
    {
        Managers.kingdom.OnBecameSafe -= HandleOnBecameSafe;
        Managers.kingdom.OnStatueCharged -= HandleOnStatueCharged;
        _damageable.OnReceiveDamage -= HandleOnReceiveDamage;
        _damageable.OnDeath -= HandleOnDeath;
        Managers.kingdom.RemoveWall(this);
        Managers.kingdom.RemoveWork(this);

        // remove debris, unless death already gave it its 8 seconds
        if (_debrisGroup != null && !_damageable.isDead)
        {
            Destroy(_debrisGroup.gameObject, 5f);
        }
    }
}
