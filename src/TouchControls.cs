/*
 * Turns screen touches into a virtual Rewired controller's horizontal axis and pay and gallop
 * buttons, and into taps, menu opening and intro skipping. Init sizes the menu region and
 * deadzones in pixels and decides touchEnabled; Update does nothing until it has run. Update keeps
 * one pooled Gesture per finger in _swipes and classifies each by where it starts. It may upgrade
 * a gesture to a move or a pay as it is dragged. OnInputSourceUpdate copies the results into the
 * controller.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class TouchControls : Manager {
  private enum GestureType {
    Unknown, Generic, Move, Pay, Menu
  }
  
  public float menuRegionWidth;
  public float deadzoneInnerInches;
  public float deadzoneOuterInches;
  public float tapMaxDuration;
  public float tapRadius;
  public float maxCoinPickupDistance;

  private TouchHints _touchHints;
  private Rewired.Player _rewired;
  private CustomController _controller;
  private Dictionary<int, Gesture> _swipes;

  private float _menuRegionMinY;
  private float _menuRegionMaxX;

  private float _deadzoneInner;
  private float _deadzoneOuter;

  private float _horizontalInput;
  private bool _payInput;
  private bool _gallopInput;

  private Gesture _moveGesture; 

  private const string TouchControllerTag = "TouchController";

  /// <summary>
  /// Axes and buttons are indexed separately on the controller, so the axis and the pay button can
  /// both be 0.
  /// </summary>
  private const int IDHorizontalAxis = 0;
  private const int IDPayButton = 0;
  private const int IDGallopButton = 1;

  private bool _initialized;

  public float deadzoneMaxScreenPortion = 0.2f;
  public bool allowTouchControls = true;
  public bool touchEnabled { get; private set; }

  public override void Init() {
    ReInput.InputSourceUpdateEvent += OnInputSourceUpdate;

    _rewired = ReInput.players.GetPlayer(0);
    _controller = _rewired.controllers.GetControllerWithTag<CustomController>(TouchControllerTag);

    _touchHints = Require.ObjectOfType<TouchHints>();

    _swipes = new Dictionary<int, Gesture>();

    // The menu region is a top-left square, Screen.width*menuRegionWidth on a side: at 1920x1080
    // with 0.1 it covers x < 192 and y > 888, screen y growing upwards.
    _menuRegionMaxX = Screen.width * menuRegionWidth;
    _menuRegionMinY = Screen.height - _menuRegionMaxX;

    // Screen.dpi is 0 when unknown, so 100 is used, and the result stays within 50 to 700.
    float dpi = Mathf.Clamp(Screen.dpi != 0 ? Screen.dpi : 100, 50, 700);
    _deadzoneInner = dpi * deadzoneInnerInches;
    _deadzoneOuter = dpi * deadzoneOuterInches;

    float maxDeadzone = Screen.width * deadzoneMaxScreenPortion;

    // Both deadzones share one factor capping the outer at deadzoneMaxScreenPortion of width: at
    // 400 dpi, 0.2 and 0.6 inches give 80 and 240 px; a 1000 px screen caps at 200, factor 0.833,
    // giving 66.7 and 200.
    float deadzoneMultiplier = Mathf.Min(maxDeadzone / _deadzoneOuter, 1);

    _deadzoneInner *= deadzoneMultiplier;
    _deadzoneOuter *= deadzoneMultiplier;

    _initialized = true;
    
    if (allowTouchControls && Input.touchSupported) {
      touchEnabled = true;
      Language.SetTouch();
    } else {
      touchEnabled = false;
    }
    
    Debug.LogFormat(this, "TOUCH {4}. {0} DPI. Deadzone {1}-{5} pixels (capped {6:0.0}). Res {2}x{3}", Screen.dpi,
      _deadzoneInner, Screen.width, Screen.height, touchEnabled ? "ENABLED" : "DISABLED", _deadzoneOuter,
      deadzoneMultiplier);
  }

  public override void OnLevelLoaded() {
    if (touchEnabled) {
      _touchHints.Show();
      _touchHints.SetDeadzone(_deadzoneInner, _deadzoneOuter);
    }
  }

  private void Update() {
    if (!_initialized || !touchEnabled) return;
    // The values from the last frame are kept while the menu or map is open, because the reset
    // below is skipped; a touch that ends meanwhile still ends its gesture.
    if (Managers.game.menuState == Game.MenuState.Menu || Managers.game.menuState == Game.MenuState.ModalMap) {
      foreach (var touch in Input.touches) {
        Gesture ended;
        if ((touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended) && _swipes.TryGetValue(touch.fingerId, out ended)) {
          ClassPool<Gesture>.Despawn(ended);
          _swipes.Remove(touch.fingerId);
          if (ended == _moveGesture) _moveGesture = null;
        }
      }
      return;
    }

    // Inputs are rebuilt from the touches each frame, so a direction or pay holds only while its
    // finger stays down.
    _horizontalInput = 0;
    _payInput = false;
    _gallopInput = false;

    for (var i = 0; i < Input.touches.Length; i++) {
      var touch = Input.touches[i];

      Gesture swipe;

      if (touch.phase == TouchPhase.Began && touch.type != TouchType.Indirect) {
        swipe = ClassPool<Gesture>.Spawn() ?? new Gesture();
        swipe.Init(Time.time, touch.position);
        
        if (Managers.game.state == Game.State.Loading) {
          // Get new character
          Managers.game.RerollPlayer();
        } else {
          // Tap, abort intro
          if (Managers.game.state == Game.State.Intro && touch.tapCount >= 3) {
            Managers.game.AbortIntro();
          }
          
          // Check menu region
          if ((Managers.game.state == Game.State.Intro || Managers.game.state == Game.State.Playing) &&
              Managers.game.menuState == Game.MenuState.None &&
              swipe.startPosition.x < _menuRegionMaxX && swipe.startPosition.y > _menuRegionMinY) {
            swipe.type = GestureType.Menu;
          } else {
            // Check world interactions
            Game.WorldTapObject worldInteraction = Managers.game.TapStarted(
              Managers.screen.ScreenToCameraPosition(swipe.startPosition),
              tapRadius);
            // Other results leave the type Unknown, which none of the checks below act on.
            if (worldInteraction == Game.WorldTapObject.OpenSpace)
              swipe.type = GestureType.Generic;
            if (worldInteraction == Game.WorldTapObject.Payable)
              swipe.type = GestureType.Pay;
          }
        }

        _swipes[touch.fingerId] = swipe;
      } else {
        _swipes.TryGetValue(touch.fingerId, out swipe);
        if (swipe != null) {
          if (touch.phase == TouchPhase.Moved) {
            swipe.totalDelta = touch.position - swipe.startPosition;
          } else if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended) {
            swipe.ended = true;
          }
        }
      }

      if (swipe != null) {
        if (swipe.type == GestureType.Generic) {
          // Short tap at the touched world position.
          if (swipe.ended && Time.time - swipe.startTime < tapMaxDuration) {
            Managers.game.ShortTap(Managers.screen.ScreenToCameraPosition(swipe.startPosition));
          }
        }

        if (swipe.type == GestureType.Generic) { // Only upgrade from generic
          // Check whether it qualifies as a move.
          if (_moveGesture == null && Mathf.Abs(swipe.totalDelta.x) > _deadzoneInner) {
            swipe.type = GestureType.Move;
            _moveGesture = swipe;
          }
        }
        
        if (swipe.type == GestureType.Move) {
          // Move
          if (swipe.totalDelta.x < -_deadzoneInner) {
            _horizontalInput = -1;
          } else if (swipe.totalDelta.x > _deadzoneInner) {
            _horizontalInput = 1;
          }

          // Gallop
          if (Mathf.Abs(swipe.totalDelta.x) > _deadzoneOuter) {
            _gallopInput = true;
          }
        }

        if (swipe.type == GestureType.Pay || swipe.type == GestureType.Generic) {
          // Check whether it qualifies as a pay.
          if (Mathf.Abs(swipe.totalDelta.y) > _deadzoneInner * 0.5f) {
            _payInput = true;
            swipe.type = GestureType.Pay;
          }
        }

        if (swipe.type == GestureType.Menu) {
          // Releasing, or dragging right past half the region width, opens the menu; marking it
          // ended frees it below in the same frame.
          if (swipe.ended || swipe.totalDelta.x > _menuRegionMaxX / 2) {
            if (Managers.game.menuState == Game.MenuState.None) {
              Managers.game.ShowMenu();
            }

            swipe.ended = true;
          }
        }

        // Ended gestures go back to the pool and leave the dictionary, since the pooled object may
        // be reused for the next touch.
        if (swipe.ended) {
          ClassPool<Gesture>.Despawn(swipe);
          _swipes.Remove(touch.fingerId);
          
          if (swipe.type == GestureType.Move) {
            _moveGesture = null;
          }
        }
      }
    }

    if (_moveGesture != null) {
      _touchHints.SetCrosshairPosition(_moveGesture.startPosition, Mathf.RoundToInt(_horizontalInput), _gallopInput);
    } else {
      _touchHints.FadeCrosshair();
    }
  }

  /// <summary>
  /// Rewired calls this on each input source update to push the last Update's values; without a
  /// tagged controller it does nothing.
  /// </summary>
  private void OnInputSourceUpdate() {
    if (_controller != null) {
      _controller.SetAxisValue(IDHorizontalAxis, _horizontalInput);
      _controller.SetButtonValue(IDPayButton, _payInput);
      _controller.SetButtonValue(IDGallopButton, _gallopInput);
    }
  }

  private class Gesture {
    public float startTime;
    public Vector2 startPosition;

    public bool ended;
    public GestureType type;

    public Vector2 totalDelta;

    public void Init(float startTime, Vector2 startPosition) {
      this.startTime = startTime;
      this.startPosition = startPosition;
      ended = false;
      type = GestureType.Unknown;
      totalDelta = Vector2.zero;
    }
  }
}
