/*
 * Drives a rideable steed in three modes. In Free mode it wanders around a home point, grazes and
 * can be bought. In Player mode its own movement and physics are off and it carries the rider.
 * Loader mode is a static display with movement components removed. SetMode switches between these
 * modes and also restores saved data. Animation events call back into the class to spawn step
 * dust, cross-fade the walk and gallop sounds and trigger special abilities, which share one
 * cooldown timer that Update counts down. Stamina, tiredness and well-fed timers are exposed for
 * callers to read.
 */
using ParticlePlayground;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;

public class Steed : Payable, IPersistent
{
    public enum Mode
    {
        Free,
        Player,
        Loader
    }

    // ANIMATOR TRIGGERS

    static readonly int APRear = Animator.StringToHash("Rear");
    static readonly int APEat = Animator.StringToHash("Eat");
    static readonly int APPuff = Animator.StringToHash("Puff");
    static readonly int APSpeed = Animator.StringToHash("Speed");
    static readonly int APInspire = Animator.StringToHash("Inspire");


    // EVENTS

    public event Action<Steed> OnPlayerRides;

    [Header("Movement/Stamina")]
    public float walkSpeed;
    public float runSpeed;
    [Range(0.5f, 1.5f)]
    public float forestSpeedMultiplier;
    public float walkStaminaRate;
    public float runStaminaRate;
    public float standStaminaRate;

    public float eatDelay;
    public float eatDuration;
    public float rearingCooldown;
    public float rearingDuration;

    public float wellFedDuration;
    public float tiredDuration;

    public float reserveStamina;
    [Range(0, 1)]
    public float reserveProbability;

    [Header("Special Behavior")]
    public bool attacksWhileRunning;
    public Rect hitBox;
    public int attackDamage;
    public float attackStaminaCost;

    public bool attractsDeer;

    public int poopCoinsWhenEating;

    public bool inspireCitizens;
    public float inspiredDuration;
    public float inspiredRange;

    public float abilityCooldown = 15;

    public AudioEmitter abilitySound;

    public bool recolorToCoatOfArms;

    public bool disableSteedSwitching;

    public bool doesNotNeedGrass;

    [Header("Autonomous Behavior")]
    public float wanderRange;

    [Header("Appearance")]
    public GameObject stepDustPrefab;
    public PlaygroundParticlesC footSparklesPrefab;
    public AudioEmitter walkSound;
    public AudioEmitter walkSoundSoft;
    public AudioEmitter walkSoundFree;
    public AudioEmitter gallopSound;
    public AudioEmitter puffSound;
    public AudioEmitter rearSound;

    public Color coatColor;
    public Color maneColor;

    [Header("Links")]
    public Transform frontFoot;
    public Transform backFoot;
    public Animator breathPuff;
    public GameObject brakeDust;
    public Animator inspireAnimator;

    // NON-INSPECTOR FIELDS

    PlaygroundParticlesC _sparklesFront;
    PlaygroundParticlesC _sparklesBack;
    /// <summary>
    /// This buffer is shared by the attack and inspire overlap queries, so at most 20 colliders are
    /// examined per query.
    /// </summary>
    Collider2D[] _hitColliders = new Collider2D[20];

    public float tiredTimer { get; private set; }
    public float wellFedTimer { get; private set; }
    public float stamina { get; set; }

    Mode _mode;
    Animator _animator;
    SpriteFX _spriteFX;
    Collider2D _collider;
    Rigidbody2D _rigidbody;
    Mover _mover;
    GameObject _physicalCollider;
    FixedTransform _fixedTransform;

    bool _footSparklesActive = true;
    AudioEmitter _currentWalkSoundVar;
    AudioEmitter _walkSound;
    AudioEmitter _gallopSound;
    Coroutine _puffCoroutine;
    Coroutine _idleCoroutine;
    /// <summary>
    /// This is the world x that Idle wanders around; it is recorded each time the steed enters Free
    /// mode.
    /// </summary>
    float _homePosition;
    int _attackLayers;
    int _citizensLayer;
    /// <summary>
    /// Counts down to zero; the inspire and coin-dropping abilities fire only at zero or below, and
    /// each resets it to abilityCooldown.
    /// </summary>
    float _abilityTimer;
    /// <summary>
    /// True while Idle walks to a new spot, which blocks payment until the steed stops.
    /// </summary>
    bool _walking = false;

    public SpriteFX spriteFX
    {
        get
        {
            return _spriteFX;
        }
    }

    public GameObject king { get; private set; }
    public GameObject queen { get; private set; }
    public Transform passenger { get; private set; }

