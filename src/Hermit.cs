using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A payable wanderer driven by a state machine: it walks to the castle, searches for a free spot,
/// halts when selected, builds, and rides when picked up.
/// </summary>
public class Hermit : Payable {
    // components
    SpriteFX _spriteFX;
    Droppable _droppable;
    Mover _mover;
    Animator _animator;
    Rigidbody2D _rigidbody;
    FixedTransform _fixedTransform;
    BoxCollider2D _collider;

    // state
    StateMachine _fsm;
    bool _wasInsideKingdom;
    bool _foundPayableSpot;
    int _payableLayer;

    // tween for ride/dismount action
    Sequence _hopTween;

    // settings
    public float walkSpeed = 0.5f;
    public float maxFreeSpotSearchDistance = 8.0f;

    // animations
    static readonly int APRide = Animator.StringToHash("Ride");
    static readonly int APBuild = Animator.StringToHash("Build");
    static readonly int APSpeed = Animator.StringToHash("Speed");

    // payment slot free spot search
    Collider2D[] _overlaps = new Collider2D[2]; // optimized OverlapArea


    public class State {
        public const int GoToCastle = 0;
        public const int Halt = 1;
        public const int Building = 2;
        public const int Riding = 3;
        public const int SearchPickupSpot = 4;
    }

    // lifecycle

    public override void Awake() {
        base.Awake();

        // get components
        _spriteFX = Require.Component<SpriteFX>(this);
        _droppable = Require.Component<Droppable>(this);
        _mover = Require.Component<Mover>(this);
        _animator = Require.Component<Animator>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _fixedTransform = Require.Component<FixedTransform>(this);
        _collider = Require.Component<BoxCollider2D>(this);

        // layers
        _payableLayer = LayerMask.GetMask("Payable");

        // create state machine
        _fsm = new StateMachine(State.GoToCastle, this, false);

        _fsm.AddState(State.GoToCastle, null, GoToCastle, State.SearchPickupSpot);
        _fsm.AddState(State.Halt, null, Halt, State.GoToCastle);
        _fsm.AddState(State.Building, null, Building, State.GoToCastle);
        _fsm.AddState(State.Riding, Ride);
        // SearchPickupSpot chains back to itself, so the hermit keeps searching until a transition
        // leaves it.
        _fsm.AddState(State.SearchPickupSpot, null, SearchPickupSpot, State.SearchPickupSpot);

        _fsm.AddTransition(State.GoToCastle, ShouldHalt, State.Halt);
        _fsm.AddTransition(State.SearchPickupSpot, ShouldHalt, State.Halt);
        // A null source state lets riding start from any state.
        _fsm.AddTransition(null, ShouldRide, State.Riding, false);
        _fsm.AddTransition(State.Riding, ShouldDismount, State.GoToCastle, false);
    }

    public override bool CanPay() {
        // No payment is taken while building.
        return base.CanPay() && _fsm.current != State.Building;
    }

    void OnEnable() {
        _spriteFX.recolorA = Managers.kingdom.coatOfArms.primaryColor;
        _spriteFX.FlashOverlay(Color.black, 0.8f);
        _droppable.OnPickedUp += HandleOnPickedUp;
        Managers.kingdom.OnDayEnd += HandleOnDayEnd;
        _spriteFX.recolorB = ColorFunctions.RandomSkinColor();
    }

    void OnDisable() {
        _droppable.OnPickedUp -= HandleOnPickedUp;
        Managers.kingdom.OnDayEnd -= HandleOnDayEnd;
    }

    void Update() {
        _fsm.Update();
    }

    // states

    IEnumerator GoToCastle() {
        float pos = transform.position.x;

        // already in castle bounds
        if (pos >= Managers.kingdom.border.left && pos <= Managers.kingdom.border.right) {
            yield break;
        }

        // goto castle
        _mover.SetGoal(Managers.kingdom.campfirePosition + Random.Range(-2.0f, 2.0f), walkSpeed);

        while (_mover.movingToGoal) {
            yield return null;
        }
    }

    IEnumerator SearchPickupSpot() {

        while (true) {

            float dist = 0;
            float sign = 1;
            float width = _collider.size.x;
            _foundPayableSpot = false;

            while (dist < maxFreeSpotSearchDistance) {
                // The probe alternates sides and steps half a collider width: with width 1, the
                // offsets are 0, -0.5, +1, -1.5, and so on, so each side is probed every full
                // width.
                float center = transform.position.x + sign * dist;

                // found a free spot
                if (IsSpotFree(center)) {
                    // walk there
                    if (dist > 0) {
                        _mover.SetGoal(center, walkSpeed);

                        while (_mover.movingToGoal) {
                            yield return null;
                        }
                    }

                    // finally found one, wait for a while
                    _foundPayableSpot = true;
                    // After reaching a free spot the hermit waits 10 s, then the search starts
                    // again.
                    yield return new WaitForSeconds(10);
                    break;
                }

                // advance to next position
                dist += width / 2;

                // swap sides
                sign = -sign;
            }

            // otherwise just take a walk
            if (!_foundPayableSpot) {
                // Walks away from the campfire by half the search distance, 4 units by default.
                float offset = transform.position.x < Managers.kingdom.campfirePosition ? -maxFreeSpotSearchDistance / 2 : maxFreeSpotSearchDistance / 2;
                _mover.SetGoal(transform.position.x + offset, walkSpeed);

                while (_mover.movingToGoal) {
                    yield return new WaitForSeconds(1);
                }
            }
        }
    }

