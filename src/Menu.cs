/*
 * Runs the pause menu canvas. Show and Hide switch the GameObject on and off, play the animator
 * triggers, sounds and music, and set interactable. At most one CanvasGroup panel (_openPanel) and
 * the map (_mapView) sit on top of the menu, and cancel closes them before the menu itself.
 * ShortcutNavigations rewires explicit UI navigation so it skips inactive optional elements, and
 * it has to run again whenever their visibility changes. MenuButtonEventHandler forwards
 * per-element select, pointer and cancel events here, and the static events tell listeners about
 * opening, hiding and navigation.
 */
using DG.Tweening;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// While open, the menu is the foreground UI.
/// 
/// If an option dialog is open, it will close instead.
/// If the world map is open, it will close instead.
/// 
/// If Continue is selected, the menu will close.
/// </summary>
public class Menu : MonoBehaviour
{
  /// <summary>
  /// Assigned in Awake, before the object deactivates itself.
  /// </summary>
  public static Menu instance { get; private set; }

  public static event Action OnMenuOpen;
  public static event Action OnMenuHide;
  /// <summary>
  /// Raised by ShowPanel, HidePanel, HideMap, ShowMapOnly, HideMapView and OnButtonMap whenever the
  /// visible layer changes.
  /// </summary>
  public static event Action OnMenuNavigate;

  /// <summary>
  /// APIn and APOut are fired as triggers. ASOut is played directly as a state by ShowMapOnly, even
  /// though it hashes the same name as APOut.
  /// </summary>
  private static readonly int APIn = Animator.StringToHash("In");
  private static readonly int APOut = Animator.StringToHash("Out");
  private static readonly int ASOut = Animator.StringToHash("Out");
  private enum NavDir { Up, Down, Left, Right };
  /// <summary>
  /// FromMenu is opened by the map button, so cancel closes only the map. MapOnly is opened through
  /// ShowMapOnly without the menu itself being shown.
  /// </summary>
  public enum MapView { Off, FromMenu, MapOnly };

  /// <summary>
  /// SelectScale picks one of the two reference resolutions by comparing the screen's height in
  /// inches with bigScreenMinHeight.
  /// </summary>
  public Vector2 bigScreenResolution;
  public Vector2 smallScreenResolution;
  public float bigScreenMinHeight;

  public AudioEmitter selectSound;
  public AudioEmitter buttonPressSound;
  public AudioEmitter openSound;
  public AudioEmitter closeSound;
  /// <summary>
  /// Play returns the emitter that is playing, and _menuMusicEmitter keeps it so Hide can fade that
  /// same instance.
  /// </summary>
  public AudioEmitter menuMusic;

  [Header("Links")]
  public Image pattern;
  public Image emblem;
  public Image shine;
  public Image shieldDecoration;
  public Image shieldAntlers;
  public Image shieldCandles;
  public Image shieldCrown;
  public Text dayCounter;
  public Map map;
  public CanvasGroup optionsPanel;
  public CanvasGroup confirmNewGamePanel;
  public CanvasGroup userPanel;
  public Button continueButton;
  public Button saveAndQuitButton;
  public Button switchPlayerButton;
  public Button leaderboardsButton;
  public Button achievementsButton;
  public Button mapButton;
  public Button zoomButtonLeft;
  public Button zoomButtonRight;
  public RectTransform googlePlayIcon;
  public Text soundVolume;
  public Text musicVolume;
  public Text zoom;
  public Toggle fullScreenToggle;
  public InputField blazonInput;
  public RectTransform blazonOption;
  public RectTransform loadTestButtons;
  public LocalizedText usernameText;

  private bool _interactable = true;
  /// <summary>
  /// The setter does nothing if the value is unchanged. Enabling selects Continue. Disabling closes
  /// any open panel and clears selection. The CanvasGroup then gates all input.
  /// </summary>
  public bool interactable
  {
    get
    {
      return _interactable;
    }
    set
    {
      if (_interactable != value)
      {
        _interactable = value;
        if (_interactable)
        {
          _eventSystem.SetSelectedGameObject(continueButton.gameObject);
        }
        else
        {
          HidePanel();
          _eventSystem.SetSelectedGameObject(null);
        }
        _canvasGroup.interactable = _interactable;    // Interaction is canvas group-based
      }
    }
  }