    public bool footSparklesActive
    {
        get
        {
            return _footSparklesActive;
        }
        set
        {
            if (value != _footSparklesActive)
            {
                _footSparklesActive = value;

                // No sparkle emitters exist before the first ride, so until then only the flag
                // changes.
                if (_sparklesFront != null)
                {
                    _sparklesFront.emit = value;
                    _sparklesBack.emit = value;
                }
            }
        }
    }

    /// <summary>
    /// Starts as true so that the false assignment in Awake passes the change check; a later true
    /// then starts a fresh Puff loop.
    /// </summary>
    bool _puffActive = true;

    public bool puffActive
    {
        get
        {
            return _puffActive;
        }
        set
        {
            if (value != _puffActive)
            {
                _puffActive = value;
                if (_puffActive)
                {
                    _puffCoroutine = StartCoroutine(Puff());
                }
                else
                {
                    if (_puffCoroutine != null)
                    {
                        StopCoroutine(_puffCoroutine);
                    }
                }
            }
        }
    }

    public override bool CanPay()
    {
		// A steed can be bought only while it is free and standing still, and only if the current
		// mount allows switching.
		return _mode == Mode.Free && !_walking && !Managers.kingdom.player.steed.disableSteedSwitching && base.CanPay();
    }

    public override void Awake()
    {
        base.Awake();

        _animator = Require.Component<Animator>(this);
        _spriteFX = Require.Component<SpriteFX>(this);
        _collider = Require.Component<Collider2D>(this);
        _mover = Require.Component<Mover>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _fixedTransform = Require.Component<FixedTransform>(this);

        _physicalCollider = Require.ChildWithTag("PhysicalCollider", this).gameObject;
        king = Require.ChildWithName("King", this).gameObject;
        queen = Require.ChildWithName("Queen", this).gameObject;
        passenger = Require.ChildWithName("Passenger", this);
        _currentWalkSoundVar = walkSoundFree;

        _spriteFX.recolorB = coatColor;
        _spriteFX.recolorA = maneColor;

        puffActive = false;

        // The ability starts on full cooldown, so a new steed cannot use it straight away.
        _abilityTimer = abilityCooldown;
        _attackLayers = LayerMask.GetMask("Enemies", "Wildlife");
        _citizensLayer = LayerMask.GetMask("Citizens");

        stamina = 1;
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        // These timers are not clamped and keep decreasing past zero.
        tiredTimer -= deltaTime;
        wellFedTimer -= deltaTime;

        // The timer only ticks while positive, so the ready blink happens once, on the frame it
        // crosses zero.
        if (_abilityTimer > 0)
        {
            _abilityTimer -= deltaTime;
        
            if (_abilityTimer <= 0 && inspireCitizens)
            {
                _spriteFX.BlinkOverlay(new Color(1, 1, 1, 0.2f));
            }
        }
    }

    public void BecomeTired()
    {
        tiredTimer = tiredDuration;
        brakeDust.SetActive(true);
    }

    public void Eat()
    {
        _animator.SetTrigger(APEat);
    }

