/*
 * Builds a boat from child parts in stages. Each payment moves one available part to the stacked
 * list and spawns a loose droppable for it near the wharf. Workers then place stacked parts one at
 * a time, each after workPerPart finished work units, and once every part is built one more
 * payment launches the boat. A part is built when it is in neither the available nor the stacked
 * list. _looseParts maps each droppable back to its part so that picking one up returns the part.
 * Saves keep only list sizes, and ApplyData has to run before Start to skip the free parts.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Wharf : Payable, IPersistent
{
    [Header("Wharf")]
    public int workPerPart;

    public Boat boatPrefab;
    public Droppable boatPartPrefab;
    public AudioEmitter boatLaunchSound;
    public AudioEmitter partDropSound;

    [Header("Links")]
    public GameObject skeletonBase;

    /// <summary>
    /// Resolved in Awake; this is the Workable that gets added to and removed from the kingdom's
    /// work list.
    /// </summary>
    Workable _workable;
    /// <summary>
    /// Holds every part in child order. ApplyData relies on this order to rebuild state from saved
    /// counts.
    /// </summary>
    List<BoatPart> _allParts;
    /// <summary>
    /// Parts ready to be stacked. StackPart takes from the end, so parts leave in reverse child
    /// order.
    /// </summary>
    List<BoatPart> _availableParts;
    /// <summary>
    /// Parts waiting for workers. StackPart appends and PlacePart removes from the front, so parts
    /// are placed first in, first out.
    /// </summary>
    List<BoatPart> _stackedParts;
    /// <summary>
    /// Maps each spawned droppable to its part so that a pickup or a placement can find and
    /// unregister it.
    /// </summary>
    Dictionary<Droppable, BoatPart> _looseParts;

    bool _boatLaunched;
    /// <summary>
    /// Counts finished work units toward the current part. The count is shared by all workers on
    /// the wharf, not kept per worker.
    /// </summary>
    int _currentWork;
    /// <summary>
    /// Set only by ApplyData, and Start checks it to avoid granting free parts again on a loaded
    /// game.
    /// </summary>
    bool _wasLoaded;

    public override void Awake()
    {
        base.Awake();
        _workable = Require.Component<Workable>(this);
        _allParts = new List<BoatPart>();
        _availableParts = new List<BoatPart>();
        _stackedParts = new List<BoatPart>();
        _looseParts = new Dictionary<Droppable, BoatPart>();

        // Passing true also collects parts on inactive children, so parts that a save or launch
        // has hidden are still counted.
        BoatPart[] allParts = GetComponentsInChildren<BoatPart>(true);
        for (int i = 0; i < allParts.Length; i++)
        {
            allParts[i].SetState(BoatPart.State.Available);
            _allParts.Add(allParts[i]);
            _availableParts.Add(allParts[i]);
        }
    }

    public override void Start()
    {
        base.Start();
        var beach = FindObjectOfType<Beach>();
        // Mirrors the wharf toward the beach. A beach at x = 3 with the wharf at x = 10 gives
        // Sign(-7) = -1, which flips the wharf; the boat and part offsets later reuse this scale.
        transform.localScale = new Vector3(Mathf.Sign(beach.transform.position.x - transform.position.x), 1f, 1f);

        if (!_wasLoaded)
        {
            // Each free part is stacked exactly as a paid one would be, including its loose
            // droppable and the work registration.
            for (int i = 0; i < Managers.game.currentLevelConfig.freeBoatParts; ++i)
            {
                StackPart();
            }
        }
    }

    void OnDisable()
    {
        Managers.kingdom.RemoveWork(_workable);
    }

    public override bool CanPay()
    {
        // Payment is allowed in two cases: a part is left to stack, or every part is built (none
        // available and none stacked), which leads to a launch. While only stacked parts remain,
        // payment stays blocked until the workers place them.
        return base.CanPay() && !_boatLaunched && (_availableParts.Count > 0 || _stackedParts.Count == 0);
    }

    /// <summary>
    /// With 3 parts and no free ones, three payments stack all the parts. After the workers have
    /// placed them, a fourth payment launches the boat.
    /// </summary>
    public override void Pay()
    {
        if (_availableParts.Count > 0)
        {
            StackPart();
        }
        else if (_stackedParts.Count == 0)
        {
            LaunchBoat();
        }
    }

    public bool WorkAvailable()
    {
        return _stackedParts.Count > 0;
    }

    /// <summary>
    /// With workPerPart = 3, the first two finishes return true and keep the worker going. The
    /// third resets the count, places a part and returns false, which ends that worker's loop.
    /// </summary>
    public bool OnWorkFinish(Worker worker)
    {
        _currentWork++;
        if (_currentWork >= workPerPart)
        {
            _currentWork = 0;
            PlacePart();
            return false;
        }

        return true;
    }

    /// <summary>
    /// A loose part that someone picks up is no longer on the pile, so its part goes back to
    /// available and can be paid for again. The handler unsubscribes itself so that the droppable
    /// can be reused.
    /// </summary>
    void HandleOnPartPickedUp(Droppable loosePart)
    {
        // The indexer throws if the droppable is no longer mapped, so PlacePart unsubscribes
        // before it removes the mapping.
        BoatPart disappearingPart = _looseParts[loosePart];
        _looseParts.Remove(loosePart);
        _stackedParts.Remove(disappearingPart);
        _availableParts.Add(disappearingPart);
        disappearingPart.SetState(BoatPart.State.Available);
        loosePart.OnPickedUp -= HandleOnPartPickedUp;
    }

    void LaunchBoat()
    {
        // Setting this first makes CanPay false from now on, so the wharf cannot be paid again.
        _boatLaunched = true;

        var boat = Instantiate(boatPrefab);
        boat.transform.SetParent(transform.parent);
        boat.transform.position = skeletonBase.transform.position;
        // The boat copies the wharf's mirroring so that it faces the same way as the wharf.
        boat.transform.localScale = transform.localScale;

        boatLaunchSound.Play(transform.position);

        skeletonBase.SetActive(false);

        // The skeleton and every part are hidden, stacked ones included, because the launched boat
        // replaces them.
        foreach (var part in _allParts)
        {
            part.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs at least one available part. A new stack also restarts the shared work count toward
    /// the next placement.
    /// </summary>
    void StackPart()
    {
        _currentWork = 0;

        var part = _availableParts[_availableParts.Count - 1];
        _availableParts.RemoveAt(_availableParts.Count - 1);
        part.SetState(BoatPart.State.Stacked);

        var droppable = Pool.Spawn(boatPartPrefab);
        // PlacePart later reads part.loosePart and uses it as the _looseParts key, so it has to
        // refer to this droppable.
        part.CopyProperties(droppable);

        _stackedParts.Add(part);
        _looseParts.Add(droppable, part);
        droppable.OnPickedUp += HandleOnPartPickedUp;
        droppable.transform.SetParent(Managers.world.gameLayer);
        // The x offset follows the part's centroid mirrored by the wharf's facing, plus up to 0.2
        // of jitter. With centroid.x = 1.5 and scale -1 this gives about -1.5, and the part
        // appears 2 units above the wharf.
        Vector3 offset = new Vector3(part.centroid.x * transform.localScale.x + Random.Range(-0.2f, 0.2f), 2f, -0.01f);
        droppable.transform.position = transform.position + offset;
        // The integer overload of Random.Range excludes its maximum, so the tilt is between -45
        // and 44 degrees.
        droppable.transform.localRotation = Quaternion.Euler(0f, 0f, Random.Range(-45, 45));
        droppable.GetComponentInChildren<SpriteFX>().FadeInFromTransparent(0.2f);

        Managers.kingdom.AddWork(_workable);

        // The sound is delayed 0.35 s, apparently to match the part landing after the fade-in.
        StartCoroutine(PlayPartDropSound());
    }

    IEnumerator PlayPartDropSound()
    {
        yield return new WaitForSeconds(0.35f);
        partDropSound.Play(transform.position);
    }

    /// <summary>
    /// Takes the oldest stacked part. It unhooks and unmaps the droppable before tweening it into
    /// place, so a pickup during the 0.5 s tween can no longer return the part.
    /// </summary>
    void PlacePart()
    {
        var part = _stackedParts[0];
        _stackedParts.RemoveAt(0);
        var loosePart = part.loosePart;
        _looseParts.Remove(loosePart);
        loosePart.OnPickedUp -= HandleOnPartPickedUp;

        part.SetState(BoatPart.State.Built);
        // The target is the part's centroid converted to world space, and the droppable is
        // despawned only once the rotation tween completes.
        loosePart.transform.DOMove(part.transform.TransformPoint(part.centroid), 0.5f);
        loosePart.transform.DORotate(Vector3.zero, 0.5f).OnComplete(() =>
        {
            Pool.Despawn(loosePart.gameObject);
        });
        loosePart.fake = true;

        // Work is withdrawn only when the pile is empty. New stacks register it again.
        if (_stackedParts.Count == 0)
        {
            Managers.kingdom.RemoveWork(_workable);
        }
    }

    object IPersistent.RetrieveData()
    {
        // The built count is not stored, because it follows as all parts minus the available and
        // stacked counts.
        WharfData retData = new WharfData();
        retData.numStackedParts = _stackedParts.Count;
        retData.numAvailableParts = _availableParts.Count;
        retData.boatLaunched = _boatLaunched;
        return retData;
    }

    void IPersistent.ApplyData(object data)
    {
        _wasLoaded = true;
        WharfData wharfData = data as WharfData;
        _boatLaunched = wharfData.boatLaunched;

        if (_boatLaunched)
        {
            skeletonBase.SetActive(false);
            foreach (var part in _allParts)
            {
                part.gameObject.SetActive(false);
            }
        }
        else
        {
            // Walks from the last index down, so built parts leave _availableParts before
            // StackPart pops its end. With 5 parts, 2 available and 1 stacked, indices 4 and 3
            // become built, StackPart then takes index 2 (the last one left), and 0 and 1 stay
            // available.
            for (int i = _allParts.Count - 1; i >= 0; --i)
            {
                if (i >= (wharfData.numAvailableParts + wharfData.numStackedParts))
                {
                    _allParts[i].SetState(BoatPart.State.Built);
                    _availableParts.Remove(_allParts[i]);
                }
                else if (i >= wharfData.numAvailableParts)
                {
                    StackPart();
                }
            }
        }
    }
}