  /// <summary>
  /// These setters only toggle the element. Navigation follows the change the next time
  /// ShortcutNavigations runs, which happens in OnEnable and ShowUserPanel.
  /// </summary>
  public bool showExitButton
  {
    set
    {
      saveAndQuitButton.gameObject.SetActive(value);
    }
  }

  public bool showFullScreenOption
  {
    set
    {
      fullScreenToggle.gameObject.SetActive(value);
    }
  }

  public bool showBlazonOption
  {
    set
    {
      blazonOption.gameObject.SetActive(value);
    }
  }

  public bool showLoadTestButtons
  {
    set
    {
      loadTestButtons.gameObject.SetActive(value);
    }
  }

  public bool showGooglePlayIcon
  {
    set
    {
      googlePlayIcon.gameObject.SetActive(value);
    }
  }

  /// <summary>
  /// Only one panel is tracked at a time, and null means no panel is open.
  /// </summary>
  private CanvasGroup _openPanel;
  private MapView _mapView = MapView.Off;
  /// <summary>
  /// Becomes true on the first mouse movement after OnEnable or SelectContinueButtonLater, so
  /// keyboard selection is cleared only once.
  /// </summary>
  private bool _mouseMoved;
  private Vector3 _lastMousePos;
  /// <summary>
  /// Used to keep the select sound from replaying for an element that is already selected or
  /// hovered.
  /// </summary>
  private GameObject _lastSelected;
  private CanvasScaler _canvasScaler;
  private EventSystem _eventSystem;
  private Rewired.Player _rewired;
  private CanvasGroup _canvasGroup;
  private Animator _animator;
  private AudioEmitter _menuMusicEmitter;
  private Util.Delayed _deactivate;
  private IUserProfilePlatform _profile;
  /// <summary>
  /// Roots whose inactive state makes every selectable beneath them get skipped by navigation.
  /// </summary>
  private List<GameObject> _optionalElements;
  /// <summary>
  /// The authored navigation of each selectable that ShortcutNavigations rewrote, restored at the
  /// start of the next pass.
  /// </summary>
  private Dictionary<Selectable, Navigation> _originalNavigation;

  public bool atTopLevel
  {
    get
    {
      return _openPanel == null && _mapView == MapView.Off;
    }
  }

  /// <summary>
  /// _optionalElements must be filled before ShortcutNavigations, because NeedsShortcut walks it.
  /// </summary>
  void Awake()
  {
    _canvasScaler = Require.Component<CanvasScaler>(this);
    _canvasGroup = Require.Component<CanvasGroup>(this);
    _eventSystem = Require.UniqueGameObjectWithTag("EventSystem").GetComponent<EventSystem>();
    _rewired = ReInput.players.GetPlayer(0);
    _animator = Require.Component<Animator>(this);

    _deactivate = new Util.Delayed(Deactivate, this);
    
    _optionalElements = new List<GameObject>();
    _optionalElements.Add(saveAndQuitButton.gameObject);
    _optionalElements.Add(fullScreenToggle.gameObject);
    _optionalElements.Add(blazonOption.gameObject);
    _optionalElements.Add(loadTestButtons.gameObject);
    _optionalElements.Add(switchPlayerButton.gameObject);
    _optionalElements.Add(leaderboardsButton.gameObject);
    _optionalElements.Add(achievementsButton.gameObject);
    _optionalElements.Add(zoomButtonLeft.gameObject);
    _optionalElements.Add(zoomButtonRight.gameObject);
    ShortcutNavigations();

    // Copies the material so the SetColor calls in UpdateShieldButton change only this image and
    // not the shared asset.
    pattern.material = Instantiate(pattern.material);

    instance = this;

    gameObject.SetActive(false);
    userPanel.gameObject.SetActive(false);
  }

  /// <summary>
  /// Runs on every activation: closes panels and the map, shows the zoom buttons only if the zoom
  /// range is non-empty, and recomputes shortcuts for that choice.
  /// </summary>
  void OnEnable()
  {
    SelectScale();

    optionsPanel.gameObject.SetActive(false);
    confirmNewGamePanel.gameObject.SetActive(false);
    map.gameObject.SetActive(false);

    bool zoomable = Managers.screen.minZoom < Managers.screen.maxZoom;
    zoomButtonLeft.gameObject.SetActive(zoomable);
    zoomButtonRight.gameObject.SetActive(zoomable);
    ShortcutNavigations();

    dayCounter.text = Util.RomanNumeral(Managers.kingdom.day).ToLower();
    UpdateShieldButton();

    // Paired with the unsubscribe in OnDisable, so each enable adds exactly one handler.
    Managers.kingdom.OnCoatOfArmsChanged += HandleOnCoatOfArmsChanged;

    _mouseMoved = false;
    _lastMousePos = Input.mousePosition;
  }