    IEnumerator PoopCoins(int amount)
    {
        abilitySound.Play();

        // Drops one coin every 0.1 seconds until amount runs out, so an amount of 3 takes about
        // 0.3 seconds.
        while(amount-- > 0)
        {
            Coin coin = Pool.Spawn(Managers.holder.coinPrefab);
            coin.transform.SetParent(Managers.world.gameLayer);
            coin.transform.position = transform.TransformPoint(new Vector3(-0.5f, 0.4f, 0.01f));
            // The local offset and this force of -1.5 to -3, scaled by the x scale, both point
            // behind the steed whichever way it faces.
            Vector2 force = new Vector2(UnityEngine.Random.Range(-1.5f, -3) * transform.lossyScale.x, 0 );
            coin.Drop(force, Droppable.PickUpPolicy.Nobody);
            coin.friendlyClaimer = Managers.kingdom.player.gameObject;
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void EatingDone()
    {
        // Eating fully restores stamina, starts the well-fed timer and clears tiredness.
        stamina = 1;
        wellFedTimer = wellFedDuration;
        tiredTimer = 0f;

        if (_mode == Mode.Player)
        {
            // Coins drop only when a rider's steed eats and its ability is off cooldown.
            if (poopCoinsWhenEating > 0 && _abilityTimer <= 0)
            {
                _abilityTimer = abilityCooldown;
                StartCoroutine(PoopCoins(poopCoinsWhenEating));
            }
        }
    }

    public void Rear()
    {
        rearSound.Play(transform.position);
        _animator.SetTrigger(APRear);
    }

    public void SetMode(Mode newMode)
    {
        _mode = newMode;

        // Loader mode shows both riders without torches and with no ambient lighting response,
        // then removes the Mover and FixedTransform components rather than disabling them.
        if (_mode == Mode.Loader)
        {
            _animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
            king.gameObject.SetActive(true);
            queen.gameObject.SetActive(true);
            king.transform.Find("Torch").gameObject.SetActive(false);
            queen.transform.Find("Torch").gameObject.SetActive(false);
            king.transform.Find("Crown").GetComponent<SpriteFX>().ambientResponse = 0;
            queen.transform.Find("Crown").GetComponent<SpriteFX>().ambientResponse = 0;
            king.GetComponent<SpriteFX>().ambientResponse = 0;
            queen.GetComponent<SpriteFX>().ambientResponse = 0;
            GetComponent<SpriteFX>().ambientResponse = 0;
            _collider.enabled = false;
            _rigidbody.isKinematic = true;
            Destroy(_mover);
            Destroy(_fixedTransform);
            StopIdle();
        }
        else if (_mode == Mode.Free)
        {
            king.SetActive(false);
            queen.SetActive(false);

            _animator.SetFloat(APSpeed, 0);
            // Home is wherever the steed stands when it is set free, and Idle is restarted on each
            // entry into Free mode.
            _homePosition = transform.position.x;
            puffActive = false;
            footSparklesActive = false;

            _rigidbody.isKinematic = false;
            _collider.enabled = true;

			_physicalCollider.SetActive(true);
            _fixedTransform.Fix();
            _mover.enabled = true;
            _idleCoroutine = StartCoroutine(Idle());
            _currentWalkSoundVar = walkSoundFree;
        }
        else if (_mode == Mode.Player)
        {
            // Riding cancels wandering and hands movement to the rider: the mover is off, physics
            // is kinematic and both colliders are disabled.
            StopIdle();
            _mover.enabled = false;
            _rigidbody.isKinematic = true;
            _collider.enabled = false;

			_physicalCollider.SetActive(false);

            if (recolorToCoatOfArms)
            {
                _spriteFX.recolorA = Managers.kingdom.coatOfArms.secondaryColor;
            }

            // The event fires on every entry into Player mode, including one made while applying
            // saved data.
            if (OnPlayerRides != null)
            {
                OnPlayerRides(this);
            }

            // Sparkle emitters are created once, on the first ride, and parented to the feet so
            // that they follow the steps.
            if (_sparklesFront == null)
            {
                Vector3 offset = new Vector3(0, 0, 0.05f);
                _sparklesFront = Pool.Spawn(footSparklesPrefab, offset, Quaternion.identity, frontFoot);
                _sparklesBack = Pool.Spawn(footSparklesPrefab, offset, Quaternion.identity, backFoot);
                // Sparkles spawn emitting, so the flag is marked on and the setter turns them off.
                _footSparklesActive = true;
                footSparklesActive = false;
            }
        }
    }

    void StopIdle()
    {
        _mover.Stop();
        if (_idleCoroutine != null)
        {
            StopCoroutine(_idleCoroutine);
            _idleCoroutine = null;
        }
    }

    IEnumerator Idle()
    {
        while (true)
        {
            // Picks a goal within wanderRange of home and walks there at half walking speed; with
            // home at 20 and a range of 4, the goal falls between 16 and 24.
            _mover.SetGoal(_homePosition + UnityEngine.Random.Range(-wanderRange, wanderRange), walkSpeed / 2);
			_walking = true;
			
            while (_mover.movingToGoal)
            {
                yield return null;
            }

			_walking = false;
            _mover.Stop();
            // After arriving, the steed grazes for eatDuration, refills through EatingDone and
            // rests 10 to 15 seconds before the next walk; coins never drop here because the mode
            // is Free.
            Eat();
            yield return new WaitForSeconds(eatDuration);
            EatingDone();
            yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 15f));
        }
    }

    IEnumerator Puff()
    {
        while(_puffActive)
        {
            // Breath puffs repeat every 1.5 seconds until puffActive is set to false.
            breathPuff.SetTrigger(APPuff);
            puffSound.Play(transform.position);
            yield return new WaitForSeconds(1.5f);
        }

        _puffCoroutine = null;
    }

    public void SetGroundType(Player.GroundType groundType)
    {
        // Any ground other than Normal uses the soft step sound, and the choice takes effect at
        // the next walk start.
        if (groundType == Player.GroundType.Normal)
        {
            _currentWalkSoundVar = walkSound;
        }
        else
        {
            _currentWalkSoundVar = walkSoundSoft;
        }
    }

