/*
 * Runs an archer unit through a state machine built in Awake: walking to its wall side, hunting
 * near the border when the kingdom is safe, following a knight, manning a tower guard slot,
 * fleeing, holding still and picking up coins dropped by wildlife. Each Update counts down a shot
 * cooldown, ticks the machine while the character is neither grabbed nor inert, and starts the
 * Shoot coroutine when an enemy or wildlife target is picked. Shoot spawns pooled Arrow objects
 * and pushes them with an impulse from BestShot's ballistic solution. The job fields _knight and
 * _guardSlot decide which Should* predicates fire; OnDisable and HandleOnGrabbed clear them, and
 * RetrieveData/ApplyData save and restore them.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using UnityEngine.Assertions;

public class Archer : MonoBehaviour, IPersistent {
    /// <summary>
    /// Integer ids used as keys in every AddState, AddTransition and GoToState call, so each value
    /// has to be distinct.
    /// </summary>
    private class State {
        public const int Stand      = 0;
        public const int Hunt       = 1;
        public const int FollowKnight = 2;
        public const int GoToWall   = 3;
        public const int GoToTower  = 4;
        public const int Flee       = 5;
        public const int GrabCoin   = 6;
        public const int Hold       = 7;
    }

    /// <summary>
    /// Animator parameter hashes are computed once and reused by every shot instead of hashing the
    /// names on each call.
    /// </summary>
    private static readonly int APPrepare = Animator.StringToHash("Prepare");
    private static readonly int APShoot   = Animator.StringToHash("Shoot");
    private static readonly int ASStand   = Animator.StringToHash("Stand");

    [Header("Attack")]
    public float maxForce;
    public float maxError;
    /// <summary>
    /// minAttempts and maxAttempts go to integer Random.Range, which excludes the upper bound: 2
    /// and 5 give volleys of 2 to 4 shots, and equal values give exactly that many.
    /// </summary>
    public int minAttempts;
    public int maxAttempts;
    public float shootPrepTime;
    public float shootIntervalTime;
    /// <summary>
    /// Read only in Awake as the enemy and wildlife scanner radius, so changing it at runtime does
    /// not resize the scanners.
    /// </summary>
    public float shootRange    = 8f;
    public float shootCooldownTime;
    public float shootCooldownWithKnightTime;
    public float fleeRange     = 4f;
    [Range(0f, 1f)]
    public float dropInWaterProbability;
    [Range(0f, 1f)]
    public float perfectArrowProbability = 0.5f;
    /// <summary>
    /// Width of the hunting area around the border on the guard side; see Hunt for the exact
    /// interval.
    /// </summary>
    public float borderHuntRange = 10f;
    
    [Header("Misc")]
    public float walkSpeed;
    public float runSpeed;
    public float coinPickupRange;
    public float maxPursueDistance;
    /// <summary>
    /// When set, Shoot still plays the animation and sound but spawns no arrow.
    /// </summary>
    public bool  harmless      = false;
    public Arrow arrowPrefab;
    public RuntimeAnimatorController hunterAnimator;
    public RuntimeAnimatorController soldierAnimator;

    [Header("Sounds")]
    public AudioEmitter climbTowerSound;
    public AudioEmitter shootSound;

    [Header("Patrol")]
    public FloatRange distanceFromWall;
    public FloatRange distanceFromKnight;

    private Animator _animator;
    private Mover _mover;
    private Rigidbody2D _rigidbody;
    private Wallet _wallet;
    private FixedTransform _fixedTransform;
    private Character _character;
    private Damageable _damageable;
    private Scanner _enemyScanner;
    private Scanner _wildlifeScanner;
    private Scanner _coinScanner;
    /// <summary>
    /// Seconds until the archer may pick a new target; may go below zero, and the checks only test
    /// for &gt; 0.
    /// </summary>
    private float _cooldown;
    private Coin _targetCoin;
    /// <summary>
    /// Written by ShouldShootEnemy and ShouldShootWildlife and read by Shoot. It stays fixed during
    /// a volley because Shoot sets _cooldown to 5 first, which makes both predicates return before
    /// touching it.
    /// </summary>
    private GameObject _shootingTarget;
    /// <summary>
    /// Last live wildlife seen by ShouldShootWildlife; Hunt chases it later, even if it was out of
    /// range when seen.
    /// </summary>
    private GameObject _huntingTarget;
    private GuardSlot _guardSlot;
    /// <summary>
    /// True only between EnterGuardSlot and ExitGuardSlot or OnDisable; _guardSlot is already set
    /// while the archer is still walking to the tower.
    /// </summary>
    private bool _inGuardSlot;
    private Side _guardSide;
    /// <summary>
    /// Reset on each enable so the side is chosen again, either by SetGuardSide or
    /// GuessSideIfUnknown.
    /// </summary>
    private bool _hasPickedSide;
    private Knight _knight;
    private bool _isWearingBannerColor;

    private StateMachine _fsm;

    /// <summary>
    /// Free for a new job only with no slot, no knight, and while not being carried.
    /// </summary>
    public bool isAvailable {
        get { return _guardSlot == null && _knight == null && !_character.isGrabbed; }
    }

    void Awake() {
        this._animator = Require.Component<Animator>(this);
        this._mover = Require.Component<Mover>(this);
        this._rigidbody = Require.Component<Rigidbody2D>(this);
        this._wallet = Require.Component<Wallet>(this);
        this._fixedTransform = Require.Component<FixedTransform>(this);
        this._character = Require.Component<Character>(this);
        this._damageable = Require.Component<Damageable>(this);

        // The machine starts in Stand; every entry into the job states goes through the
        // transitions below.
        this._fsm = new StateMachine(State.Stand, this, false);

        // States
        this._fsm.AddState(State.Stand, null, null);
        this._fsm.AddState(State.FollowKnight, null, this.FollowKnight);
        this._fsm.AddState(State.GoToTower, null, this.GoToTower);
        this._fsm.AddState(State.GoToWall, null, this.GoToWall, State.Stand);
        this._fsm.AddState(State.Hunt, null, this.Hunt, State.Stand);
        this._fsm.AddState(State.GrabCoin, null, this.GrabCoin, State.Stand);
        this._fsm.AddState(State.Flee, null, this.Flee, State.Stand, false);
        this._fsm.AddState(State.Hold, null, this.HoldPosition, State.Stand, false);

        // Transitions
        this._fsm.AddTransition(null, this.ShouldFollowKnight, State.FollowKnight);
        this._fsm.AddTransition(null, this.ShouldGoToTower, State.GoToTower);
        this._fsm.AddTransition(null, this.ShouldGoToWall, State.GoToWall);
        this._fsm.AddTransition(null, this.ShouldFlee, State.Flee);
        this._fsm.AddTransition(State.Stand, this.ShouldHunt, State.Hunt, false);
        this._fsm.AddTransition(State.Hunt, this.ShouldGrabCoin, State.GrabCoin, false);

        // Scanner radii come from shootRange and coinPickupRange as they are at Awake time.
        this._enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), shootRange, 2, 6);
        this._wildlifeScanner = new Scanner(transform, LayerMask.GetMask("Wildlife"), shootRange, 1, 4);
        this._coinScanner = new Scanner(transform, LayerMask.GetMask("Coins"), coinPickupRange, 1, 1);
    }

    /// <summary>
    /// Registers with the kingdom and the stats counter and subscribes to grabbing; OnDisable
    /// undoes each of these steps.
    /// </summary>
    void OnEnable() {
        this._fsm.GoToState(State.Stand);
        this._hasPickedSide = false;
        this._isWearingBannerColor = false;

        this._character.OnGrabbed += this.HandleOnGrabbed;

        Managers.kingdom.AddArcher(this);
        Managers.stats.Increment(Stat.Archers, 1);
    }

    void OnDisable() {
        this._character.OnGrabbed -= this.HandleOnGrabbed;

        Managers.kingdom.RemoveArcher(this);
        // Tells the slot and the knight to drop this archer before clearing the references, so
        // neither one keeps counting it.
        if (this._guardSlot != null) {
            this._guardSlot.ExitArcher();
        }
        this._guardSlot = null;
        this._inGuardSlot = false;

        if (this._knight != null) {
            this._knight.RemoveArcher(this);
        }
        this._knight = null;

        Managers.stats.Decrement(Stat.Archers);
        
        // Restores hunter colours and animator so the next enable does not start in soldier dress.
        this.ConvertToHunter();
    }

    void Update() {
        if (this._cooldown > 0f) {
            this._cooldown -= Time.deltaTime;
        }

        // A grabbed or inert archer (for example, after Embark) neither changes state nor shoots,
        // although the cooldown keeps running.
        if (!this._character.isGrabbed && !this._character.inert) {
            this._fsm.Update();

            // Enemies are checked first; the wildlife check runs only when no enemy qualifies.
            // Shoot's first line sets _cooldown to 5 as soon as it starts, so the next frame
            // cannot start a second volley.
            if (this.ShouldShootEnemy() || this.ShouldShootWildlife()) {
                StartCoroutine(Shoot());
            }
        }

        // Keeps the kinematic archer glued to a moving slot each frame.
        if (this._inGuardSlot && this._guardSlot.canMove) {
            this.transform.position = this._guardSlot.transform.position;
        }
    }

    /// <summary>
    /// A job object that carries a Knight means following that knight; any other object is handed
    /// to SetGuardSlot.
    /// </summary>
    public void AssignJob(GameObject jobObject) {
        Knight knight = jobObject.GetComponent<Knight>();
        if (knight != null) {
            this.SetKnight(knight);
        } else {
            GuardSlot guardSlot = jobObject.GetComponent<GuardSlot>();
            this.SetGuardSlot(guardSlot);
        }
    }

    // Guard

    public void SetGuardSlot(GuardSlot slot) {
        this.RemoveFromKnight();

        this._guardSlot = slot;
        slot.AssignArcher(this);
    }

    public void SetGuardSide(Side side) {
        this._guardSide = side;
        this._hasPickedSide = true;
    }

    // Knight

    private void ConvertToSoldier() {
        if (!this._isWearingBannerColor) {
            this._character.outfitColor = Random.value < 0.5f ? Managers.kingdom.coatOfArms.primaryColor : Managers.kingdom.coatOfArms.secondaryColor;
            this._isWearingBannerColor = true;
        }
        
        this._animator.runtimeAnimatorController = this.soldierAnimator;
    }

    private void ConvertToHunter() {
        this._character.PickOutfitColor(this.tag);
        this._isWearingBannerColor = false;
        
        this._animator.runtimeAnimatorController = this.hunterAnimator;
    }

    /// <summary>
    /// Within 10 units of the campfire the side is a coin flip; beyond that it is the side the
    /// archer stands on. With the campfire at 0, x = 12 gives Right and x = -5 is random.
    /// </summary>
    private void GuessSideIfUnknown() {
        if (!this._hasPickedSide) {
            float x = transform.position.x;
            if (Mathf.Abs(Managers.kingdom.campfirePosition - x) < 10f) {
                this._guardSide = Random.value < 0.5f ? Side.Left : Side.Right;
            } else if (x > Managers.kingdom.campfirePosition) {
                this._guardSide = Side.Right;
            } else {
                this._guardSide = Side.Left;
            }
            this._hasPickedSide = true;
        }
    }

    /// <summary>
    /// Leaves any previous knight first. Soldier dress is applied later by the FollowKnight state,
    /// not here.
    /// </summary>
    public void SetKnight(Knight knight) {
        this.RemoveFromKnight();

        knight.AddArcher(this);
        this._knight = knight;

        this._character.UpgradeTransitionFX();
    }

    /// <summary>
    /// Does nothing without a knight; otherwise it detaches and switches back to hunter dress.
    /// </summary>
    public void RemoveFromKnight() {
        if (this._knight != null) {
            this._knight.RemoveArcher(this);
            this._knight = null;
            this.ConvertToHunter();
        }
    }

    // Behavior

    public void Hold() {
        this._fsm.GoToState(State.Hold);
    }

    /// <summary>
    /// The archer is parented to the boat body and tweened to a random deck spot. BecomeInert makes
    /// Update skip the state machine and shooting from then on.
    /// </summary>
    public void Embark(Boat boat) {
        boat.numArchers += 1;
        Vector3 deckPosition = boat.GetRandomDeckPosition();
        this.transform.SetParent(boat.body);
        this.transform.DOLocalMoveX(deckPosition.x, 0.5f);
        this.transform.DOLocalMoveY(deckPosition.y, 0.3f).SetEase(Ease.InBack);
        this.transform.DOLocalMoveZ(deckPosition.z, 0.3f);

        this._animator.Play(Archer.ASStand);
        this._character.BecomeInert();
    }

    private IEnumerator GoToTower() {
        // A slot whose object is inactive is given up at once, which sends the machine back to
        // Stand.
        if (!this._guardSlot.gameObject.activeInHierarchy) {
            this.ExitGuardSlot();
            yield break;
        }

        this._mover.SetGoal(this._guardSlot.gameObject, runSpeed, 0, Mover.OffsetMode.Distance);
        while (this._mover.movingToGoal) {
            yield return null;
            // The slot can be cleared mid-walk by HandleOnGrabbed or OnDisable, so the loop stops
            // instead of entering a null slot.
            if (this._guardSlot == null) {
                yield break;
            }
        }

        this.EnterGuardSlot(this._guardSlot);
    }

    private bool ShouldFollowKnight() {
        return this._knight != null;
    }

    private IEnumerator FollowKnight() {
        this.ConvertToSoldier();
        // The formation offset is negated from a random distanceFromKnight value, and the loop
        // below keeps the state current until _knight is cleared.
        this._mover.SetGoal(this._knight.gameObject, this.runSpeed, -distanceFromKnight.Random(), Mover.OffsetMode.Formation);
        
        while (this._knight != null) {
            yield return null;
        }
    }

    private IEnumerator HoldPosition() {
        this._mover.Stop();
        yield return new WaitForSeconds(4.5f);
    }

    private IEnumerator GoToWall() {
        this.GuessSideIfUnknown();

        // Stands still for a short random pause before running, so archers do not all set off on
        // the same frame.
        this._mover.Stop();
        yield return new WaitForSeconds(Random.Range(0.2f, 1.5f));
        // Offsets the goal from the chosen border by a random distanceFromWall, with the integer
        // value of _guardSide as the multiplier.
        float position = Managers.kingdom.border[this._guardSide] - (int)this._guardSide*distanceFromWall.Random();
        this._mover.SetGoal(position, this.runSpeed);
        
        while (this._mover.movingToGoal) {
            yield return null;
        }

        // Lingers 2 to 8 seconds at the wall before the state ends.
        yield return new WaitForSeconds(Random.Range(2f, 8f));
    }

    private IEnumerator Shoot() {
        // Set before the first yield so the targeting predicates stay blocked for the whole
        // volley; the real cooldown is assigned at the end.
        this._cooldown = 5f;

        this._mover.Pause(5f);

        int attempts = Random.Range(this.minAttempts, this.maxAttempts);
        for (int i = 0; i < attempts; i += 1) {
            if (this._shootingTarget == null || !this._shootingTarget.activeSelf) {
                break;
            }

            Damageable damageable = this._shootingTarget.GetComponent<Damageable>();
            if (damageable != null && damageable.isDead) {
                break;
            }

            // Faces the target by comparing local x positions, then uses the same sign later to
            // place the arrow's spawn point.
            int direction = this._shootingTarget.transform.localPosition.x > this.transform.localPosition.x ? 1 : -1;
            this._mover.SetDirection(direction);

            this._animator.ResetTrigger(Archer.APShoot);
            this._animator.SetTrigger(Archer.APPrepare);

            // A perfect shot is prepared in a third of the usual time; for example, shootPrepTime
            // 0.9 becomes 0.3 seconds.
            bool perfectShot = Managers.kingdom.archerStatueCharged && Random.value < this.perfectArrowProbability;
            if (perfectShot) {
                yield return new WaitForSeconds(this.shootPrepTime / 3f);
            } else {
                yield return new WaitForSeconds(this.shootPrepTime);
            }

            // Rechecked after the wait because the target may have died, despawned or had a parent
            // deactivated while the archer was aiming.
            if (this._shootingTarget == null || (damageable != null && damageable.isDead) || !this._shootingTarget.gameObject.activeInHierarchy) {
                break;
            }            

            if (!this.harmless) {
                int numArrows = 1;
                // numArrows starts at 1, so this loop spawns exactly one arrow.
                while (numArrows-- > 0) {
                    // Spawn point is 0.15 units ahead in the facing direction and 0.4 units up
                    // from the archer's pivot.
                    Vector3 arrowPosition = new Vector3(this.transform.position.x + 0.15f*direction, this.transform.position.y + 0.4f, this.transform.position.z);
                    Vector2 forceVector = this.BestShot(this._shootingTarget, arrowPosition);

                    Arrow arrow = Pool.Spawn(this.arrowPrefab);
                    arrow.transform.parent = this.transform.parent;
                    arrow.transform.position = arrowPosition;
                    arrow.archer = this.gameObject;
                    // The magnitude is capped at maxForce, the same limit TargetInRange uses,
                    // before any error is applied.
                    forceVector = Vector2.ClampMagnitude(forceVector, this.maxForce);
                    if (perfectShot) {
                        arrow.PerfectShot();
                    } else {
                        float splashChance = Random.value;
                        if (splashChance < this.dropInWaterProbability) {
                            arrow.DropInWater();
                        }
                        // Non-perfect shots scale the force randomly; for example, maxError 0.1
                        // gives 0.9 to 1.1 times the aimed force, so the arrow may land short or
                        // long.
                        forceVector *= Random.Range(1f - this.maxError, 1f + this.maxError);
                    }
                    // Faces along the actual launch direction, which can differ from the target
                    // side when BestShot returns a reversed indirect shot.
                    this._mover.SetDirection(forceVector.x > 0f ? 1 : -1);
                    arrow.GetComponent<Rigidbody2D>().AddForce(forceVector, ForceMode2D.Impulse);
                }
            }

            this.shootSound.Play(this.transform.position);
            this._animator.SetTrigger(Archer.APShoot);
            yield return new WaitForSeconds(this.shootIntervalTime);
        }

        this._animator.SetTrigger(Archer.APShoot);
        this._mover.UnPause();
        // Knight-led archers use their own cooldown, so their fire rate is tuned separately.
        this._cooldown = this._knight != null ? this.shootCooldownWithKnightTime : this.shootCooldownTime;
    }

    /// <summary>
    /// Chases the remembered wildlife only if it is active, alive and within maxPursueDistance of
    /// the closest forest's edges; otherwise it walks to a random point near the guard-side border.
    /// On the right, border 50 and range 10 give a goal from 45 to 60; the left side mirrors this,
    /// and the goal is clamped to the world bounds.
    /// </summary>
    public IEnumerator Hunt() {
        this.GuessSideIfUnknown();

        bool chasingTarget = false;
        if (this._huntingTarget != null) {
            if (!this._huntingTarget.activeSelf) {
                this._huntingTarget = null;
            } else {
                float targetX = this._huntingTarget.transform.position.x;
                if (targetX > Managers.kingdom.closestForest.left - this.maxPursueDistance && targetX < Managers.kingdom.closestForest.right + this.maxPursueDistance) {
                    Damageable targetDamageable = this._huntingTarget.GetComponent<Damageable>();
                    if (targetDamageable != null && !targetDamageable.isDead) {
                        chasingTarget = true;
                        this._mover.SetGoal(this._huntingTarget.transform.position.x, this.runSpeed);
                    }
                }
            }
        }

        if (!chasingTarget) {
            float position;
            if (this._guardSide == Side.Right) {
                position = Managers.kingdom.border.right + Random.Range(-0.5f*this.borderHuntRange, this.borderHuntRange);
            } else {
                position = Managers.kingdom.border.left + Random.Range(-this.borderHuntRange, 0.5f*borderHuntRange);
            }
            position = Mathf.Clamp(position, Managers.world.worldBounds.left, Managers.world.worldBounds.right);
            this._mover.SetGoal(position, this.walkSpeed);
        }

        while (this._mover.movingToGoal) {
            yield return null;
        }
        // Waits 4 to 10 seconds after arriving before the state ends.
        yield return new WaitForSeconds(Random.Range(4f, 10f));
    }

    private IEnumerator Flee() {
        // Runs toward the campfire: +1 when the archer is left of it, -1 otherwise, for 2 seconds.
        this._mover.SetSpeed(this.runSpeed, this.transform.position.x < Managers.kingdom.campfirePosition ? 1 : -1);
        yield return new WaitForSeconds(2f);
    }

    private IEnumerator GrabCoin() {
        this._mover.SetGoal(this._targetCoin.gameObject, this.runSpeed, 0, Mover.OffsetMode.Distance);

        while (this._mover.movingToGoal) {
            yield return null;
            // Gives up as soon as anyone picks the coin up, not only this archer.
            if (this._targetCoin.pickedUp) {
                yield break;
            }
        }
    }

    /// <summary>
    /// Among scanned enemies that arrows can damage and that TargetInRange can reach, the one with
    /// the most hit points wins. A strict &gt; keeps the first of equals and never picks a target
    /// at 0 hit points.
    /// </summary>
    private bool ShouldShootEnemy() {
        if (this._cooldown > 0 || this._fsm.current == State.Flee) {
            return false;
        }
        
        if (this._knight != null && this._knight.holdFire) {
            return false;
        }

        int maxHP = 0;
        this._shootingTarget = null;
            
        List<GameObject> targets = this._enemyScanner.GetAll();
        foreach (GameObject target in targets) {
            Damageable targetDamageable = target.GetComponent<Damageable>();
            if (targetDamageable.IsDamagedBy(DamageSource.Arrow) && this.TargetInRange(target)) {
                if (targetDamageable.hitPoints > maxHP) {
                    maxHP = targetDamageable.hitPoints;
                    this._shootingTarget = target;
                }
            }
        }

        return this._shootingTarget != null;
    }

    private bool ShouldShootWildlife() {
        // Archers following a knight never shoot wildlife, and no archer shoots while fleeing.
        if (this._cooldown > 0 || this._knight != null || this._fsm.current == State.Flee) {
            return false;
        } else {
            this._shootingTarget = this._wildlifeScanner.GetClosest();
            if (this._shootingTarget != null) {
                // Wildlife is shot only by archers without a slot during the day, except deer,
                // which any slotted or night-time archer will also shoot.
                if ((this._guardSlot == null && Managers.kingdom.isDaytime) || this._shootingTarget.GetComponent<Deer>() != null) {
                    Damageable targetDamageable = this._shootingTarget.GetComponent<Damageable>();
                    if (!targetDamageable.isDead) {
                        // Remembered for Hunt before the range test, so an out-of-range animal can
                        // still be chased.
                        this._huntingTarget = this._shootingTarget;
                        return this.TargetInRange(this._shootingTarget);
                    }
                }
            }
            return false;
        }
    }

    private bool ShouldGoToWall() {
        return this._guardSlot == null && this._knight == null && !Managers.kingdom.isSafe;
    }

    private bool ShouldHunt() {
        return Managers.kingdom.isSafe && this._knight == null && this._guardSlot == null;
    }

    private bool ShouldGoToTower() {
        return this._knight == null && this._guardSlot != null;
    }

    private bool ShouldFlee() {
        // Archers with a knight or in a tower never flee; others flee only outside the border and
        // only when the closest enemy is within fleeRange on the x axis.
        if (this._knight != null || this._inGuardSlot) {
            return false;
        }

        float x = this.transform.position.x;
        if (x > Managers.kingdom.border.left && x < Managers.kingdom.border.right) {
            return false;
        }

        GameObject target = this._enemyScanner.GetClosest();
        if (target != null) {
            if (Mathf.Abs(target.transform.position.x - this.transform.position.x) < this.fleeRange) {
                return true;
            }
        }
        return false;
    }

    private bool ShouldGrabCoin() {
        // Only a non-full wallet looks for coins, and only coins dropped by wildlife that this
        // archer can claim are taken.
        if (this._wallet.coins < this._wallet.maxCoins) {
            GameObject potentialCoin = this._coinScanner.GetClosest();
            if (potentialCoin != null) {
                Coin coin = potentialCoin.GetComponent<Coin>();
                if (coin.droppedByWildlife && coin.TryFriendlyClaim(this.gameObject, 5f)) {
                    this._targetCoin = coin;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike RemoveFromKnight, this keeps the current outfit and animator while the archer is
    /// carried.
    /// </summary>
    private void HandleOnGrabbed() {
        if (this._guardSlot != null) {
            this.ExitGuardSlot();
        }
        if (this._knight != null) {
            this._knight.RemoveArcher(this);
            this._knight = null;
        }
    }

    // Lookout

    private void EnterGuardSlot(GuardSlot slot) {
        this.ConvertToSoldier();

        this._inGuardSlot = true;
        this._mover.Stop();
        // Faces away from the campfire: +1 when the archer is to its right.
        this._mover.SetDirection(this.transform.position.x > Managers.kingdom.campfirePosition ? 1 : -1);
        this.transform.position = slot.transform.position;
        // A tower archer is immune to friendly boulders, trolls and ogres until ExitGuardSlot
        // turns these damage sources back on.
        this._damageable.DisableDamagedBy(DamageSource.BoulderFriendly);
        this._damageable.DisableDamagedBy(DamageSource.Troll);
        this._damageable.DisableDamagedBy(DamageSource.Ogre);
        this._fixedTransform.enabled = false;
        // Made kinematic with zero velocity so physics does not fight the per-frame position copy
        // in Update.
        this._rigidbody.isKinematic = true;
        this._rigidbody.velocity = Vector2.zero;
        this._wallet.canGrabCoins = false;
        this.climbTowerSound.Play(this.transform.position);
    }

    /// <summary>
    /// Expects _guardSlot to be set. It undoes every change EnterGuardSlot made, then returns to
    /// Stand so the predicates pick the next job.
    /// </summary>
    public void ExitGuardSlot() {
        this._guardSlot.ExitArcher();
        this._inGuardSlot = false;
        this._damageable.EnableDamagedBy(DamageSource.BoulderFriendly);
        this._damageable.EnableDamagedBy(DamageSource.Troll);
        this._damageable.EnableDamagedBy(DamageSource.Ogre);
        this.ConvertToHunter();
        this._fixedTransform.enabled = true;
        this._rigidbody.isKinematic = false;
        this._wallet.canGrabCoins = true;
        this._guardSlot = null;
        this._fsm.GoToState(State.Stand);
    }

    // Projectiles

    private bool TargetInRange(GameObject target) {
        Vector2 relativeTarget = (Vector2)target.transform.position - (Vector2)this.transform.position;
        
        float fMaxForceSqr = this.maxForce * this.maxForce;
        float RootTerm = (fMaxForceSqr * fMaxForceSqr) - (-Physics2D.gravity.y * ((-Physics2D.gravity.y * (relativeTarget.x * relativeTarget.x)) + (2 * relativeTarget.y * fMaxForceSqr)));

        return RootTerm >= 0f;
    }

    /// <summary>
    /// Samples evenly spaced x values ending at target.x and evaluates y = vy*t + 0.5*g*t^2 with t
    /// = x/vx. With samples 3 and target.x 6, the points are at x = 2, 4 and 6.
    /// </summary>
    public static IEnumerable<Vector2> PointsOnParabola(Vector2 startForce, Vector2 target, int samples = 3) {
        for (int i = 0; i < samples; i++) {
            float x = target.x*(i+1)/samples;
            float t = x/startForce.x;
            float y = t*startForce.y + 0.5f*Physics2D.gravity.y*t*t;
            yield return new Vector2(x, y);
        }
    }

    /// <summary>
    /// Linecasts from the start through five parabola points in turn and reports true on the first
    /// segment that hits the layer mask.
    /// </summary>
    public static bool ParabolaCast(Vector2 startForce, Vector2 startPosition, Vector2 relativeTarget, int layerMask) {
        Vector2 previousOffset = Vector2.zero;
        RaycastHit2D[] hitObjects = new RaycastHit2D[1];
        foreach (Vector2 offsetPoint in PointsOnParabola(startForce, relativeTarget, 5)) {
            Vector2 previousPoint = previousOffset + startPosition;
            Vector2 endPoint = offsetPoint + startPosition;
            Debug.DrawLine(previousPoint, endPoint, Color.cyan, 1f);
            int numObjects = Physics2D.LinecastNonAlloc(previousPoint, endPoint, hitObjects, layerMask);
            if (numObjects > 0) {
                return true;
            }
            previousOffset = offsetPoint;
        }
        return false;
    }

    private Vector2 BestShot(GameObject target, Vector2 arrowPosition) {
        // Predict where the target will be
        Vector2 targetPosition = target.GetComponent<Collider2D>().bounds.center;
        targetPosition -= arrowPosition;
        if (Mathf.Abs(targetPosition.x) > 4f) {
            Rigidbody2D rigidbody = target.GetComponent<Rigidbody2D>();
            if (rigidbody != null) {
                // Leads targets more than 4 units away by half their x velocity, capped above at
                // 0.75: velocity 1 adds 0.5 and velocity 3 adds 0.75.
                targetPosition.x += Mathf.Min(0.75f, 0.5f*rigidbody.velocity.x);
            }
        }
        
        Vector2 directShot;
        Vector2 indirectShot;        
        bool hasAngles = Util.ComputeTrajectoryAngle(targetPosition, this.maxForce, out directShot, out indirectShot);
        Debug.DrawRay(arrowPosition, directShot, Color.green, 2f);
        Debug.DrawRay(arrowPosition, indirectShot, Color.red, 2f);
        // With no solution, the indirect vector is still used, scaled by maxForce.
        if (!hasAngles) {
            return indirectShot*this.maxForce;
        }
        
        // Always go for direct shots at first
        if (!Archer.ParabolaCast(directShot*this.maxForce, arrowPosition, targetPosition, LayerMask.GetMask("Obstacles"))) {
            return directShot*this.maxForce;
        } else {
            return indirectShot*this.maxForce;
        }
    }

    // -------- PERSISTENCE -------- //

    public object RetrieveData() {    
        ArcherData data = new ArcherData();

        // Guesses a side first so a saved archer always carries one.
        this.GuessSideIfUnknown();
        data.guardSide = this._guardSide;

        // A link is built even when _knight is null, while the tower link is set only when there
        // is a slot.
        data.knight = new PersistentObjectLink(this._knight);

        if (this._guardSlot != null) {
            data.tower = new PersistentObjectLink(this._guardSlot.GetComponentInParent<Persistent>());
        }

        return data;
    }

    public void ApplyData(object data) {
        ArcherData archerData = (ArcherData)data;

        // Takes the first empty guard slot in the saved tower and enters it at once, skipping the
        // walk in GoToTower.
        GameObject tower = archerData.tower.Get();
        bool assignedToSceneTower = false;
        if (tower != null) {
            GuardSlot[] guardSlots = tower.GetComponentsInChildren<GuardSlot>();
            foreach (GuardSlot slot in guardSlots) {
                if (slot.archer == null) {
                    this.SetGuardSlot(slot);
                    this.EnterGuardSlot(slot);
                    assignedToSceneTower = true;
                    break;
                }
            }
        }

        GameObject knight = archerData.knight.Get();
        if (knight != null) {
            this.SetKnight(knight.GetComponent<Knight>());
        }

        // Applied last, so the saved side replaces any side guessed while restoring.
        this.SetGuardSide(archerData.guardSide);
    }
}
