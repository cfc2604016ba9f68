/*
 * Ghost is the tutorial guide ghost, driven by a state machine. It waits until the player is
 * within playerDist horizontally, walks over, then leads the player first to the campfire and then
 * to each tutorial ghost hint. It fades away once it has reached the campfire and the tutorial is
 * complete. Its look copies the last ruler who lost, when one is stored, or is random otherwise.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Ghost : MonoBehaviour
{
    /// <summary>
    /// Ids passed to StateMachine.
    /// </summary>
    private class State
    {
        public const int WaitForPlayer = 0;
        public const int ShowGoal = 1;
        public const int Fade = 3;
        public const int GoToPlayer = 5;
    }
    
    public static readonly int APIsKing = Animator.StringToHash("IsKing");
    
    public float moveSpeed = 3.0f;
    public Color ghostColor;
    /// <summary>
    /// Horizontal distance that wakes the ghost and that it keeps from the player while leading;
    /// goalDist is how far short of the destination it stops.
    /// </summary>
    public float playerDist = 2.5f;
    public float goalDist = 1.5f;

    /// <summary>
    /// Minimum seconds between beckon hints.
    /// </summary>
    public float hintInterval = 10.0f;
    
    private Mover _mover;
    private SpriteFX _spriteFX;
    private Canvas _beckonHint;
    private float _lastMoved;
    private float _lastShowedHint;
    
    private StateMachine _fsm;
    private bool _hasReachedCampfire;

    void Awake()
    {
        _mover = Require.Component<Mover>(this);
        _spriteFX = Require.Component<SpriteFX>(this);

        _beckonHint = Require.ComponentInChildren<Canvas>(this);
        _beckonHint.GetComponentInChildren<Text>().CrossFadeAlpha(0, 0, false);
        // Moving the hint under the parent lets it be placed freely, and it is why OnDestroy
        // removes it separately.
        _beckonHint.transform.SetParent(transform.parent);

        _fsm = new StateMachine(State.WaitForPlayer, this, false);
        _fsm.AddState(State.WaitForPlayer, null);
        _fsm.AddState(State.ShowGoal, ShowGoal, null, State.ShowGoal);
        _fsm.AddState(State.GoToPlayer, null, GoToPlayer, State.GoToPlayer);
        _fsm.AddState(State.Fade, Fade);

        // Transitions: wait to go to the player when near, then show the goal, and fade from
        // either active state once ShouldFade holds.
        _fsm.AddTransition(State.WaitForPlayer, ShouldGoToPlayer, State.GoToPlayer);
        _fsm.AddTransition(State.GoToPlayer, ShouldShowGoal, State.ShowGoal);
        _fsm.AddTransition(State.GoToPlayer, ShouldFade, State.Fade, false);
        _fsm.AddTransition(State.ShowGoal, ShouldFade, State.Fade, false);

        // With no stored previous player, the king or queen model is picked at random with a random
        // banner colour. After a loss the last ruler's look is reused.
        var player = UnityEngine.Random.value < 0.5f ? Player.Model.King : Player.Model.Queen;
        var color = ColorFunctions.RandomBannerColor();
        
        if (PrefsStore.GetInt(Game.PPPreviousPlayerStored) == 1)
        {
            player = (Player.Model) PrefsStore.GetInt(Game.PPPreviousPlayerModel, (int) player);
            // Falls back to the hex string "FF0000" when no colour was stored.
            color = ColorFunctions.HexToColor(PrefsStore.GetString(Game.PPPreviousPlayerColor, "FF0000"));
        }
        
        GetComponent<Animator>().SetBool(APIsKing, player == Player.Model.King);
        
        _spriteFX.recolorA = color;
        _spriteFX.recolorB = ghostColor;
    }
    
    void OnDestroy()
    {
        if (_beckonHint != null)
        {
            Destroy(_beckonHint.gameObject);
        }
    }

    private bool ShouldGoToPlayer()
    {
        var player = Managers.kingdom.player;
        if (player != null)
        {
            var dist = Mathf.Abs(player.transform.position.x - transform.position.x);
            return dist < playerDist;
        }

        return false;
    }

    /// <summary>
    /// Waits one frame, sets the player as the goal, and then checks every 3 s whether the move has
    /// finished.
    /// </summary>
    private IEnumerator GoToPlayer()
    {
        yield return null;

        _mover.SetGoal(Managers.kingdom.player.gameObject, moveSpeed, playerDist, Mover.OffsetMode.Distance);
        while (_mover.movingToGoal)
        {
            yield return new WaitForSeconds(3.0f);
        }
    }

    /// <summary>
    /// True until the campfire is reached, and after that only while a tutorial ghost hint exists.
    /// </summary>
    private bool ShouldShowGoal()
    {
        return !_hasReachedCampfire || Managers.tutorial.ghostHint != null;
    }

    /// <summary>
    /// ShowGoal runs as the ShowGoal state's action. The goal is clamped around the player. With
    /// playerDist 2.5, the hint range is 7.5. With the player at 10 and the destination at 20, the
    /// distance is 10, so the goal 18.5 is clamped to 12.5 and the ghost leads from 2.5 ahead. With
    /// the player at 15 it reaches 18.5.
    /// </summary>
    private void ShowGoal()
    {
        float destination;
        if (!_hasReachedCampfire)
        {
            destination = Managers.kingdom.campfirePosition;
            // Reached within goalDist plus 0.25, which is 1.75 with the defaults.
            if (Mathf.Abs(transform.position.x - Managers.kingdom.campfirePosition) <= goalDist + 0.25f)
            {
                _hasReachedCampfire = true;
            }
        }
        else
        {
            var hint = Managers.tutorial.ghostHint;
            if (hint == null)
            {
                _mover.Stop();
                return;
            }
            destination = hint.transform.position.x;
        }

        var showHintDist = playerDist * 3f;
        
        var player = Managers.kingdom.player;
        var playerX = player.transform.position.x;
        var doShowHint = Mathf.Abs(playerX - destination) < showHintDist;
        var moveDist = doShowHint ? showHintDist : playerDist;
        var rawGoal = playerX < destination ? destination - goalDist : destination + goalDist;
        var ourGoal = Mathf.Clamp(rawGoal, playerX - moveDist, playerX + moveDist);

        if (!doShowHint)
        {
            if (_lastShowedHint + hintInterval < Time.time)
            {
                // Beckons only when the player's localScale.x differs from the sign of the
                // direction to the destination.
                if (Mathf.Sign(destination - playerX) != player.transform.localScale.x)
                {
                    _lastShowedHint = Time.time;
                    
                    _beckonHint.transform.position = transform.position + new Vector3(0, 1);
                    var text = _beckonHint.GetComponentInChildren<Text>();
                    text.CrossFadeAlpha(1, 0, false);
                    text.CrossFadeAlpha(0, 3f, false);
                }
            }
        }
        
        var dist = Mathf.Abs(ourGoal - transform.position.x);
        if (dist > 0.1f)
        {
            // Lerp clamps dist to 0..1, so at 0.5 away the speed is 0.5 + 0.5 × 2.5 = 1.75, and
            // from 1 away it is full moveSpeed.
            _mover.SetGoal(ourGoal, Mathf.Lerp(0.5f, moveSpeed, dist));
            _lastMoved = Time.time;
        }
        else
        {
            // After 0.7 s at the goal, the ghost stops and faces the destination.
            if (Time.time - _lastMoved > 0.7f)
            {
                _mover.Stop();
                _mover.SetDirection((int)Mathf.Sign(destination - transform.position.x));
            }
        }
    }

    private bool ShouldFade()
    {
        return _hasReachedCampfire && Managers.tutorial.isCompleted;
    }

    private void Fade()
    {
        // Destroying the ghost after the fade also removes the beckon hint through OnDestroy.
        _spriteFX.FadeOut(5.0f, SpriteFX.EndAction.Destroy);
    }

    void Update()
    {
        _fsm.Update();
    }
}
