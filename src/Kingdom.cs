/*
 * Keeps the kingdom's registered units, buildings, portals, walls and open work in hash sets that
 * other objects fill through the Add and Remove methods. From these it derives each side's border,
 * outermost walls, nearest portal and nearest forest edge, all measured from the campfire's x.
 * Update ticks two border timers and follows the director's clock, firing day-start and day-end
 * events and switching the safe state. Becoming safe reassigns farms, and becoming unsafe recalls
 * archers to guard slots and splits the rest between the two sides. Workers and farmers are
 * matched to jobs through a JobAssigner cost matrix, and OnLevelLoaded relies on the sets and
 * Sided containers that Init creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Kingdom : Manager, IPersistent
{
    [Header("Sounds")]
    public AudioEmitter waveDefeatedSound;
    
    [Header("Prefabs")]
    public PayableBorder borderPrefab;

    // events
    public event Action OnDayStart;
    public event Action OnDayEnd;
    public event Action OnBecameSafe;
    public event Action OnStatueCharged;
    public event Action OnCoatOfArmsChanged;

    [Header("Settings")]
    [TimeOfDay]
    public float dayStart = 6.0f;
    [TimeOfDay]
    public float dayEnd = 20.0f;
    public float minKingdomExtents = 4.0f; // Make sure there is at least this many units of space at each side of the campfire
    public int minFreeArchers = 1; // when fetching multiple archers for a job, leave at least this many archers behind
    public float workPortalDistance = 6.0f; // when assigning work, ignore work that's too close to a map edge

    [Header("Internal / Runtime")]
    public Player player;
    public Crown droppedCrown;
    // --
    public float campfirePosition;
    /// <summary>
    /// X position of the kingdom's edge on each side: the outermost wall inside the closest portal,
    /// or a fallback offset from the castle or player.
    /// </summary>
    public Sided<float> border;
    /// <summary>
    /// Outermost wall on each side that still lies inside that side's closest portal, or null when
    /// there is none.
    /// </summary>
    public Sided<GameObject> outerWall;
    public Sided<GameObject> intactWall;
    public Sided<PayableBorder> borderBanner;
    /// <summary>
    /// X of the nearest forest edge facing the campfire on each side; it falls back to the world
    /// bounds when no forest lies on that side.
    /// </summary>
    public Sided<float> closestForest;
    public Sided<Portal> closestPortal;
    public Boat boat;

    [Header("Unlocks")]
    public bool stoneBuildingUnlocked;
    public bool archerStatueCharged;
    public bool workerStatueCharged;
    public bool knightStatueCharged;
    public bool farmerStatueCharged;

    public bool castleBuilt { get; private set; }
    public Castle castle { get; private set; }
    public bool isDaytime { get; private set; }
    public bool isSafe { get; private set; }
    /// <summary>
    /// Returns a fresh copy on every access, so callers can change the list without touching the
    /// registered set, at the cost of one allocation per call.
    /// </summary>
    public List<PayableShop> shops { get { return new List<PayableShop>(_shops); } }
    /// <summary>
    /// Unlike shops, this hands out the live set, so changes made by a caller alter the kingdom's
    /// own knight set.
    /// </summary>
    public ICollection<Knight> knights { get { return _knights; } }
    /// <summary>
    /// Starts at 1 and is set to the director's currentDay + 1 at each daybreak.
    /// </summary>
    public int day { get; private set; }
    public CoatOfArms coatOfArms
    {
        get { return _coatOfArms; }
        // Replacing the whole coat of arms fires OnCoatOfArmsChanged; RandomizeCoatOfArms changes
        // the existing object in place and fires the same event.
        set
        {
            _coatOfArms = value;
            OnCoatOfArmsChanged?.Invoke();
        }
    }

    // --
    private ICollection<Archer> _archers;
    private ICollection<Knight> _knights;
    private ICollection<Worker> _workers;
    private ICollection<Farmer> _farmers;
    private ICollection<Beggar> _beggars;
    private ICollection<PayableShop> _shops;
    private ICollection<Wall> _walls;
    private ICollection<GuardSlot> _guardSlots;
    private ICollection<Farmland> _farmlands;
    private ICollection<Workable> _availableWork;
    private ICollection<Portal> _portals;
    private ICollection<BeggarCamp> _beggarCamps;

    // --
    private List<Worker> _availableWorkersCache;
    private List<Archer> _availableArchersCache;
    private List<Farmer> _availableFarmersCache;
    private List<Farmland> _availableFarmlandCache;
    private List<WorkJob> _workJobs;
    private JobAssigner _jobAssigner;
    /// <summary>
    /// Countdown timers ticked in Update: a value above zero means an action is still pending.
    /// </summary>
    private float _moveBordersDelay;
    private float _calculateBordersDelay;
    private CoatOfArms _coatOfArms;

    /// <summary>
    /// One slot of one work site: a site that needs n workers adds n slots, and workersNeeded feeds
    /// the worker's cost function.
    /// </summary>
    private struct WorkJob
    {
        public Workable workable;
        public int workersNeeded;
        public WorkJob(Workable workable, int workersNeeded) { this.workable = workable; this.workersNeeded = workersNeeded; }
    }

    // NON STATIC

    public override void Init()
    {
        _jobAssigner = new JobAssigner();
        ResetLists();

        border = new Sided<float>();
        outerWall = new Sided<GameObject>();
        intactWall = new Sided<GameObject>();
        borderBanner = new Sided<PayableBorder>();
        closestForest = new Sided<float>();
        closestPortal = new Sided<Portal>();
        _availableWorkersCache = new List<Worker>();
        _availableArchersCache = new List<Archer>();
        _availableFarmersCache = new List<Farmer>();
        _availableFarmlandCache = new List<Farmland>();
        _workJobs = new List<WorkJob>();
        _coatOfArms = new CoatOfArms();
        RandomizeCoatOfArms();

        // Subscribes to a static event; OnDestroy removes the handler, so the static event keeps
        // no reference to a destroyed kingdom.
        Forest.OnForestSizeChanged += HandleOnForestSizeChanged;

        day = 1;
    }

    /// <summary>
    /// Replaces every registry with an empty set, while borders, caches and the coat of arms keep
    /// their values.
    /// </summary>
    public void ResetLists()
    {
        _portals = new HashSet<Portal>();
        _shops = new HashSet<PayableShop>();
        _workers = new HashSet<Worker>();
        _archers = new HashSet<Archer>();
        _knights = new HashSet<Knight>();
        _farmers = new HashSet<Farmer>();
        _beggars = new HashSet<Beggar>();
        _walls = new HashSet<Wall>();
        _farmlands = new HashSet<Farmland>();
        _availableWork = new HashSet<Workable>();
        _beggarCamps = new HashSet<BeggarCamp>();
        _guardSlots = new HashSet<GuardSlot>();
    }

    public override void OnLevelLoaded()
    {
        player = Require.Component<Player>(Require.UniqueGameObjectWithTag("Player"));
        GameObject campfire = Require.UniqueGameObjectWithTag("Campfire");
        // Every side test and border offset below is measured from this x.
        campfirePosition = campfire.transform.localPosition.x;
        // find borders and other stuff
        CalculateBordersNow();
        CalculateForestEdges();

        // day starting or not?
        isDaytime = Managers.director.currentTime > dayStart && Managers.director.currentTime < dayEnd;
        // Example: at a daytime load with currentDay 0 this gives day 1, and at a night load with
        // currentDay 3 it gives 3; Max keeps a night load on day 0 at 1.
        day = Mathf.Max(1, isDaytime ? Managers.director.currentDay + 1 : Managers.director.currentDay);
        Managers.stats.SetStat(Stat.Day, day);

        // Dropped crown
        if (droppedCrown != null)
        {
           Camera.main.GetComponent<MainCamera>().SetTarget(this.droppedCrown.gameObject, snap: false, useLead: false);
        }

        // A daytime load with no danger becomes safe at once.
        CheckBecomeSafe();
    }
    
    public void SpawnStartingCoins()
    {
        const float STARTING_COINS_FROM_CAMPFIRE = 4.0f;
        // With the campfire at x 10 the coins land between x -2 and x 6, all to the left of the
        // campfire.
        float positionLeft = campfirePosition - (STARTING_COINS_FROM_CAMPFIRE + 8.0f);
        float positionRight = campfirePosition - STARTING_COINS_FROM_CAMPFIRE;

        for (int i = 0; i < Managers.game.currentLevelConfig.startingCoins; i++)
        {
            float targetX = UnityEngine.Random.Range(positionLeft, positionRight);
            Vector3 targetPos = new Vector3(targetX, 1f, 1f);
            // Coins come from the pool, not from Instantiate, and are placed under the game layer.
            Droppable startingCoin = Pool.Spawn(Managers.holder.coinPrefab);
            startingCoin.transform.position = targetPos;
            startingCoin.transform.parent = Managers.world.gameLayer;
        }
    }

    public void RandomizeCoatOfArms()
    {
        _coatOfArms.Randomize();
        OnCoatOfArmsChanged?.Invoke();
    }

    private void Update()
    {
        // adjust kingdom borders
        if (_moveBordersDelay > 0.0f)
        {
            _moveBordersDelay -= Time.deltaTime;
            if (_moveBordersDelay <= 0.0f)
            {
                MoveBorders();
            }
        }
        // Debounced: CalculateBorders only starts this 0.1-second timer when none is running, so
        // several wall changes close together lead to a single recalculation.
        if (_calculateBordersDelay > 0.0f)
        {
            _calculateBordersDelay -= Time.deltaTime;
            if (_calculateBordersDelay <= 0.0f)
            {
                CalculateBordersNow();
            }
        }

        // day/night
        if (Managers.director.currentTime > dayStart && Managers.director.currentTime < dayEnd)
        {
            // day
            if (!isDaytime)
            {
                isDaytime = true;
                day = Managers.director.currentDay + 1;
                // The day counter is not shown on the first day, when currentDay is 0.
                if (Managers.director.currentDay > 0)
                {
                    Managers.game.interfaceOverlay.ShowDayCounter(Managers.director.currentDay + 1);
                }
                // This runs before OnDayStart, so handlers of that event already see isSafe
                // updated when no enemies are dangerous.
                CheckBecomeSafe();
                OnDayStart?.Invoke();
                Managers.stats.SetStat(Stat.Day, day);
            }
        }
        else
        {
            // night
            if (isDaytime)
            {
                isDaytime = false;
                // Goes unsafe before OnDayEnd fires, which recalls archers at dusk.
                BecomeUnsafe();
                OnDayEnd?.Invoke();
            }
        }
    }

    public void CheckBecomeSafe()
    {
        // All three conditions are needed; when danger remains, nothing happens here and another
        // call must check again later.
        if (isDaytime && !isSafe && !Managers.enemies.isDangerous)
        {
            BecomeSafe();
        }
    }


    /// <summary>
    /// Waits one second and then plays at the player's position as it is at that later moment.
    /// </summary>
    System.Collections.IEnumerator PlayWaveDefeatedSound()
    {
        yield return new UnityEngine.WaitForSeconds(1f);
        waveDefeatedSound.Play(player.transform.position);
    }


    void BecomeSafe()
    {
        // The guard keeps the sound, the farm reassignment and OnBecameSafe to once per safe
        // period.
        if(!isSafe)
        {
            isSafe = true;
            // The first day, when currentDay is 0, gets no wave-defeated sound.
            if (Managers.director.currentDay > 0)
            {
                StartCoroutine(PlayWaveDefeatedSound());
            }
            ReassignFarms(); // farmers harvest their crops

            OnBecameSafe?.Invoke();
        }
    }

    public void BecomeUnsafe()
    {
        // Unlike BecomeSafe this has no guard and fires no event, so every call recalls archers
        // again.
        isSafe = false;
        
        // Release archers back to the stronghold
        ICollection<GuardSlot> slots = new List<GuardSlot>(_guardSlots);
        foreach(GuardSlot slot in slots) {
            // Asks for one archer per slot, within the minFreeArchers limit; the archers still
            // available afterwards are split left and right.
            FetchArchersForJob(slot.gameObject, 1);
        }
        DistributeFreeArchers();
    }

    public void CastleBuilt(Castle castle)
    {
        // From now on the fallback border is taken from the campfire, not from the player, and
        // border banners may appear.
        castleBuilt = true;
        this.castle = castle;
        // Recalculates at once instead of waiting for the debounce timer.
        CalculateBordersNow();
    }

    public void AddGuardSlot(GuardSlot slot) {
        _guardSlots.Add(slot);
        // A new slot pulls in the nearest available archer straight away, if more than
        // minFreeArchers are available.
        FetchArchersForJob(slot.gameObject, 1);
    }

    public void RemoveGuardSlot(GuardSlot slot) {
        // Removing a slot does not release the archer who was assigned to it.
        _guardSlots.Remove(slot);
    }

    private void FindPortals()
    {
        // Full scene scan that replaces the registered set; it only runs when the set is empty at
        // lookup time.
        _portals = new HashSet<Portal>(FindObjectsOfType<Portal>());
        FindClosestPortals();
    }

    public void AddPortal(Portal spawner)
    {
        _portals.Add(spawner);
        FindClosestPortals();
    }

    public void RemovePortal(Portal spawner)
    {
        // The closest portals are only recomputed when the portal was actually in the set.
        if (_portals.Remove(spawner))
        {
            FindClosestPortals();
        }
    }

    private void FindClosestPortals()
    {
        // On each side the result can be null, and the border and work-reach code treats null as
        // having no limit there.
        closestPortal.left = Util.FindClosestObjectOnSide<Portal>(campfirePosition, _portals, (int)Side.Left);
        closestPortal.right = Util.FindClosestObjectOnSide<Portal>(campfirePosition, _portals, (int)Side.Right);
    }

    public void AddArcher(Archer archer)
    {
        _archers.Add(archer);
    }

    public void RemoveArcher(Archer archer)
    {
        _archers.Remove(archer);
    }

    public void AddKnight(Knight knight)
    {
        _knights.Add(knight);
    }

    public void RemoveKnight(Knight knight)
    {
        _knights.Remove(knight);
    }

    public void AddWorker(Worker worker)
    {
        _workers.Add(worker);
        ReassignWork();
    }

    public void RemoveWorker(Worker worker)
    {
        _workers.Remove(worker);
    }

    public void AddFarmer(Farmer farmer)
    {
        _farmers.Add(farmer);
        ReassignFarms();
    }

    public void RemoveFarmer(Farmer farmer)
    {
        _farmers.Remove(farmer);
    }

    public void AddBeggar(Beggar beggar)
    {
        _beggars.Add(beggar);
    }

    public void RemoveBeggar(Beggar beggar)
    {
        _beggars.Remove(beggar);
    }

    public void AddShop(PayableShop shop)
    {
        _shops.Add(shop);
    }

    public void RemoveShop(PayableShop shop)
    {
        _shops.Remove(shop);
    }
    
    public void AddWall(Wall wall)
    {
        _walls.Add(wall);
        CalculateBorders();
    }

    public void RemoveWall(Wall wall)
    {
        _walls.Remove(wall);
        CalculateBorders();
    }

    public void AddBeggarCamp(BeggarCamp camp)
    {
        _beggarCamps.Add(camp);
    }

    public void RemoveBeggarCamp(BeggarCamp camp)
    {
        _beggarCamps.Remove(camp);
    }

    public BeggarCamp GetClosestBeggarCamp(float position)
    {
        return Util.FindClosestObject(position, _beggarCamps);
    }

    public Beggar GetClosestNonBakerBeggar(float position)
    {
        // Linear scan that skips beggars heading to the baker; on equal distance the first one
        // found wins, and it returns null when none qualify.
        float minDist = float.PositiveInfinity;
        Beggar closest = null;

        foreach (Beggar beggar in _beggars)
        {
            if (beggar.goingToBaker)
            {
                continue;
            }

            float dist = Mathf.Abs(beggar.transform.position.x - position);
            if (dist < minDist)
            {
                closest = beggar;
                minDist = dist;
            }
        }

        return closest;
    }

    public void AddWork(Workable work)
    {
        // Adding work starts a full reassignment; RemoveWork does not, so workers already sent
        // there stay assigned.
        _availableWork.Add(work);
        ReassignWork();
    }

    public void RemoveWork(Workable work)
    {
        _availableWork.Remove(work);
    }

    public void AddFarmland(Farmland farmland)
    {
        _farmlands.Add(farmland);
        // Both adding and removing farmland rebalance every farmer across the farmable plots.
        ReassignFarms();
    }

    public void RemoveFarmland(Farmland farmland)
    {
        _farmlands.Remove(farmland);
        ReassignFarms();
    }

    private void HandleOnForestSizeChanged()
    {
        // Outside the Playing state, forest size changes leave the forest edges as they are.
        if (Managers.game.state == Game.State.Playing)
        {
            CalculateForestEdges();
        }
    }

    public Portal ClosestSpawner(Side side, bool checkOtherSideIfNoneFound = false)
    {
        int sideInt = (int)side;

        // If the set is empty, the scene is scanned again, which also refreshes closestPortal.
        if (_portals.Count == 0)
        {
            FindPortals();
        }

        Portal closest = Util.FindClosestObjectOnSide(campfirePosition, _portals, sideInt);

        // If there's no close campsite on this side, look on the other side of the campfire for trouble
        if(closest == null && checkOtherSideIfNoneFound)
        {
            // Multiplying by -1 mirrors the side; if no portal exists there either, the result is
            // still null.
            sideInt *= -1;
            closest = Util.FindClosestObjectOnSide(campfirePosition, _portals, sideInt);
        }

        return closest;
    }

    public Portal ClosestSpawnerOnSameSideOfCampfire(Transform target)
    {
        if (_portals.Count == 0)
        {
            FindPortals();
        }

        float targetPos = target.position.x;

        // Picks among portals on the same side of the campfire as the target, by the target's x.
        return Util.FindClosestObjectOnSameSide(targetPos, _portals, campfirePosition);
    }

    public int NumKnightsOnSide(Side side)
    {
        int count = 0;

        foreach(Knight knight in _knights)
        {
            if(knight.side == side)
            {
                count += 1;
            }
        }

        return count;
    }

    public void SetCharged(Statue.Deity deity, bool value)
    {
        switch (deity)
        {
            case Statue.Deity.Archer:
                archerStatueCharged = value;
                break;
            case Statue.Deity.Worker:
                workerStatueCharged = value;
                break;
            case Statue.Deity.Knight:
                knightStatueCharged = value;
                break;
            case Statue.Deity.Farmer:
                farmerStatueCharged = value;
                break;
        }

        // Only charging fires OnStatueCharged, and uncharging is silent; a deity not listed sets
        // no flag but still fires the event when value is true.
        if (value)
        {
            OnStatueCharged?.Invoke();
        }
    }

    #region borders

    public void CalculateBorders()
    {
        if (_calculateBordersDelay <= 0.0f)
        {
            _calculateBordersDelay = 0.1f;
        }
    }

    private void CalculateBordersNow()
    {
        CalculateBorderOnSide(Side.Left);
        CalculateBorderOnSide(Side.Right);
    }

    /// <summary>
    /// Example: campfire at 0, right-side walls at 10 and 20, closest right portal at 15, so the
    /// wall at 20 is skipped, outerWall is the one at 10 and the border is 10.
    /// </summary>
    private void CalculateBorderOnSide(Side side)
    {
        // Cleared first so that walls which were removed or are now out of range no longer count.
        outerWall[side] = null;
        intactWall[side] = null;

        foreach (Wall wall in _walls)
        {
            float wallPosition = wall.transform.position.x;
            // if wall is on side of campfire
            if (Util.OnSideOf(wallPosition, side, campfirePosition))
            {
                // if wall is not past portals on both sides
                if (closestPortal[side] == null || Util.OnSideOf(closestPortal[side].transform.position.x, side, wallPosition))
                {
                    // if wall beyond any other wall found so far
                    if (outerWall[side] == null || Util.OnSideOf(wallPosition, side, outerWall[side].transform.position.x))
                    {
                        outerWall[side] = wall.gameObject;
                    }
                    // if wall and is intact and beyond any other intact wall found so far
                    if (wall.isIntact && (intactWall[side] == null || Util.OnSideOf(wallPosition, side, intactWall[side].transform.position.x)))
                    {
                        intactWall[side] = wall.gameObject;
                    }
                }
            }
        }

        // if no walls found for kingdom on this side...
        if (outerWall[side] == null)
        {
            // ...use castle position if built; otherwise, use arbitrary position (taken from player position)
            if (castleBuilt)
            {
                // Offsets minKingdomExtents outward using the side's integer value as the sign, so
                // with the campfire at 0 and extents 4 the border sits 4 units out on that side.
                border[side] = campfirePosition + (int)side * minKingdomExtents;
            }
            else
            {
                border[side] = player.transform.position.x + (int)side * minKingdomExtents;
            }
        }
        else
        {
            border[side] = outerWall[side].transform.position.x;
        }

        // Each recalculation restarts this timer, which postpones the banner move.
        _moveBordersDelay = 5.0f;
    }

    private void MoveBorders()
    {
        MoveBorderOnSide(Side.Left);
        MoveBorderOnSide(Side.Right);
    }

    private void MoveBorderOnSide(Side side)
    {
        // only show borders if on this side of castle
        if (castleBuilt && Util.OnSideOf(border[side], side, campfirePosition + (int)side * borderPrefab.minCampfireDistance))
        {
            if (borderBanner[side] == null)
            {
                borderBanner[side] = Instantiate(borderPrefab);
                borderBanner[side].transform.SetParent(Managers.world.gameLayer);
            }
            // The banner stands distanceFromWall further out than the border.
            borderBanner[side].Move(border[side] + (int)side * borderPrefab.distanceFromWall);
        }
        else if (borderBanner[side] != null)
        {
            // The reference is not cleared, but Unity objects compare equal to null once
            // destroyed, so a later move makes a new banner.
            Destroy(borderBanner[side].gameObject);
        }
    }

    #endregion

    #region forest

    private void CalculateForestEdges()
    {
        List<Forest> forests = Managers.world.forests;
        closestForest.left = Managers.world.worldBounds.left;
        closestForest.right = Managers.world.worldBounds.right;

        foreach (Forest forest in forests)
        {
            Rect rect = forest.GetRegion();
            // The else-if means a forest counts for one side at most, and a forest that spans the
            // campfire counts for neither; with the campfire at 0 and forests over [-30,-10] and
            // [-50,-40], left becomes -10.
            if (rect.xMax < campfirePosition && rect.xMax > closestForest.left)
            {
                closestForest.left = rect.xMax;
            }
            else if (rect.xMin > campfirePosition && rect.xMin < closestForest.right)
            {
                closestForest.right = rect.xMin;
            }
        }

        if (Managers.game.state == Game.State.Playing)
        {
            // Cleared land is the rounded width between the two forest edges.
            Managers.stats.SetStat(Stat.ClearedLand, Mathf.RoundToInt(closestForest.right - closestForest.left));
        }
    }

    #endregion

    #region farms & stuff

    public void ReassignWork()
    {
        if (_availableWork.Count == 0)
        {
            // With no work this returns before clearing anything, so current worker assignments
            // stay.
            return;
        }

        _workJobs.Clear();
        _availableWorkersCache.Clear();

        // assign all work within reach
        float minReach = float.MinValue;
        Portal portal = closestPortal.left;
        if (portal != null)
        {
            // Example: a left portal at -40 with workPortalDistance 6 only admits work with x
            // above -34; both bounds are strict.
            minReach = portal.transform.position.x + workPortalDistance;
        }

        float maxReach = float.MaxValue;
        portal = closestPortal.right;
        if (portal != null)
        {
            maxReach = portal.transform.position.x - workPortalDistance;
        }

        foreach (Workable work in _availableWork)
        {
            float workX = work.transform.position.x;
            if (workX > minReach && workX < maxReach)
            {
                int workersNeeded = work.WorkersNeeded();
                // A site needing 3 workers adds slots valued 3, 2 and 1.
                for (int i = 0; i < workersNeeded; i++)
                {
                    // first job: needs all, 2nd needs all minus 1, 3rd needs all minus 2...
                    // ...e.g. castles with worker bonus upgrade first 3 need 4, next fourth needs 3, etc...
                    _workJobs.Add(new WorkJob(work, workersNeeded - i));
                }
            }
        }

        foreach (Worker worker in _workers)
        {
            if (worker.isAvailable)
            {
                _availableWorkersCache.Add(worker);
            }
        }

        // With no available worker the job slots built above are simply left unused.
        if (_availableWorkersCache.Count == 0)
        {
            return;
        }
        
        int numJobs = _workJobs.Count;
        int numWorkers = _availableWorkersCache.Count;

        // Solves the assignment over a matrix of available workers by job slots with GetTaskCost
        // as the cost, and returns one slot index per worker.
        int[] results = _jobAssigner.Compute(numWorkers, numJobs, delegate (int i, int j)
        {
            // worker i, job j
            Workable jobWorkable = _workJobs[j].workable;
            Worker worker = _availableWorkersCache[i];
            return worker.GetTaskCost(jobWorkable, _workJobs[j].workersNeeded);
        });

        for (int i = 0; i < numWorkers; i++)
        {
            int taskID = results[i];
            if (taskID < numJobs) // otherwise we have spare workers left unassigned
            {
                WorkJob jobInfo = _workJobs[taskID];
                Worker worker = _availableWorkersCache[i];
                worker.AssignWork(jobInfo.workable);
            }
        }
    }

    private void ReassignFarms()
    {
        _availableFarmersCache.Clear();
        // Takes every farmer regardless of availability; if either list is empty it returns before
        // touching any farmer, so earlier farm assignments stay.
        _availableFarmersCache.AddRange(_farmers);

        _availableFarmlandCache.Clear();
        foreach (Farmland farmland in _farmlands)
        {
            // The null check also catches destroyed farmland, since Unity objects compare equal to
            // null once destroyed.
            if (farmland != null && farmland.farmable)
            {
                _availableFarmlandCache.Add(farmland);
            }
        }

        if (_availableFarmersCache.Count == 0 || _availableFarmlandCache.Count == 0)
        {
            return;
        }

        int numFarmland = _availableFarmlandCache.Count;
        int numFarmers = _availableFarmersCache.Count;

        int[] results = _jobAssigner.Compute(numFarmers, numFarmland, delegate (int i, int j)
        {
            // farmer i, farm j
            return _availableFarmersCache[i].GetTaskCost(_availableFarmlandCache[j]);
        });

        for (int i = 0; i < numFarmers; i++)
        {
            Farmer farmer = _availableFarmersCache[i];
            int taskID = results[i];
            if (taskID < numFarmland)
            {
                Farmland farmland = _availableFarmlandCache[taskID];
                farmer.AssignToFarm(farmland);
            }
            else
            {
                // A farmer left without a plot is given null, which clears any earlier farm.
                farmer.AssignToFarm(null);
            }
        }
    }

    /// <summary>
    /// Sorts archers by world x in ascending order, so lower indices are further left.
    /// </summary>
    static Comparison<Archer> _compareByX = delegate (Archer x, Archer y) {
        return x.transform.position.x.CompareTo(y.transform.position.x);
    };

    private void DistributeFreeArchers()
    {
        _availableArchersCache.Clear();
        foreach (Archer archer in _archers)
        {
            if (archer.isAvailable)
            {
                _availableArchersCache.Add(archer);
            }
        }

        _availableArchersCache.Sort(_compareByX);

        // Example: 5 free archers give halfway 2, so the two leftmost guard the left and the other
        // three the right; with an odd count the extra archer goes right.
        int halfway = _availableArchersCache.Count / 2;
        for (int i = 0; i < _availableArchersCache.Count; i++)
        {
            Archer archer = _availableArchersCache[i];
            Side side = i < halfway ? Side.Left : Side.Right;
            archer.SetGuardSide(side);
        }
    }

    public void FetchArchersForJob(GameObject jobObject, int numArchers, float maxRange = float.MaxValue)
    {
        _availableArchersCache.Clear();
        foreach (Archer archer in _archers)
        {
            if (archer.isAvailable)
            {
                _availableArchersCache.Add(archer);
            }
        }

        float jobPosition = jobObject.transform.position.x;
        // Captures jobPosition, so archers are ranked by horizontal distance to this job only.
        Comparison<Archer> distanceComparison = delegate (Archer a, Archer b) {
            return Mathf.Abs(a.transform.position.x - jobPosition).CompareTo(Mathf.Abs(b.transform.position.x - jobPosition));
        };

        _availableArchersCache.Sort(distanceComparison);

        for (int i = 0; i < numArchers; i++)
        {
            // use at least minFreeArchers archers for yourself
            if(i >= _availableArchersCache.Count - minFreeArchers)
            {
                break;
            }
            Archer archer = _availableArchersCache[i];
            // Because the list is sorted by distance, once one archer is out of range all later
            // ones are too, yet they still use up loop iterations.
            if (Mathf.Abs(archer.transform.position.x - jobPosition) < maxRange)
            {
                archer.AssignJob(jobObject);
            }
        }
    }

    #endregion

    void OnDestroy()
    {
        Forest.OnForestSizeChanged -= HandleOnForestSizeChanged;
    }

    object IPersistent.RetrieveData()
    {
        // Only these four values are saved; borders, day and registries are rebuilt at load.
        return new KingdomData()
        {
            coatOfArms = _coatOfArms,
            stoneBuildingUnlocked = stoneBuildingUnlocked,
            isSafe = isSafe,
            droppedCrown = new PersistentObjectLink(droppedCrown)
        };
    }

    void IPersistent.ApplyData(object data)
    {
        // The cast throws InvalidCastException when data is not KingdomData.
        KingdomData kingdomData = (KingdomData)data;

        // Assigning through the property fires OnCoatOfArmsChanged, while isSafe is set directly
        // without firing OnBecameSafe.
        coatOfArms = kingdomData.coatOfArms;
        stoneBuildingUnlocked = kingdomData.stoneBuildingUnlocked;
        isSafe = kingdomData.isSafe;
        droppedCrown = kingdomData.droppedCrown.GetComponent<Crown>();
    }
}
