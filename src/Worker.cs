/*
 * Drives a worker through a state machine with Idle, Work, Shelter, Flee and CheckForWork states.
 * Work is handed in through AssignWork and becomes the queued job; the Work coroutine runs to the
 * job, registers with it and repeats timed work units. It stops when the job ends, fills up or is
 * interrupted, then asks the kingdom to reassign work. Shelter sends the worker toward the kingdom
 * at night, and Flee runs toward the campfire side when an enemy is near outside the borders.
 * Enabling and disabling register the worker with the kingdom and the stats.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Worker : MonoBehaviour
{
    public static readonly int ASStand = Animator.StringToHash("Stand");
    public static readonly int APDone = Animator.StringToHash("Done");
    public static readonly int APHammer = Animator.StringToHash("Hammer");
    public static readonly int APPush = Animator.StringToHash("Push");

    public enum WorkAnimation
    {
        None,
        Hammer,
        Push,
    }

    public AudioEmitter buildingSound;

    public float walkSpeed = 0.65f;
    public float runSpeed = 1.4f;
    public float workTime = 1f;
    public float fleeRange = 4f;

    /// <summary>
    /// A queued but unstarted job does not make the worker unavailable; only a current job, fleeing
    /// or being inert does.
    /// </summary>
    public bool isAvailable { get { return _currentWork == null && _fsm.current != State.Flee && !_character.inert; } }
    /// <summary>
    /// A random value in [-1, 1) that jobs turn into a standing position. Work rerolls it every few
    /// units.
    /// </summary>
    public float workPositionOffset { get; private set; }

    Animator _animator;
    Mover _mover;
    Character _character;
    Rigidbody2D _rigidbody;
    Scanner _enemyScanner;

    Workable _currentWork;
    /// <summary>
    /// Set by AssignWork and cleared once Work takes the job or gives it up; Flee also clears it.
    /// </summary>
    Workable _queuedWork;

    StateMachine _fsm;

    /// <summary>
    /// The worker's resting z, including its random offset. It is restored after work, since a job
    /// with AdjustZ.Behind moves the worker behind it.
    /// </summary>
    float _originalZ;
    /// <summary>
    /// Counts down work units until the next reroll of workPositionOffset.
    /// </summary>
    int _numWorksBeforeMoving;

    class State
    {
        public const int Idle = 0;
        public const int Work = 1;
        public const int Shelter = 2;
        public const int Flee = 3;
        public const int CheckForWork = 4;
    }

    void Awake()
    {
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);
        _character = Require.Component<Character>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);

        _fsm = new StateMachine(State.Idle, this);
        _fsm.AddState(State.Idle, null, Idle, State.Shelter, true);
        _fsm.AddState(State.Work, null, Work, State.Idle, true);
        _fsm.AddState(State.Shelter, null, Shelter, State.Idle, true);
        _fsm.AddState(State.Flee, null, Flee, State.CheckForWork, true);
        _fsm.AddState(State.CheckForWork, CheckForWork, null, State.Idle, true);

        // This is the only transition registered with a null source state.
        _fsm.AddTransition(null, ShouldFlee, State.Flee, true);
        _fsm.AddTransition(State.Idle, ShouldWork, State.Work, true);
        _fsm.AddTransition(State.Shelter, ShouldWork, State.Work, true);
        _fsm.AddTransition(State.Idle, ShouldShelter, State.Shelter, true);

        _enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), fleeRange, 2f, 6);
        _originalZ = GetComponent<FixedTransform>().z + Random.Range(0f, GetComponent<FixedTransform>().randomOffsetRange);
    }

    void OnEnable()
    {
        // Resets all job state each time the worker is enabled, then registers the worker with the
        // kingdom.
        _currentWork = null;
        _queuedWork = null;
        _fsm.current = State.Idle;

        workPositionOffset = Random.value * 2f - 1f;
        Managers.kingdom.AddWorker(this);
        Managers.stats.Increment(Stat.Workers);
    }

    void OnDisable()
    {
        // Cancelling frees this worker's slot in the job's worker set.
        if (_currentWork != null)
        {
            _currentWork.CancelWork(this);
            _currentWork = null;
        }
        Managers.kingdom.RemoveWorker(this);
        Managers.stats.Decrement(Stat.Workers);
    }

    void Update()
    {
        // The state machine is paused while the worker is grabbed or inert.
        if (!_character.isGrabbed && !_character.inert)
        {
            _fsm.Update();
        }
    }

    public void Embark(Boat boat)
    {
        boat.numWorkers++;
        var position = boat.GetRandomDeckPosition();
        transform.SetParent(boat.body);
        transform.DOLocalMoveX(position.x, 0.5f);
        // The y move uses an InBack ease over 0.3 s while x takes 0.5 s, so the worker dips before
        // reaching the deck.
        transform.DOLocalMoveY(position.y, 0.3f).SetEase(Ease.InBack);
        transform.DOLocalMoveZ(position.z, 0.3f);
        _currentWork = null;
        _animator.Play(ASStand);
        // Becoming inert stops Update from running the state machine and makes isAvailable false.
        _character.BecomeInert();
    }

    public void AssignWork(Workable work)
    {
        // Replacing a queued job sends the state machine to Idle first; ShouldWork then moves it
        // to Work with the new job.
        if (_queuedWork != null)
        {
            _fsm.GoToState(State.Idle);
        }
        _queuedWork = work;
    }

    IEnumerator Idle()
    {
        yield return null;

        _currentWork = null;

        // The integer overload of Random.Range gives 1 to 3 short wanders of up to ±0.3, each
        // followed by a 2 s pause.
        int numIdles = Random.Range(1, 4);
        while (numIdles-- > 0)
        {
            _mover.SetGoal(transform.position.x + Random.Range(-0.3f, 0.3f), walkSpeed);
            while (_mover.movingToGoal)
            {
                yield return null;
            }
            yield return new WaitForSeconds(2f);
        }
    }

    bool ShouldWork()
    {
        return _queuedWork != null;
    }

    IEnumerator Work()
    {
        // An inactive job, such as a building hidden under its scaffolding, cannot be followed as
        // a GameObject, so a fixed x is computed. With lossyScale.x = -1 and an offset of 0.5, the
        // goal is 0.5 to the left of the job.
        if (_queuedWork.gameObject.activeInHierarchy)
        {
            _mover.SetGoal(_queuedWork.gameObject, runSpeed, _queuedWork.GetWorkOffset(this), Mover.OffsetMode.Formation);
        }
        else
        {
            float xOffset = _queuedWork.transform.lossyScale.x * _queuedWork.GetWorkOffset(this);
            _mover.SetGoal(_queuedWork.transform.position.x + xOffset, runSpeed);
        }

        while (_mover.movingToGoal)
        {
            yield return null;
            // The approach is dropped if the job was cleared or needs nobody. WorkersNeeded is 0
            // both when the job is full and when no work remains.
            if (_queuedWork == null || _queuedWork.WorkersNeeded() == 0)
            {
                _queuedWork = null;
                yield break;
            }
        }

        _currentWork = _queuedWork;
        _queuedWork = null;

        var pos = transform.position;
        // The worker's offset from the job, rounded to pixels, is used to pin it in place for
        // fixed-position jobs.
        float currentWorkPosition = Dejiggler.RoundToPixels(pos.x - _currentWork.transform.position.x);

        // FinishWork has removed this worker from the set, so WorkersNeeded counts only other
        // workers here. On a one-worker tree it is 1 again after each unit, and the loop
        // continues.
        while (_currentWork != null && _currentWork.WorkAvailable() && _currentWork.WorkersNeeded() > 0)
        {
            _numWorksBeforeMoving--;
            if (_numWorksBeforeMoving <= 0)
            {
                workPositionOffset = Random.value * 2f - 1f;
                // The integer overload gives 3 or 4 units before the next reroll, which shifts
                // where later approaches end.
                _numWorksBeforeMoving = Random.Range(3, 5);
            }

            _currentWork.StartWork(this);

            _animator.ResetTrigger(APDone);
            switch (_currentWork.GetWorkAnimation())
            {
                case WorkAnimation.Hammer:
                    _animator.SetTrigger(APHammer); break;
                case WorkAnimation.Push:
                    _animator.SetTrigger(APPush); break;
            }

            // A speed of 0 with a direction faces the worker toward the job without moving it.
            _mover.SetSpeed(0f, pos.x < _currentWork.transform.position.x ? 1 : -1);

            // A unit lasts at least workTime, or longer if the job sets a longer minimum.
            float timeToWork = Mathf.Max(workTime, _currentWork.GetMinWorkTime());
            bool interrupted = false;

            while (timeToWork > 0)
            {
                timeToWork -= Time.deltaTime;
                yield return null;

                // Losing the job ends work without calling FinishWork or CancelWork; being picked
                // up cancels it.
                if (_currentWork == null || _character.isGrabbed)
                {
                    if (_currentWork != null) _currentWork.CancelWork(this);
                    _currentWork = null;
                    interrupted = true;
                    break;
                }

                if (_currentWork.GetFixedWorkPosition())
                {
                    float workX = _currentWork.transform.position.x;

                    _rigidbody.velocity = Vector2.zero;
                    pos = transform.position;
                    pos.x = workX + currentWorkPosition;
                    pos.y = _currentWork.GetWorkHeight();

                    if (_currentWork.GetAdjustZ() == Workable.AdjustZ.Behind)
                    {
                        pos.z = _currentWork.transform.position.z + 0.01f;
                    }

                    transform.position = pos;
                }
            }

            if (interrupted)
            {
                break;
            }

            _animator.ResetTrigger(APPush);
            _animator.SetTrigger(APDone);

            // Finishing only while work remains keeps OnWorkFinish from running on a finished job;
            // otherwise the slot is freed with CancelWork.
            if (_currentWork.WorkAvailable())
            {
                bool moreWorkAvailable = _currentWork.FinishWork(this);
                if (!moreWorkAvailable)
                {
                    break;
                }
            }
            else
            {
                _currentWork.CancelWork(this);
                break;
            }
        }

        pos = transform.position;
        pos.z = _originalZ;
        transform.position = pos;

        _currentWork = null;

        // After any exit from the loop, the kingdom is asked to reassign work, which may give this
        // worker a new job.
        Managers.kingdom.ReassignWork();
    }

    bool ShouldShelter()
    {
        return !Managers.kingdom.isDaytime;
    }

    IEnumerator Shelter()
    {
        // Inside the borders the target is the worker's own x, so it only wanders up to ±3.
        float pos = transform.position.x;
        float closestShelterPos = pos;

        bool outsideBorder = false;
        if (pos < Managers.kingdom.border.left)
        {
            closestShelterPos = Managers.kingdom.border.left;
            outsideBorder = true;
        }
        else if (pos > Managers.kingdom.border.right)
        {
            closestShelterPos = Managers.kingdom.border.right;
            outsideBorder = true;
        }

        if (outsideBorder)
        {
            var farmhouses = FindObjectsOfType<Farmhouse>();
            // A level-2 farmhouse closer than the border edge replaces it. The first one found
            // wins, not necessarily the nearest.
            foreach (var farmhouse in farmhouses)
            {
                float x = farmhouse.transform.position.x;
                float prevDist = Mathf.Abs(closestShelterPos - pos);
                if (farmhouse.level == 2 && Mathf.Abs(pos - x) < prevDist)
                {
                    closestShelterPos = x;
                    break;
                }
            }
        }

        // The worker runs only at night and when more than 4 units away.
        bool shouldRun = !Managers.kingdom.isDaytime && Mathf.Abs(closestShelterPos - pos) > 4f;

        _mover.SetGoal(closestShelterPos + Random.Range(-3f, 3f), shouldRun ? runSpeed : walkSpeed);

        float elapsed = 0f;
        while (_mover.movingToGoal)
        {
            yield return null;
            elapsed += Time.deltaTime;
            // After 10 s still moving, the worker drops to walking speed.
            if (elapsed > 10f)
            {
                _mover.SetSpeed(walkSpeed);
            }
        }

        yield return new WaitForSeconds(Random.Range(5f, 8f));
    }

    bool ShouldFlee()
    {
        // A job that forbids fleeing keeps the worker from fleeing.
        if (_currentWork != null && !_currentWork.GetCanFlee())
        {
            return false;
        }

        float pos = transform.position.x;

        // Strictly inside the borders the worker never flees; enemies are scanned for only outside
        // them.
        if (pos > Managers.kingdom.border.left && pos < Managers.kingdom.border.right)
        {
            return false;
        }

        GameObject closest = _enemyScanner.GetClosest();

        if (closest != null)
        {
            return true;
        }

        return false;
    }

    IEnumerator Flee()
    {
        // Stops the work animation and frees the job slot before running.
        if (_currentWork != null)
        {
            _animator.ResetTrigger(APPush);
            _animator.SetTrigger(APDone);
            _currentWork.CancelWork(this);
            _currentWork = null;
        }

        _queuedWork = null;

        // Runs toward the campfire for 3 to 4 s, then walks for 2 s before the state machine moves
        // on.
        _mover.SetSpeed(runSpeed, transform.position.x < Managers.kingdom.campfirePosition ? 1 : -1);

        yield return new WaitForSeconds(Random.Range(3f, 4f));

        _mover.SetSpeed(walkSpeed);

        yield return new WaitForSeconds(2f);
    }

    void CheckForWork()
    {
        Managers.kingdom.ReassignWork();
    }

    /// <summary>
    /// Distance is truncated to an integer. For a job 12.7 away needing 3 workers with priority 5,
    /// the cost is 12 - 20 - 5 = -13, so fuller demand and higher priority both lower it.
    /// </summary>
    public int GetTaskCost(Workable workable, int workersNeeded)
    {
        int distance = (int)Mathf.Abs(workable.transform.position.x - transform.position.x);
        int workerCost = (workersNeeded - 1) * 10;
        int prioritizationFactor = workable.GetWorkPriority();
        return distance - workerCost - prioritizationFactor;
    }

    void OnAnimHammerHit()
    {
        buildingSound.Play(transform.position);
    }
}