  void OnDisable()
  {
    // Managers.kingdom may already be gone when this object is disabled during teardown.
    if (Managers.kingdom != null)
      Managers.kingdom.OnCoatOfArmsChanged -= HandleOnCoatOfArmsChanged;
  }

  /// <summary>
  /// Waits one frame, then clears selection before selecting Continue. EventSystem ignores a
  /// request to select the object that is already selected, so the reset makes sure its select
  /// events fire again. With touch enabled nothing is selected.
  /// </summary>
  IEnumerator SelectContinueButtonLater()
  {
    if (!Managers.touchControls.touchEnabled)
    {
      yield return null;
      _eventSystem.SetSelectedGameObject(null);
      _eventSystem.SetSelectedGameObject(continueButton.gameObject);
      _mouseMoved = false;
      _lastMousePos = Input.mousePosition;
    }
  }

  Selectable GetNavigation(Selectable target, NavDir dir)
  {
    // Right is the fallback for any value not matched above.
    if (dir == NavDir.Up) return target.navigation.selectOnUp;
    if (dir == NavDir.Down) return target.navigation.selectOnDown;
    if (dir == NavDir.Left) return target.navigation.selectOnLeft;
    return target.navigation.selectOnRight;
  }

  void SetNavigation(Selectable target, NavDir dir, Selectable newValue)
  {
    // Navigation is a struct, so it is copied, edited and assigned back. Editing target.navigation
    // in place would change nothing.
    Navigation navigation = target.navigation;
    if (dir == NavDir.Up) navigation.selectOnUp = newValue;
    else if (dir == NavDir.Down) navigation.selectOnDown = newValue;
    else if (dir == NavDir.Left) navigation.selectOnLeft = newValue;
    else if (dir == NavDir.Right) navigation.selectOnRight = newValue;
    target.navigation = navigation;
  }

  /// <summary>
  /// Follows links in one direction until it reaches a selectable that needs no shortcut, or null.
  /// Example: A goes Down to B, which sits inside a hidden saveAndQuitButton, and B goes Down to C,
  /// so the result is C.
  /// </summary>
  Selectable FollowShortcuts(Selectable start, NavDir dir)
  {
    Selectable next;

    if (dir == NavDir.Up) next = start.navigation.selectOnUp;
    else if (dir == NavDir.Down) next = start.navigation.selectOnDown;
    else if (dir == NavDir.Left) next = start.navigation.selectOnLeft;
    else next = start.navigation.selectOnRight;

    if (!NeedsShortcut(next)) return next;
    return FollowShortcuts(next, dir);
  }

  void ShortcutNavigations()
  {
    // Restores the authored links first, so that each pass starts from the original navigation and
    // not from an earlier rewrite.
    if (_originalNavigation == null)
      _originalNavigation = new Dictionary<Selectable, Navigation>();
    else
    {
      foreach (var pair in _originalNavigation)
        pair.Key.navigation = pair.Value;
      _originalNavigation.Clear();
    }

    // Includes inactive children, so links stay correct when those elements are shown later.
    Selectable[] selectables = GetComponentsInChildren<Selectable>(true);

    for (int i = 0; i < selectables.Length; i++)
    {
      Selectable selectable = selectables[i];
      if (!NeedsShortcut(selectable))
      {
        // Copied before any direction is changed, so the saved value is the authored one.
        Navigation originalNavigation = selectable.navigation;
        bool changed = false;
        foreach (NavDir dir in Enum.GetValues(typeof(NavDir)))
        {
          Selectable next = FollowShortcuts(selectable, dir);
          if (next != GetNavigation(selectable, dir))
          {
            SetNavigation(selectable, dir, next);
            changed = true;
          }
        }
        if (changed)
          _originalNavigation[selectable] = originalNavigation;
      }
    }
  }

