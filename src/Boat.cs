/*
 * Drives the boat at the beach. On spawn it settles to water height with an overshooting ease.
 * Workers at its push positions then shove it along the shore toward the Beach, and it waits as a
 * work site for workers to embark. Finally it sails off carrying the player, guard-slot archers
 * and dog. Update runs the states Pushing, WaitingForPlayer and Sailing in that order; it also
 * spawns jumping fish at random intervals in any state. Only the state is persisted.
 */
using System;
using DG.Tweening;
using ParticlePlayground;
using UnityEngine;
using Random = UnityEngine.Random;

public class BoatData {
    public Boat.State state;
}

public class Boat : Workable, IPersistent {
    private static readonly int APOpen = Animator.StringToHash("Open");
    private static readonly int APJump = Animator.StringToHash("Jump");
    public static readonly Vector3 DeckLeft = new Vector3(-1.25f, 0.71875f, 0.001f); // keep this one out of the way so arrows pass by
    public static readonly Vector3 DeckRight = new Vector3(1.5f, 0.71875f, 0.005f); // keep this one out of the way so arrows pass by

    public enum State {
        Pushing,
        WaitingForPlayer,
        Sailing,
    }

    public Transform pushPositions;
    public float waterHeight = -0.71875f;
    public float pushSpeed = 0.2f;
    public float forestSpeedMultiplier = 0.6f;
    public float sailSpeed = 0.7f;
    public GameObject fishPrefab;
    /// <summary>
    /// Reaching this count of embarked workers withdraws the boat from the kingdom's work list.
    /// </summary>
    public int maxWorkers = 3;
    public int maxKnights = 3;
    public float fishSpawnTime = 8f;

    [Header("Links")]
    public Transform body;
    public Animator sail;

    public ParticlePlayground.PlaygroundParticlesC bowWaves;

    public AudioEmitter floatSound;
    public AudioEmitter sailSound;
    public AudioEmitter splashSound;

    public State state { get; private set; }
    public int numArchers { get; set; }
    /// <summary>
    /// numWorkers is compared with maxWorkers here but not changed in this class; SailAway adds to
    /// numArchers.
    /// </summary>
    public int numWorkers { get; set; }
    public int numKnights { get; set; }

    public Side side { get; private set; }

    int       _forestLayer;
    Beach     _beach;
    BoatPushPosition[] _pushPositions;
    float     _speed;
    AudioEmitter _floatSoundEmitter;
    float _fishSpawnTimer;
    Tweener   _tweener;

    #region internal

    void Awake() {
        _forestLayer = LayerMask.GetMask("Forest");

        state = State.Pushing;

        Managers.kingdom.boat = this;

        // The tween clears its own reference on completion, so OnDestroy only kills a tween that
        // is still running.
        _tweener = transform.DOMoveY(waterHeight, 1.5f).SetEase(Ease.OutBack).OnComplete(
            () => { _tweener = null; });

        _floatSoundEmitter = floatSound.Play(transform.position);
    }

    void Start() {
        // find the beach
        if (_beach == null) {
            _beach = FindObjectOfType<Beach>();
        }

        // Faces the boat toward the beach: localScale.x becomes +1 or -1, and every movement
        // multiplies by it. A beach at x=10 and a boat at x=4 give deltaX 6, scale +1 and side
        // Right.
        var deltaX = _beach.transform.position.x - transform.position.x;

        transform.localScale = new Vector3(Mathf.Sign(deltaX), 1f, 1f);

        side = deltaX < 0f ? Side.Left : Side.Right;

        // Each push position registers itself as kingdom work as soon as it gets the boat.
        _pushPositions = GetComponentsInChildren<BoatPushPosition>();

        foreach (var pos in _pushPositions) {
            pos.SetBoat(this);
        }
    }

    void Update() {
        if (state == State.Pushing) {
            var position = transform.position;

            var deltaX = _beach.transform.position.x - position.x;

            // Being within 0.125 units of the beach counts as arrived.
            if (Mathf.Abs(deltaX) > 0.125f) {
                // how many will push the boat?
                var numPushers = 0;

                for (var i = 0; i < _pushPositions.Length; i++) {
                    if (_pushPositions[i].beingPushed) {
                        numPushers += 1;
                    }
                }

                if (numPushers > 0) {
                    // Speed grows linearly with pushers. Two pushers at the default pushSpeed of
                    // 0.2 give 0.4, which the forest multiplier of 0.6 cuts to 0.24.
                    _speed = numPushers * pushSpeed;

                    // Probes a point 3 units above the boat's origin for a Forest-layer collider.
                    var point = new Vector2(transform.position.x, transform.position.y + 3f);

                    var hit = Physics2D.OverlapPoint(point, _forestLayer);

                    if (hit != null) {
                        _speed *= forestSpeedMultiplier;
                    }

                    position.x += transform.localScale.x * Time.deltaTime * _speed;

                    transform.position = position;
                }
                else {
                    _speed = 0f;
                }
            }
            else {
                // This branch runs once, since the state leaves Pushing. The beach is told first,
                // then the boat offers itself as work so workers can embark.
                _speed = 0f;

                _beach.BoatArrived(this);

                state = State.WaitingForPlayer;

                Managers.kingdom.AddWork(this);
            }
        }
        else if (state == State.Sailing) {
            var position = transform.position;

            // Accelerates by 0.2 per second up to sailSpeed, starting from the value left in
            // _speed, which is zero after arrival.
            _speed = Mathf.Min(_speed + Time.deltaTime * 0.2f, sailSpeed);

            position.x += transform.localScale.x * Time.deltaTime * _speed;

            transform.position = position;
        }

        // Bow waves show only above speed 0.25. One default pusher at 0.2 makes none, and two
        // pushers in the forest at 0.24 make none either.
        bowWaves.emit = _speed > 0.25f;

        if (_floatSoundEmitter != null) {
            _floatSoundEmitter.transform.position = transform.position;
        }

        if (_fishSpawnTimer <= 0f) {
            var position = new Vector3(Random.Range(-4f, 4f), Random.Range(0f, -0.7f), -0.3f);

            var fish = Pool.SpawnGO(fishPrefab, transform.position + position, Quaternion.identity, transform.parent, false, false);

            fish.GetComponent<Animator>().SetTrigger(APJump);

            fish.GetComponent<SpriteRenderer>().flipX = Random.value < 0.5f;

            splashSound.Play(fish.transform.position, -1);

            Pool.Despawn(fish, 2f);

            // The timer starts at zero, so the first fish comes on the first frame. Later gaps are
            // 0.1 to 2 times fishSpawnTime, which is 0.8 to 16 seconds at the default of 8.
            _fishSpawnTimer = Random.Range(0.1f, 2f) * fishSpawnTime;
        }
        else {
            _fishSpawnTimer -= Time.deltaTime;
        }
    }