    bool IsSpotFree(float center) {
        // points for 2d overlap
        float halfWidth = _collider.size.x / 2;
        Vector2 start = new Vector2(center - halfWidth, transform.position.y);
        Vector2 end = new Vector2(center + halfWidth, transform.position.y + 0.5f);

        // using resuable method to save GC
        int overlaps = Physics2D.OverlapAreaNonAlloc(start, end, _overlaps, _payableLayer);

        // another payable is overlapping
        if (overlaps == 2 || (overlaps == 1 && _overlaps[0] != _collider)) {
            return false;
        }

        return true;
    }

    // waiting state when selected by player

    bool ShouldHalt() {
        return selected;
    }

    IEnumerator Halt() {
        _mover.Stop();

        while (selected) {
            yield return new WaitForSeconds(2);
        }
    }

    IEnumerator Building() {
        _animator.SetTrigger(APBuild);

        for (int i = 0; i < 5; ++i) {
            yield return new WaitForSeconds(0.4f);
            _rigidbody.AddForce(new Vector2(Random.Range(-1.0f, 1.0f), 2.0f), ForceMode2D.Impulse);
        }

        yield break;
    }

    // ride

    bool ShouldRide() {
        if (_droppable.pickedUp) {
            return true;
        }

        return false;
    }

    void Ride() {
        _wasInsideKingdom = false;
        _animator.SetFloat(APSpeed, 0);
        _mover.Stop();
    }

    bool ShouldDismount() {
        if (!_droppable.pickedUp) {
            return true;
        }

        // at the end of the day, if not near the castle, dismount automatically. The logic is that a dismount when outside of the castle and at the end of the day is a backlash
        if (!Managers.kingdom.isDaytime) {

            // is ouside the payable zone?
            float pos = transform.position.x;
            // Gives a 5-unit margin beyond each border.
            bool inside = pos > Managers.kingdom.border.left - 5.0f && pos < Managers.kingdom.border.right + 5.0f;

            // was inside the castle when day broke, but isn't now - dumping
            if (_wasInsideKingdom && !inside) {
                Managers.kingdom.player.DumpPassenger();
                // Returning true here moves straight to GoToCastle instead of waiting for the
                // pick-up flag to clear.
                return true; // the player doesn't do that itself fast enough to prevent ride transition
            }

            // store state
            _wasInsideKingdom = inside;
        }

        return false;
    }

    // hooks

    public override void Pay() {
        Managers.kingdom.player.PickUpPassenger(this, true);
    }

    public void Mount() {
        _fsm.GoToState(State.Riding);

        // reset the inside/outside status
        _wasInsideKingdom = false;

        // pickup
        _droppable.pickedUp = true;
        // Sets fake along with pickedUp; Dismount clears both.
        _droppable.fake = true;

        // hop animation
        _hopTween = DOTween.Sequence();
        _hopTween.Append(transform.DOLocalMoveX(0, 0.15f));
        // Y and Z start at 0 and run for the X tween's 0.15 s, so all three axes finish together.
        _hopTween.Insert(0, transform.DOLocalMoveY(0, _hopTween.Duration()).SetEase(Ease.OutBack));
        _hopTween.Insert(0, transform.DOLocalMoveZ(0, _hopTween.Duration()));
    }

    public void Dismount() {
        // kill ongoing tweens if dropping before sequence has ended
        if (_hopTween != null) {
            _hopTween.Kill();
        }

        // drop
        _rigidbody.AddForce(new Vector2(Random.Range(-2.0f, 2.0f), 3.0f), ForceMode2D.Impulse);
        // The hop tween is killed before the transform is fixed and the physics drop applies, so
        // the tween cannot move it back.
        _fixedTransform.Fix();
        _droppable.pickedUp = false;
        _droppable.fake = false;
        _wasInsideKingdom = false;
    }

    public void Build() {
        _fsm.GoToState(State.Building);
    }

    // handling

    void HandleOnPickedUp(Droppable droppable) {
        _animator.SetTrigger(APRide);
        _mover.Stop();
    }

    void HandleOnDayEnd() {
        _wasInsideKingdom = false;
    }

    public override void OnDestroy() {
        base.OnDestroy();

        // kill tween to prevent stale references
        if (_hopTween != null) {
            _hopTween.Kill();
            _hopTween = null;
        }
    }
}