  /// <summary>
  /// True only for a selectable under an optional root whose own activeSelf is false. The first
  /// matching root in list order decides. Null counts as false, which ends FollowShortcuts.
  /// </summary>
  bool NeedsShortcut(Selectable selectable)
  {
    if (selectable == null) return false;

    foreach (var go in _optionalElements)
    {
      if (selectable.transform.IsChildOf(go.transform))
      {
        return !go.gameObject.activeSelf;
      }
    }
    return false;
  }

  void HandleOnCoatOfArmsChanged()
  {
    UpdateShieldButton();
  }

  /// <summary>
  /// Estimates the screen height in inches. For example, 1080 px at 96 dpi gives 11.25. Clamping
  /// also handles a dpi of 0: it becomes 50, so 1080 px gives 21.6 instead of a division by zero.
  /// </summary>
  private void SelectScale()
  {
    float LOW_DPI = 50;
    float HIGH_DPI = 750;

    float clampedDPI = Mathf.Clamp(Screen.dpi, LOW_DPI, HIGH_DPI);

    float scaledHeight = Screen.height / clampedDPI;
    Debug.LogFormat("DPI {0} ({1}) h: {2}", Screen.dpi, clampedDPI, scaledHeight);

    if (scaledHeight > bigScreenMinHeight)
    {
      _canvasScaler.referenceResolution = bigScreenResolution;
    }
    else
    {
      _canvasScaler.referenceResolution = smallScreenResolution;
    }
  }

  /// <summary>
  /// The platform profile decides which account buttons appear, and shortcuts are recomputed
  /// afterwards because those buttons are optional elements.
  /// </summary>
  public void ShowUserPanel(IUserProfilePlatform profile, string trimmedUsername)
  {
    _profile = profile;
    userPanel.gameObject.SetActive(true);

    bool signedIn = _profile.IsUserSignedIn();
    if (signedIn)
    {
      usernameText.SetText(trimmedUsername);
    }
    else
    {
      usernameText.SetKey("notLoggedIn");
    }

    leaderboardsButton.gameObject.SetActive(_profile.NeedsLeaderboardsButton());
    achievementsButton.gameObject.SetActive(_profile.NeedsAchievementsButton());
    switchPlayerButton.gameObject.SetActive(_profile.NeedsSwitchPlayerButton());
    ShortcutNavigations();
  }

  /// <summary>
  /// Pushes the kingdom's colours and sprites into the menu shield and its per-instance material.
  /// </summary>
  void UpdateShieldButton()
  {
    CoatOfArms coatOfArms = Managers.kingdom.coatOfArms;

    pattern.gameObject.SetActive(true);
    emblem.gameObject.SetActive(true);

    pattern.material.SetColor("_RecolorA", coatOfArms.primaryColor);
    pattern.material.SetColor("_RecolorB", coatOfArms.secondaryColor);
    emblem.color = coatOfArms.emblemColor;
    pattern.sprite = coatOfArms.GetBannerSprite();
    emblem.sprite = coatOfArms.GetEmblemSprite();
    shine.gameObject.SetActive(true);

    // Reign rewards

    int reign = Managers.unlocks.reign;
    // Rewards stack by reign: 1–2 shows the decoration, 3–4 adds antlers, and 5 or more adds
    // candles. The crown depends only on gameFinished.
    shieldDecoration.gameObject.SetActive(reign >= 1);
    shieldAntlers.gameObject.SetActive(reign >= 3);
    shieldCandles.gameObject.SetActive(reign >= 5);
    shieldCrown.gameObject.SetActive(Managers.unlocks.gameFinished);
  }