    void OnDestroy() {
        if (_floatSoundEmitter != null) {
            _floatSoundEmitter.Stop();
        }

        Managers.kingdom.RemoveWork(this);

        if (_tweener != null) {
            _tweener.Kill();

            _tweener = null;
        }
    }

    public void SailAway() {
        Managers.kingdom.RemoveWork(this);

        sailSound.Play(transform.position, -1);

        sail.SetTrigger(APOpen);

        state = State.Sailing;

        bowWaves.emit = true;

        var slots = GetComponentsInChildren<GuardSlot>();

        // Only slots holding an archer are counted; their archer becomes ungrabbable and is
        // reparented to the body so it rides along.
        foreach (var slot in slots) {
            if (slot.archer != null) {
                slot.archer.GetComponent<Character>().grabbable = false;

                slot.archer.transform.SetParent(body);

                numArchers += 1;
            }
        }

        var player = Managers.kingdom.player;

        var camera = Camera.main.GetComponent<MainCamera>();

        // The player rides the body at unit scale on a fixed deck spot. Its rigidbody is made
        // kinematic with Y frozen, so physics does not move it relative to the deck.
        player.transform.SetParent(body);
        player.transform.localScale = new Vector3(1f, 1f, 1f);
        player.transform.localPosition = new Vector3(1.40625f, 0.71875f, 0.001f);

        camera.SetTarget(gameObject, false, false);

        var rbody = player.GetComponent<Rigidbody2D>();

        rbody.isKinematic = true;
        rbody.constraints = RigidbodyConstraints2D.FreezePositionY;

        // if there's a dog, jump into the boat
        var dog = player.dog;

        if (dog != null) {
            dog.DoJumpOnBoat(this);
        }
    }
    #endregion

    /// <summary>
    /// Picks a uniform point on the segment between the deck ends. Random.value 0.5 gives (0.125,
    /// 0.71875, 0.003) before pixel rounding.
    /// </summary>
    public Vector3 GetRandomDeckPosition() {
        return Dejiggler.RoundToPixels(Vector3.Lerp(DeckLeft, DeckRight, Random.value));
    }

    public override int GetMaxWorkers() {
        return maxWorkers;
    }

    public override bool WorkAvailable() {
        return
            state == State.WaitingForPlayer
         && numWorkers < maxWorkers;
    }

    /// <summary>
    /// Every worker heads for the left deck end's x offset.
    /// </summary>
    public override float GetWorkOffset(Worker worker) {
        return DeckLeft.x;
    }

    public override Worker.WorkAnimation GetWorkAnimation() {
        return Worker.WorkAnimation.None;
    }

    /// <summary>
    /// Repeats WorkAvailable's test so a worker finishing after the boat filled up or sailed does
    /// not embark. Always returns false, whereas BoatPushPosition returns true to keep going.
    /// </summary>
    public override bool OnWorkFinish(Worker worker) {
        if (
            state == State.WaitingForPlayer
         && numWorkers < maxWorkers
        ) {
                worker.Embark(this);

                if (numWorkers >= maxWorkers) {
                    Managers.kingdom.RemoveWork(this);
                }
        }

        return false;
    }

    object IPersistent.RetrieveData() {
        return new BoatData {
            state = state
        };
    }

    /// <summary>
    /// A boat loaded in WaitingForPlayer looks the beach up if Start has not done so, re-announces
    /// its arrival, and re-embarks the workers and knights already childed under it.
    /// </summary>
    void IPersistent.ApplyData(object data) {
        var savedData = data as BoatData;

        state = savedData.state;

        if (state == State.WaitingForPlayer) {
            // find the beach
            if (_beach == null) {
                _beach = FindObjectOfType<Beach>();
            }

            _beach.BoatArrived(this);

            // recruit all the workers and knights aboard the boat
            var workers = GetComponentsInChildren<Worker>();

            foreach (var worker in workers) {
                worker.Embark(this);
            }

            var knights = GetComponentsInChildren<Knight>();

            foreach (var knight in knights) {
                knight.Embark(this);
            }
        }
    }
}
