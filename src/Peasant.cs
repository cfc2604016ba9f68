/*
 * Runs one villager's behaviour as a state machine with three running states. In Idle it walks to
 * a random shop, or to a random point inside the kingdom border, and then waits. In GrabTool it
 * runs to a tool spotted nearby or found by a throttled scene-wide search, and Flee makes it run
 * toward the campfire for a few seconds when it is outside the border and an enemy is close. Being
 * released by whatever grabbed it stuns it, and while it is stunned or grabbed the state machine
 * does not run. The tool is taken on trigger contact: the peasant is promoted and the tool goes
 * back to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Peasant : MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between two scene-wide searches for abandoned tools; the per-frame tool
    /// scanner is not throttled by it.
    /// </summary>
    public float globalScanInterval;
    /// <summary>
    /// Becomes true on the first collision after a stun, so the Ground animation trigger fires once
    /// per fall and not every frame.
    /// </summary>
    public bool _onGround;
    public bool _stunned;

    private Mover _mover;
    private Character _character;
    private Animator _animator;
    private Wallet _wallet;
    private Damageable _damageable;

    private Scanner _toolScanner;
    private Scanner _enemyScanner;

    /// <summary>
    /// Tool chosen by ShouldGrabTool and read by GrabTool on the next state entry; Flee clears it.
    /// </summary>
    private GameObject _target;
    private float _lastGlobalScan;
    private float _stunTimeout;

    private StateMachine _fsm;

    /// <summary>
    /// Animator parameter hashes, computed once so that triggers are not looked up by string each
    /// time.
    /// </summary>
    private int APBump = Animator.StringToHash("Bump");
    private int APGetUp = Animator.StringToHash("Get Up");
    private int APGround = Animator.StringToHash("Ground");

    public float walkSpeed = 0.6f;
    public float runSpeed = 1.4f;
    public float toolSpotRange = 4;
    public float fleeRange = 4;

    private void Awake()
    {
        _mover = Require.Component<Mover>(this);
        _character = Require.Component<Character>(this);
        _animator = Require.Component<Animator>(this);
        _wallet = Require.Component<Wallet>(this);
        _damageable = Require.Component<Damageable>(this);

        // Looks for objects on the Tools layer within toolSpotRange that carry one of the four
        // tool tags.
        _toolScanner = new Scanner(transform, LayerMask.GetMask("Tools"), toolSpotRange, 1f, 1f);
        _toolScanner.SetTags("Bow", "Shield", "Scythe", "Hammer");

        // Flee is checked from any state, because the source is null. GrabTool is checked only
        // from Idle, so a fleeing peasant never switches to a tool.
        _fsm = new StateMachine(State.Idle, this);
        _fsm.AddState(State.Idle, null, Idle, State.Idle);
        _fsm.AddState(State.GrabTool, null, GrabTool, State.Idle);
        _fsm.AddState(State.Flee, null, Flee, State.Idle);
        _fsm.AddTransition(null, ShouldFlee, State.Flee);
        _fsm.AddTransition(State.Idle, ShouldGrabTool, State.GrabTool);

        // Finds objects on the Enemies layer within fleeRange; ShouldFlee uses only the closest
        // one.
        _enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), fleeRange, 2f, 6f);
    }

    private void OnEnable()
    {
        // Pooled peasants are re-enabled, so each enable restarts in Idle and is counted again in
        // the stats; OnDisable undoes the count.
        _fsm.GoToState(State.Idle);
        Managers.stats.Increment(Stat.Peasants);
        // Resetting the timer here makes the first scene-wide tool search wait a full
        // globalScanInterval after spawning.
        _lastGlobalScan = Time.time;
        _character.OnReleased += HandleOnReleased;
    }

    private void OnDisable()
    {
        Managers.stats.Decrement(Stat.Peasants);
        _character.OnReleased -= HandleOnReleased;
    }

    private void HandleOnReleased()
    {
        Stun(10);
    }

    private void Update()
    {
        // When fewer than one second of stun is left, GetUp is re-triggered every frame until the
        // timer reaches zero. Only then are coin grabbing and damage restored.
        if (_stunned)
        {
            _stunTimeout -= Time.deltaTime;
            if (_stunTimeout < 1)
            {
                _animator.SetTrigger(APGetUp);
                if (_stunTimeout <= 0)
                {
                    _wallet.canGrabCoins = true;
                    _damageable.invulnerable = false;
                    _stunned = false;
                }
            }
        }
        // The state machine stays frozen while the peasant is stunned or held, so no state
        // coroutine moves it during that time.
        if (!_stunned && !_character.isGrabbed)
            _fsm.Update();
    }

    /// <summary>
    /// The stun lasts damageMultiplier plus 0.5 to 2 seconds; Stun(10) from a release gives 10.5 to
    /// 12 seconds. Movement is paused for the same length.
    /// </summary>
    public void Stun(int damageMultiplier)
    {
        _stunTimeout = damageMultiplier + UnityEngine.Random.Range(0.5f, 2);
        _mover.Pause(_stunTimeout);
        _damageable.invulnerable = true;
        _wallet.canGrabCoins = false;
        // Clears any GetUp trigger still pending from an earlier stun, so the new Bump animation
        // is not cut short at once.
        _animator.ResetTrigger(APGetUp);
        _animator.SetTrigger(APBump);
        _onGround = false;
        _stunned = true;
    }

    private IEnumerator Idle()
    {
        // With shops present the peasant walks to one chosen uniformly at random; with none it
        // picks a random x between the kingdom's left and right borders.
        var shops = Managers.kingdom.shops;
        float position;
        if (shops.Count > 0)
        {
            position = shops[UnityEngine.Random.Range(0, shops.Count)].transform.position.x;
        }
        else
        {
            position = UnityEngine.Random.Range(Managers.kingdom.border.left, Managers.kingdom.border.right);
        }
        _mover.SetGoal(position, walkSpeed);
        while (_mover.movingToGoal)
        {
            yield return null;
        }
        // After it arrives, the peasant lingers for 8 to 19 whole seconds, because the integer
        // overload of Random.Range excludes the upper bound.
        yield return new WaitForSeconds(UnityEngine.Random.Range(8, 20));
    }

    private bool ShouldGrabTool()
    {
        // The scene-wide search runs at most once per interval. If it finds nothing, the local
        // scanner's result overwrites _target.
        if (Time.time - _lastGlobalScan > globalScanInterval)
        {
            _lastGlobalScan = Time.time;
            if (ShouldGrabAbandonedTool())
                return true;
        }
        _target = _toolScanner.GetAny();
        // A scanned tool is rejected if it has already been picked up or if it is the crown.
        return _target != null && !_target.GetComponent<DroppableTool>().pickedUp && _target.tag != "Crown";
    }

    private bool ShouldGrabAbandonedTool()
    {
        // Abandoned tools are only sought in daytime. The first tool that is free, not the crown
        // and accepted by TryFriendlyClaim with 60f is taken.
        if (!Managers.kingdom.isDaytime)
            return false;
        var tools = FindObjectsOfType<DroppableTool>();
        foreach (var tool in tools)
        {
            if (!tool.pickedUp && tool.tag != "Crown" && tool.TryFriendlyClaim(gameObject, 60f))
            {
                _target = tool.gameObject;
                return true;
            }
        }
        return false;
    }

    private IEnumerator GrabTool()
    {
        var tool = _target.GetComponent<DroppableTool>();
        // Runs to the tool's object at runSpeed. The pickup itself happens in OnTriggerStay2D when
        // the colliders touch.
        _mover.SetGoal(_target, runSpeed, 0, Mover.OffsetMode.Distance);
        while (_mover.movingToGoal)
        {
            yield return null;
            // Stops chasing as soon as anything marks the tool as picked up, including another
            // peasant reaching it first.
            if (tool.pickedUp)
            {
                yield break;
            }
        }
    }

    private bool ShouldFlee()
    {
        var position = this.transform.position.x;
        // Strictly inside the border the peasant never flees; on the border or outside it, an
        // enemy can trigger fleeing.
        if (position > Managers.kingdom.border.left && position < Managers.kingdom.border.right)
            return false;
        var closest = _enemyScanner.GetClosest();
        if (closest != null)
        {
            var portal = closest.GetComponent<Portal>();
            // A portal counts as a threat only when it is open; any other enemy without a Portal
            // component always counts.
            if (portal == null || portal.state == Portal.State.Open)
                return true;
        }
        return false;
    }

    private IEnumerator Flee()
    {
        _target = null;
        // Direction points toward the campfire. At x = -30 with the campfire at 0, the direction
        // is +1. The run lasts 4 to 6 seconds before the machine leaves the state.
        _mover.SetSpeed(runSpeed, transform.position.x < Managers.kingdom.campfirePosition ? 1 : -1);
        yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 6f));
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!_onGround)
        {
            _onGround = true;
            _animator.SetTrigger(APGround);
            _animator.ResetTrigger(APBump);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // No pickup happens while stunned, grabbed or inactive.
        if (!_stunned && !_character.isGrabbed && gameObject.activeSelf)
        {
            var tool = other.GetComponent<DroppableTool>();
            if (tool != null && tool.enabled && !tool.pickedUp && tool.tag != "Crown")
            {
                // The tool is marked as picked up before promotion and despawn, so other peasants
                // touching it in the same frame, and any GrabTool chase, skip it.
                tool.pickedUp = true;
                _character.Promote(tool);
                Pool.Despawn(tool.gameObject);
            }
        }
    }

    /// <summary>
    /// Integer ids passed to the state machine.
    /// </summary>
    class State
    {
        public const int Idle = 0;
        public const int GrabTool = 1;
        public const int Stunned = 2;
        public const int Flee = 3;
    }
}