  /// <summary>
  /// Refreshes the labels every frame. Volumes appear as rounded tenths, so 0.7 shows as 7.
  /// </summary>
  void Update()
  {
    fullScreenToggle.isOn = Screen.fullScreen;

    soundVolume.text = String.Format("{0}", Mathf.RoundToInt(Managers.audioManager.soundVolume * 10));
    musicVolume.text = String.Format("{0}", Mathf.RoundToInt(Managers.audioManager.musicVolume * 10));

    zoom.text = String.Format("{0}x", Managers.screen.zoom);

    // The first mouse movement drops keyboard selection so that it doesn't compete with hover
    // highlighting.
    if (!_mouseMoved && Input.mousePosition != _lastMousePos)
    {
      _eventSystem.SetSelectedGameObject(null);
      _mouseMoved = true;
    }

    // Vertical input with nothing selected picks a default: the first Selectable in the open
    // panel, or Continue, or the map's action button while the map is shown.
    if (_rewired.GetAxis(RewiredAxis.Vertical) != 0)
    {
      if (_eventSystem.currentSelectedGameObject == null)
      {
        if (_mapView == MapView.Off)
        {
          if (_openPanel != null)
            _openPanel.GetComponentInChildren<Selectable>().Select();
          else
            _eventSystem.SetSelectedGameObject(continueButton.gameObject);
        }
        else if (_mapView == MapView.FromMenu || _mapView == MapView.MapOnly)
        {
          _eventSystem.SetSelectedGameObject(map.actionButton.gameObject);
        }
      }
    }
  }

  public void Show()
  {
    // Cancels a deactivation still pending from an earlier Hide, so reopening the menu during its
    // fade-out keeps it active.
    _deactivate.Abort();

    // Must come before StartCoroutine, which Unity refuses on an inactive object.
    gameObject.SetActive(true);
    StartCoroutine(SelectContinueButtonLater());

    if (OnMenuOpen != null)
    {
      OnMenuOpen();
    }

    openSound.Play();
    _menuMusicEmitter = menuMusic.Play();
    // Restores the speed, which ShowMapOnly may have frozen at 0.
    _animator.speed = 1;
    _animator.SetTrigger(APIn);

    interactable = true;
    Cursor.visible = true;
  }

  public void ShowMapOnly(Map.Mode mode)
  {
    _deactivate.Abort();

    gameObject.SetActive(true);
    _mapView = MapView.MapOnly;
    // Jumps to the end of the Out state and freezes there, so the menu stays in its hidden pose
    // behind the map. OnMenuOpen, the sounds and the music are all skipped.
    _animator.Play(ASOut, 0, 1f);
    _animator.speed = 0;

    Cursor.visible = true;
    map.Show(mode);

    if (OnMenuNavigate != null)
    {
      OnMenuNavigate();
    }
  }

  /// <summary>
  /// Closes a map opened by ShowMapOnly. Deactivation is scheduled only while the object is active.
  /// </summary>
  public void HideMapView()
  {
    HideMap();
    _animator.speed = 1;
    if (gameObject.activeSelf)
      _deactivate.Do(0.6f);
    _mapView = MapView.Off;
    Cursor.visible = false;

    if (OnMenuNavigate != null)
    {
      OnMenuNavigate();
    }
  }

  /// <summary>
  /// Closes at most one layer, and the panel comes before the map.
  /// </summary>
  public void HideOneOverlay()
  {
    if (_openPanel != null)
    {
      HidePanel();
    }
    else if (_mapView != MapView.Off)
    {
      HideMap();
    }
  }

  /// <summary>
  /// OnMenuHide fires before any overlay closes. Since HidePanel runs here, the HidePanel inside
  /// the interactable setter later has nothing to close.
  /// </summary>
  public void Hide()
  {
    if (OnMenuHide != null)
    {
      OnMenuHide();
    }

    HidePanel();
    HideMap();

    closeSound.Play();

    if (_menuMusicEmitter != null)
    {
      _menuMusicEmitter.FadeOut(0.8f);
      // Cleared so that a later Hide won't fade the same emitter again.
      _menuMusicEmitter = null;
    }

    _animator.speed = 1;
    _animator.SetTrigger(APOut);

    interactable = false;
    Cursor.visible = false;

    _deactivate.Do(0.6f);
  }

  /// <summary>
  /// Unlike Hide, this leaves _menuMusicEmitter set, and it expects Show to have stored an emitter.
  /// </summary>
  public void StopMenuMusic()
  {
    _menuMusicEmitter.FadeOut(0.8f);
  }

