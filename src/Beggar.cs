/*
 * Drives a beggar through four coroutine states: idling, grabbing coins the player dropped,
 * ducking from enemies, and walking to a baker for bread. Update polls the state machine every
 * frame, and picking up a coin promotes the character to a peasant. While enabled, the beggar is
 * registered with the kingdom. It may also belong to a camp or a baker, and it leaves both on
 * disable. Only the settler flag and the baker link are saved across scenes.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

[System.Serializable]
class BeggarData
{
    /// <summary>
    /// Settlers never join a camp, because Idle checks !settler before looking for one.
    /// </summary>
    public bool settler;
    public PersistentObjectLink baker;
}

public class Beggar : MonoBehaviour, IPersistent
{
    public class State
    {
        public const int Idle = 0;
        public const int GrabCoin = 1;
        public const int Duck = 2;
        public const int GoToBaker = 3;
    }
    StateMachine _fsm;

    public bool settler;
    public BeggarCamp camp { get; set; }
    public float walkSpeed = 0.3f;
    public float runSpeed = 0.95f;
    public float coinSpotRange = 10f;
    public float timeToCamp = 50f;
    public float enemyScanInterval = 1f;

    Wallet _wallet;
    Character _character;
    Animator _animator;
    Mover _mover;
    Scanner _coinScanner;
    Scanner _enemyScanner;
    Coin _targetCoin;
    float _idleStarted;
    bool _ducking;

    /// <summary>
    /// True while a baker is assigned, either by ComeToBaker or by restored data, until GoToBaker
    /// finishes and clears it.
    /// </summary>
    public bool goingToBaker { get { return _baker != null; } }
    Baker _baker;

    // animation parameters
    static readonly int APStunned = Animator.StringToHash("Stunned");
    static readonly int APEat = Animator.StringToHash("Eat");

    void Awake()
    {
        _wallet = Require.Component<Wallet>(this);
        _character = Require.Component<Character>(this);
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);

        _fsm = new StateMachine(State.Idle, this);

        _fsm.AddState(State.Idle       , null, Idle, State.Idle);
        _fsm.AddState(State.GrabCoin   , null, GrabCoin, State.Idle);
        _fsm.AddState(State.Duck       , null, Duck, State.Idle);
        _fsm.AddState(State.GoToBaker  , null, GoToBaker, State.Idle);

        _fsm.AddTransition(State.GoToBaker, ShouldGrabCoin, State.GrabCoin);
        
        _fsm.AddTransition(State.Idle      , ShouldGrabCoin , State.GrabCoin         );
        _fsm.AddTransition(null            , ShouldDuck     , State.Duck             );
        _fsm.AddTransition(State.Idle      , ShouldGoToBaker, State.GoToBaker, false );

        // The coin scanner reads coinSpotRange here in Awake, so later changes to the field don't
        // reach it. The enemy scanner takes a fixed 5 in the same argument position.
        _coinScanner = new Scanner(transform, LayerMask.GetMask("Coins"), coinSpotRange, 1.5f, 1f);
        _enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), 5f, 1f, 1f);
    }

    void OnEnable()
    {
        // Each enable starts from Idle and restarts the camp timer, so a beggar spawned again from
        // the pool begins fresh.
        _fsm.GoToState(State.Idle);

        _wallet.OnPickupCoin += HandleOnPickupPlayerCoin;

        _idleStarted = Time.time;

        Managers.stats.Increment(Stat.Beggars);
        Managers.kingdom.AddBeggar(this);
    }
    
    void OnDisable()
    {
        Managers.kingdom.RemoveBeggar(this);

        _wallet.OnPickupCoin -= HandleOnPickupPlayerCoin;

        if (camp != null)
        {
            camp.RemoveBeggar(this);
            camp = null;
        }
    
        if (_baker != null)
        {
            _baker.RemoveBeggar(this);
            _baker = null;
        }

        Managers.stats.Decrement(Stat.Beggars);
    }

    void Update ()
    {
        _fsm.Update(); 
    }

    IEnumerator Idle()
    {
        yield return new WaitForSeconds(0.3f);
		
        if (camp == null)
        {
            // Example: with timeToCamp 50, a non-settler that has gone more than 50 s since
            // OnEnable or its last baker visit joins the closest camp. If none exists it tries
            // again on a later idle cycle. _idleStarted is not reset per cycle, so the clock runs
            // across cycles.
            if (Time.time - _idleStarted > timeToCamp && !settler)
            {
                camp = Managers.kingdom.GetClosestBeggarCamp(transform.position.x);
                if (camp != null)
                {
                    camp.AddBeggar(this);
                }
            }

            // Without a camp the beggar shuffles within ±0.5 of where it stands. Camp members roam
            // ±4 around the camp.
            _mover.SetGoal(transform.position.x + Random.Range(-0.5f, 0.5f), walkSpeed);
        }
        else
        {
            _mover.SetGoal(camp.transform.position.x + Random.Range(-4f, 4f), walkSpeed);
        }

        while (_mover.movingToGoal)
        {
            yield return null;
        }

        yield return new WaitForSeconds(8f);
    }

    bool ShouldGrabCoin()
    {
        // Cleared first, so a scan that finds nothing returns false instead of keeping a stale
        // coin. GrabCoin relies on the coin chosen here.
        _targetCoin = null;

        GameObject[] coins;
        int numCoins = _coinScanner.GetAll(out coins);
        for (int i = 0; i < numCoins; i++)
        {
            var coin = coins[i].GetComponent<Coin>();
            // A coin counts only if the player dropped it and this beggar wins the friendly claim.
            // The first coin that qualifies is taken.
            if (coin.droppedByPlayer && coin.TryFriendlyClaim(gameObject, 5f))
            {
                _targetCoin = coin;
                break;
            }
        }

        return _targetCoin != null;
    }

    IEnumerator GrabCoin()
    {
        _targetCoin.friendlyClaimer = gameObject;

        _mover.SetGoal(_targetCoin.transform.position.x, runSpeed);

        while (_mover.movingToGoal)
        {
            yield return null;
        }
    }

    bool ShouldDuck()
    {
        // _ducking stops ShouldDuck from firing again while the beggar is already ducking.
        return !_ducking && SeesEnemy();
    }

    bool SeesEnemy()
    {
        var enemy = _enemyScanner.GetAny();
        // Objects tagged EnemySpawn sit on the Enemies layer but don't make the beggar duck.
        return enemy != null && enemy.tag != "EnemySpawn";
    }

    IEnumerator Duck()
    {
        _mover.Stop();

        _ducking = true;
        _animator.SetBool(APStunned, true);

        // The beggar stays stunned, re-checking every enemyScanInterval seconds (1 s by default),
        // until no enemy is seen.
        while (SeesEnemy())
        {
            yield return new WaitForSeconds(enemyScanInterval);
        }

        _ducking = false;
        _animator.SetBool(APStunned, false);
    }

    bool ShouldGoToBaker()
    {
        return _baker != null;
    }

    IEnumerator GoToBaker()
    {
        // First approaches the baker to a distance offset of 7, then moves to the bread spot the
        // baker gives for this beggar.
        _mover.SetGoal(_baker.gameObject, runSpeed, 7f, Mover.OffsetMode.Distance);

        while (_mover.movingToGoal)
        {
            yield return null;
        }

        _mover.SetGoal(_baker.GetBreadPosition(this), runSpeed);

        while (_mover.movingToGoal)
        {
            yield return null;
        }

        // The eat animation and its 4 s pause happen only if the baker hands over bread.
        if (_baker.TryEatBread(this))
        {
            _animator.SetTrigger(APEat);

            yield return new WaitForSeconds(4f);
        }

        // Clearing _baker makes ShouldGoToBaker and goingToBaker false even when no bread was
        // eaten.
        _baker = null;

        _mover.SetGoal(transform.position.x + Random.Range(-4f, 4f), walkSpeed);

        // After a 40 s wander the idle timer restarts, so the camp countdown is measured from the
        // end of the visit.
        yield return new WaitForSeconds(40f);

        _idleStarted = Time.time;
    }

    void HandleOnPickupPlayerCoin()
    {
        Managers.stats.Increment(Stat.CoinsSpent);

        _character.Promote("Peasant");
    }

    public void ComeToBaker(Baker baker)
    {
        // Leaves any camp first, so the beggar is never held by a camp and a baker at once.
        if (camp != null)
        {
            camp.RemoveBeggar(this);
            camp = null;
        }

        _baker = baker;
    }

    // saving and restoring beggars who are going to the baker
    // so that we can retrieve the references when the new scene is loaded
    object IPersistent.RetrieveData()
    {
        var data = new BeggarData();
        data.settler = settler;
        // A link is built even when _baker is null. ApplyData then resolves it to no baker.
        data.baker = new PersistentObjectLink(_baker);

        return data;
    }
    
    void IPersistent.ApplyData(object data)
    {
        var beggarData = (BeggarData)data;
        settler = beggarData.settler;
        _baker = beggarData.baker.GetComponent<Baker>();
        if (_baker != null)
        {
            // Re-registers with the restored baker, which pairs with the RemoveBeggar call in
            // OnDisable.
            _baker.AddBeggar(this);
        }

        _idleStarted = Time.time;
    }
}