    public void OnAnimFrontFootImpact()
    {
        // Loader mode produces no step dust.
        if (_mode != Mode.Loader)
        {
            Pool.SpawnGO(stepDustPrefab, frontFoot.transform.position, Quaternion.identity, Managers.world.gameLayer);
        }
    }

    public void OnAnimBackFootImpact()
    {
        if (_mode != Mode.Loader)
        {
            Pool.SpawnGO(stepDustPrefab, backFoot.transform.position, Quaternion.identity, Managers.world.gameLayer);
        }
    }

    public void OnAnimWalkStart()
    {
        if (_mode != Mode.Loader)
        {
            // The rider hears steps without positioning, while other steeds play them at their own
            // position.
            if (_mode == Mode.Player)
            {
                _walkSound = _currentWalkSoundVar.Play();
            }
            else
            {
                _walkSound = _currentWalkSoundVar.Play(transform.position);
            }

            // Starting one gait sound fades the other, so at most one of the walk and gallop
            // sounds is held at a time.
            if (_gallopSound != null)
            {
                _gallopSound.FadeOut();
                _gallopSound = null;
            }
        }
    }

    public void OnAnimGallopStart()
    {
        if (_mode != Mode.Loader)
        {
            _gallopSound = gallopSound.Play(transform.position);
            if (_walkSound != null)
            {
                _walkSound.FadeOut();
                _walkSound = null;
            }
        }
    }

    public void OnAnimStandStart()
    {
        // Standing fades whichever gait sound is held.
        if (_walkSound != null)
        {
            _walkSound.FadeOut();
            _walkSound = null;
        }
        else if (_gallopSound != null)
        {
            _gallopSound.FadeOut();
            _gallopSound = null;
        }
    }

    public void OnAnimTriggerAbility()
    {
        if (attacksWhileRunning)
        {
            // The hit box is defined in local space, so it flips with the steed's facing.
            Vector2 p1 = transform.TransformPoint(hitBox.min);
            Vector2 p2 = transform.TransformPoint(hitBox.max);
            int numColliders = Physics2D.OverlapAreaNonAlloc(p1, p2, _hitColliders, _attackLayers);
            bool hit = false;

            for (int i=0; i<numColliders; ++i)
            {
                Damageable damageable = _hitColliders[i].GetComponent<Damageable>();
                // Only targets that accept damage from the player's steed are hit.
                if (damageable != null && damageable.IsDamagedBy(DamageSource.PlayerSteed))
                {
                    hit = true;
                    damageable.ReceiveDamage(attackDamage, gameObject, DamageSource.PlayerSteed);
                }
            }

            // Stamina is charged once per trigger when anything was hit, not once per target.
            if (hit)
            {
                abilitySound.Play();
                stamina -= attackStaminaCost;
            }
        }
    }

    public override void Pay()
    {
        Managers.kingdom.player.Ride(this);
    }

    public void OnStartGallop()
    {
        // Inspiration shares the ability cooldown; the query covers inspiredRange on either side
        // of the steed's origin and 3 units up, in local space.
        if (inspireCitizens && _abilityTimer <= 0)
        {
            abilitySound.Play();
            _abilityTimer = abilityCooldown;
            inspireAnimator.SetTrigger(APInspire);
            Vector2 p1 = transform.TransformPoint(new Vector3(-inspiredRange, 0, 0));
            Vector2 p2 = transform.TransformPoint(new Vector3(inspiredRange, 3, 0));
            int numColliders = Physics2D.OverlapAreaNonAlloc(p1, p2, _hitColliders, _citizensLayer);

            for (int i=0; i<numColliders; ++i)
            {
                Character character = _hitColliders[i].GetComponent<Character>();

                if (character != null)
                {
                    character.Inspire(inspiredDuration);
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Shows the attack hit box in the editor when the steed is selected.
        Util.DrawHitBox(transform, hitBox);
    }

    #region Data

    object IPersistent.RetrieveData()
    {
        return new SteedData { mode = _mode, homePosition = _homePosition };
    }

    void IPersistent.ApplyData(object data)
    {
        SteedData steedData = data as SteedData;
        // The home position is set after SetMode, because Free mode overwrites it with the
        // current x position.
        SetMode(steedData.mode);
        _homePosition = steedData.homePosition;
    }

    #endregion
}

[System.Serializable]
public class SteedData
{
    public Steed.Mode mode;
    public float homePosition;
}