  void Deactivate()
  {
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Replaces _openPanel without fading out any panel already recorded there. FadePanel selects the
  /// first Selectable once the fade-in ends.
  /// </summary>
  private void ShowPanel(CanvasGroup panel)
  {
    _openPanel = panel;
    panel.gameObject.SetActive(true);
    panel.interactable = true; 
    StartCoroutine(FadePanel(panel, 1, 0.2f));

    if (OnMenuNavigate != null)
    {
      OnMenuNavigate();
    }
  }

  private void HidePanel()
  {
    if (_openPanel != null)
    {
      StartCoroutine(FadePanel(_openPanel, 0, 0.2f));
      // Cleared before the fade ends so that FadePanel can tell whether the panel was reopened in
      // the meantime.
      _openPanel = null;

      // Focus returns to whichever layer remains: the map's action button while the map is shown,
      // otherwise Continue.
      if (_mapView != MapView.Off)
      {
        _lastSelected = map.actionButton.gameObject;
        _eventSystem.SetSelectedGameObject(map.actionButton.gameObject);
      }
      else
      {
        _lastSelected = continueButton.gameObject;
        _eventSystem.SetSelectedGameObject(continueButton.gameObject);
      }

      if (OnMenuNavigate != null)
      {
        OnMenuNavigate();
      }
    }
  }

  /// <summary>
  /// Uses unscaled time, so the fade still runs when the time scale is 0. Mathf.Lerp clamps t, so
  /// an overshoot on the last frame does not push alpha past the target.
  /// </summary>
  IEnumerator FadePanel(CanvasGroup panel, float targetAlpha, float duration)
  {
    float elapsed = 0;
    float startAlpha = panel.alpha;
    while (elapsed < duration)
    {
      elapsed += Time.unscaledDeltaTime;
      float t = elapsed / duration;
      panel.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
      yield return null;
    }
    panel.alpha = targetAlpha;

    // Deactivates the panel only when the fade-out has fully finished and it was not opened again.
    if (targetAlpha == 0 && panel != _openPanel)
    {
      panel.gameObject.SetActive(false);
      panel.interactable = false;
    }

    // Only fade-ins move focus, and they record the target in _lastSelected so selecting it plays
    // no sound.
    if (targetAlpha == 1)
    {
      Selectable selectable = panel.GetComponentInChildren<Selectable>();
      _lastSelected = selectable.gameObject;
      selectable.Select();
    }
  }

  /// <summary>
  /// Restores the map button's alpha, which OnButtonMap faded to 0.
  /// </summary>
  public void HideMap()
  {
    if (_mapView != MapView.Off)
    {
      mapButton.GetComponent<Image>().CrossFadeAlpha(1, 0.1f, true);
      map.Hide();
      _mapView = MapView.Off;

      _lastSelected = continueButton.gameObject;
      _eventSystem.SetSelectedGameObject(continueButton.gameObject);

      if (OnMenuNavigate != null)
      {
        OnMenuNavigate();
      }
    }
  }

  /// <summary>
  /// While a panel is open, selections outside it are ignored, so they neither update _lastSelected
  /// nor play a sound.
  /// </summary>
  public void OnSelect(BaseEventData eventData)
  {
    if (_lastSelected != eventData.selectedObject)
    {
      if (_openPanel == null || eventData.selectedObject.transform.IsChildOf(_openPanel.transform))
      {
        _lastSelected = eventData.selectedObject;
        selectSound.Play();
      }
    }
  }

	/// <summary>
	/// Hover sounds play only while the menu is interactable, once for each element entered.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (_interactable && _lastSelected != eventData.pointerEnter)
		{
			_lastSelected = eventData.pointerEnter;
			selectSound.Play();
		}
	}

	/// <summary>
	/// Clearing this lets re-entering the same element play the sound again.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		_lastSelected = null;
	}

	public void OnMove()
  {
  }

  /// <summary>
  /// Priority order: open panel, then a map opened from the menu, then hiding the menu if the game
  /// is in menu state. In MapOnly, cancel falls through to the menu-state check.
  /// </summary>
  public void OnCancel()
  {
    Debug.LogFormat("Menu OnCancel");

    if (_interactable)
    {
      if (_openPanel != null)
      {
        HidePanel();
      }
      else if (_mapView == MapView.FromMenu)
      {
        // Instead of going back to the menu, close the world map
        HideMap();
      }
      else if (Managers.game.menuState == Game.MenuState.Menu)
      {
        Managers.game.HideMenu();
      }
    }
  }

  public void OnButtonContinue()
  {
    buttonPressSound.Play();
    Managers.game.HideMenu();
  }

  public void OnButtonOptions()
  {
    buttonPressSound.Play();
    ShowPanel(optionsPanel);
  }

  public void OnButtonHideCurrentPanel()
  {
    buttonPressSound.Play();
    if (_openPanel != null)
    {
      HidePanel();
    }
  }

  public void OnButtonNewGame()
  {
    buttonPressSound.Play();
    // Queues the first land before the confirmation panel opens, and OnButtonNewGameConfirmed
    // later restarts.
    Managers.unlocks.QueueNewGame(Land.One);
    ShowPanel(confirmNewGamePanel);
  }

  public void OnMapActionButton()
  {
    // Opens the same confirmation panel without playing a sound or queuing a land here.
    ShowPanel(confirmNewGamePanel);
  }

  public void OnButtonNewGameConfirmed()
  {
    // The menu starts closing before the restart begins.
    Hide();

    buttonPressSound.Play();
    Managers.game.Restart();
  }

  public void OnButtonSaveAndQuit()
  {
    buttonPressSound.Play();

    // Nothing is saved once the game has ended. The game exits only if the save callback reports
    // success.
    if (Managers.game.state != Game.State.Ended)
    {
      Managers.saves.Save(PersistentManager.AutoSaveSlotName, (bool success) => { if (success) Managers.game.Exit(); });
    }
  }

  public void OnButtonAchievements()
  {
    Engagement.instance.ShowAchievements();
  }

  public void OnButtonLeaderboards()
  {
    Engagement.instance.ShowLeaderboards();
  }

  public void OnButtonCreditsPlay()
  {
    buttonPressSound.Play();
    Managers.game.ShowCredits(true);
  }

  public void OnButtonSwitchPlayer()
  {
    buttonPressSound.Play();
    Engagement.instance.RequestSignIn();
  }

  public void OnButtonNextLanguage()
  {
    buttonPressSound.Play();
    Language.SetNextLanguage();
  }

  public void OnButtonPreviousLanguage()
  {
    buttonPressSound.Play();
    Language.SetPreviousLanguage();
  }

  public void OnButtonZoomUp()
  {
    // The Zoom label picks up the new value in the next Update.
    Managers.screen.zoom++;
    buttonPressSound.Play();
  }

  public void OnButtonZoomDown()
  {
    Managers.screen.zoom--;
    buttonPressSound.Play();
  }

  public void OnButtonSoundDown()
  {
    // Steps of 0.1 match the tenths shown by Update.
    Managers.audioManager.soundVolume -= 0.1f;
    buttonPressSound.Play();
  }

  public void OnButtonSoundUp()
  {
    Managers.audioManager.soundVolume += 0.1f;
    buttonPressSound.Play();
  }

  public void OnButtonMusicUp()
  {
    Managers.audioManager.musicVolume += 0.1f;
    buttonPressSound.Play();
  }

  public void OnButtonMusicDown()
  {
    Managers.audioManager.musicVolume -= 0.1f;
    buttonPressSound.Play();
  }

  public void OnToggleFullScreen(bool enabled)
  {
    buttonPressSound.Play();
    Managers.screen.SetFullScreen(enabled);
  }

  public void OnButtonMap()
  {
    // Fades the map button out, and HideMap fades it back. FromMenu makes cancel close only the
    // map.
    mapButton.GetComponent<Image>().CrossFadeAlpha(0, 0.2f, true);
    _mapView = MapView.FromMenu;
    map.Show(Map.Mode.NewGame);

    if (OnMenuNavigate != null)
    {
      OnMenuNavigate();
    }
  }

  public void OnButtonSetBlazon()
  {
    buttonPressSound.Play();
    CoatOfArms coatOfArms = CoatOfArms.ParseBlazon(blazonInput.text);
    // A null parse leaves the coat of arms unchanged and the panel open.
    if (coatOfArms != null)
    {
      Managers.kingdom.coatOfArms = coatOfArms;
      if (_openPanel != null)
      {
        HidePanel();
      }
    }
  }

	public void OnInputBlazonChanged()
  {
    // Upper-case display is funny, but allows a single subicon to be upper- or lower-case
    blazonInput.text = blazonInput.text.ToUpper();
  }

  /// <summary>
  /// Hides the menu, then loads a bundled save asset through Loader.
  /// </summary>
  public void OnButtonLoadA()
  {
    Managers.game.HideMenu();
    TextAsset textAsset = Resources.Load<TextAsset>("Saves/Test Save A");
    Loader.instance.LoadIncluded(textAsset);
  }
}
