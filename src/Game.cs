/*
 * Runs one play session from scene load to game over. Init lowers quality when needed, finds the
 * scene objects and input player, and covers the screen with a black curtain. OnLevelLoaded picks
 * the control hints and, when no Loader exists, calls StartGame, which either runs the intro or
 * goes straight to Playing. Update and the touch entry points send input according to state and
 * menuState. EndGame records results and starts a timed coroutine that ends on the map. Only the
 * land is saved, and ApplyData must run after Init and before StartGame for a loaded game to skip
 * the starting coins and the intro.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Game : Manager, IPersistent
{
    public enum State
    {
        Loading,
        Intro,
        Playing,
        Ended,
        Quitting
    }

    public enum Result
    {
        Won,
        Lost
    }

    /// <summary>
    /// ModalMap is set only by EndGameSequence, and the menu button in Update has no branch for it,
    /// so the button does nothing there.
    /// </summary>
    public enum MenuState
    {
        None,
        Menu,
        Credits,
        ModalMap
    }

    /// <summary>
    /// Returned by TapStarted to say what a touch landed on.
    /// </summary>
    public enum WorldTapObject
    {
        OpenSpace,
        Coin,
        Payable
    }

    [Header("Version")] public string version = "1.0.2";

    /// <summary>
    /// OnGameStart is raised at the end of StartGame, and OnGameEnd is raised in EndGame after
    /// stats and unlocks are recorded.
    /// </summary>
    public static event Action OnGameEnd;
    public static event Action OnGameStart;

    /// <summary>
    /// Incremented by every Init; being static, it keeps counting across scene loads in the same
    /// process.
    /// </summary>
    public static int numberOfPlaythroughsInSession;

    /// <summary>
    /// Written when a game is lost and read by Ghost.Awake, so the next guide ghost looks like the
    /// ruler who just lost.
    /// </summary>
    public const string PPPreviousPlayerStored = "PreviousPlayerStored";
    public const string PPPreviousPlayerColor = "PreviousPlayerColor";
    public const string PPPreviousPlayerModel = "PreviousPlayerModel";

    public int revision;
    
    [Header("Settings")] public bool forceLowQuality;
    public bool resetUnlocksOnRestart;
    /// <summary>
    /// Compared by exact equality in OnLevelLoaded, so a value with several flags set falls through
    /// to joystick detection; Update tests only the Keyboard bit.
    /// </summary>
    [EnumFlagDropdown]
    public ControlScheme controlSchemes;
    public Land playLandInEditor;

    public AudioEmitter gameOverSound;
    public AudioEmitter victoryMusic;
    public AudioEmitter creditsMusic;

    public InterfaceOverlay interfaceOverlay { get; private set; }
    public Result result { get; private set; }
    public State state { get; private set; }
    public MenuState menuState { get; private set; }
    public Land currentLand { get; private set; }
    public LevelConfig currentLevelConfig { get; private set; }
    public bool highQuality { get; private set; }
    public Menu menu { get { return _menu; } }

    private Menu _menu;
    
    private IntroSequence _introSequence;
    private Loader _loader;
    private SpriteFX _curtain;
    private MainCamera _mainCamera;
    private Camera _mainCameraComponent;
    private Credits _credits;
    private TouchHints _touchHints;
    private GameObject _gameStartTrigger;

    private Rewired.Player _rewired;
    /// <summary>
    /// Set by Update or ShortTap while Ended, and polled once per frame by EndGameSequence.
    /// </summary>
    private bool _continueButtonPressed;
    /// <summary>
    /// Seconds the skip action has been held in the current attempt; it resets to zero on release.
    /// </summary>
    private float _skipHoldDuration;
    private bool _inputDeviceIdentified;
    private bool _keyboardWasUsed;
    private bool _controllersChecked;
    /// <summary>
    /// Once set, Update treats it as a held skip button, so the intro still aborts after
    /// skipButtonHoldDuration seconds and not immediately.
    /// </summary>
    private bool _abortIntro;

    /// <summary>
    /// Cleared by Init and set by ApplyData; StartGame reads it to tell a fresh game from a loaded
    /// one.
    /// </summary>
    private bool wasLoaded;

    private IControllable _currentControllable;
    /// <summary>
    /// Set by HideMenu and cleared at the end of every Update, so the press that closes the menu is
    /// not passed to the controllable in the same frame.
    /// </summary>
    private bool _skipInputFrame;

    public override void Init()
    {
        numberOfPlaythroughsInSession++;
        wasLoaded = false;
        
        // Determine quality level
        highQuality = true;
        // An SDK level below 21 or forceLowQuality turns highQuality off, and the quality setting
        // then drops by a single step.
        if (Util.GetSDKLevel() < 21)
        {
            highQuality = false;
        }

        if (forceLowQuality)
        {
            highQuality = false;
        }
        if (!highQuality)
        {
            QualitySettings.DecreaseLevel();    
        }
        
        Assert.raiseExceptions = true;
        AudioPool.Clean();

        menuState = MenuState.None;
        state = State.Loading;

        _curtain = Require.UniqueGameObjectWithTag("Curtain").GetComponent<SpriteFX>();
        // Fully opaque black, so the scene stays hidden until StartGame fades the curtain out.
        _curtain.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 1);
        
        Cursor.visible = false;

        interfaceOverlay = FindObjectOfType<InterfaceOverlay>();
        interfaceOverlay.gameObject.SetActive(false);
        
        _touchHints = FindObjectOfType<TouchHints>();

        _menu = Menu.instance;
        
        _mainCamera = Require.Component<MainCamera>(Camera.main);
        _mainCameraComponent = Require.Component<Camera>(_mainCamera);

        _introSequence = Require.Component<IntroSequence>(this);

        _rewired = Rewired.ReInput.players.GetPlayer(0);
        _credits = Credits.instance;
        
        Rewired.ReInput.ControllerConnectedEvent += HandleControllerConnectedEvent;

        _loader = FindObjectOfType<Loader>();

        // Default land; ApplyData replaces it when a save is restored.
        SetCurrentLand(Land.One);
    }

    /// <summary>
    /// StartGame spawns coins and runs the intro only for a fresh game. The intro also needs the
    /// TriggerGameStart object found in OnLevelLoaded; without it the game goes straight to Playing
    /// and the tutorial is marked complete.
    /// </summary>
    public void StartGame()
    {
        if (!wasLoaded)
        {
            Managers.kingdom.SpawnStartingCoins();
        }
        
        if (!wasLoaded && _gameStartTrigger != null)
        {
            _introSequence.RunIntro();
            state = State.Intro;
            Managers.tutorial.StartTutorial();
        }
        else
        {
            state = State.Playing;

            Managers.tutorial.CompleteTutorial();
        }

        if (_curtain.gameObject.activeInHierarchy)
        {
            // Fades out over 4 seconds and then deactivates the curtain.
            _curtain.FadeOut(4.0f, SpriteFX.EndAction.Deactivate);
        }

        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    /// <summary>
    /// Casts the land to an index into levelConfigs. An expo run uses the single expo config
    /// whatever the land.
    /// </summary>
    public void SetCurrentLand(Land land)
    {
        currentLand = land;

        if (Managers.director.doExpoRun == false)
        {
            currentLevelConfig = Managers.holder.levelConfigs[(int) land];
        }
        else
        {
            currentLevelConfig = Managers.holder.expoLevelConfig;
        }
    }

    public override void OnLevelLoaded()
    {
        Managers.stats.SetStat(Stat.Land, (int) currentLand);
        // Null when the scene has no such object, which makes StartGame skip the intro.
        _gameStartTrigger = GameObject.FindGameObjectWithTag("TriggerGameStart");

        if (controlSchemes == ControlScheme.Keyboard)
        {
            Language.SetKeyboard();
        }
        else if (controlSchemes == ControlScheme.Xbox)
        {
            Language.SetXbox();
        }
        else if (controlSchemes == ControlScheme.PS)
        {
            Language.SetPS();
        }
        else if (controlSchemes == ControlScheme.Touch)
        {
            Language.SetTouch();
        }
        else if (controlSchemes == ControlScheme.SiriRemote)
        {
            Language.SetSiriRemote();
        }
        else
        {
            // No exact scheme matched, so hints follow the first connected joystick, and
            // _controllersChecked lets Update switch to keyboard hints on the first arrow key.
            var joysticks = _rewired.controllers.Joysticks;
            if (joysticks.Count > 0)
            {
                Language.SetController(joysticks[0]);
            }

            _controllersChecked = true;
        }

        var loader = FindObjectOfType<Loader>();
        // StartGame is called here only when the scene has no Loader; otherwise this method does
        // not start the game.
        if (loader == null)
        {
            StartGame();
        }
    }

    public void SetState(State newState)
    {
        state = newState;
    }

    void OnApplicationQuit()
    {
        state = State.Quitting;
    }

    private void Update()
    {
        // Menu navigation.
        if (state == State.Playing || state == State.Intro)
        {
            // Action 5 opens the menu when none is shown, aborts credits, closes the menu at its
            // top level, or backs out one overlay. It does nothing while the menu is not
            // interactable.
            if (_rewired.GetButtonDown(5))
            {
                if (menuState == MenuState.None)
                {
                    ShowMenu();
                }
                else if (menuState == MenuState.Credits)
                {
                    _credits.Abort();
                }
                else if (menuState == MenuState.Menu)
                {
                    if (_menu.interactable)
                    {
                        if (_menu.atTopLevel)
                        {
                            HideMenu();
                        }
                        else
                        {
                            _menu.HideOneOverlay();
                        }
                    }
                }
            }
        }

        // End screen interaction.
        if (state == State.Ended)
        {
            // Either action 1 or axis 0 held for more than 0.1 s counts as continue.
            if (_rewired.GetButtonDown(1) || _rewired.GetAxisTimeActive(0) > 0.1f)
            {
                _continueButtonPressed = true;
            }
        }

        // intro skip button
        if (state == State.Intro)
        {
            // While skip is held, curtain alpha follows the hold fraction. For example, with a 2 s
            // hold duration, 0.5 s of holding gives alpha 0.25, and a new 1 s fade restarts every
            // frame. Passing the full duration aborts the intro, and the new Playing state ends
            // this block.
            if (_rewired.GetButton(1) || _abortIntro)
            {
                _skipHoldDuration += Time.deltaTime;
                if (_skipHoldDuration > _introSequence.skipButtonHoldDuration)
                {
                    AbortIntroAndTutorial();
                }
                else
                {
                    _curtain.gameObject.SetActive(true);
                    _curtain.alpha = _skipHoldDuration / _introSequence.skipButtonHoldDuration;
                    _curtain.FadeOut(1.0f, SpriteFX.EndAction.Deactivate);
                }
            }
            else
            {
                _skipHoldDuration = 0;
            }

            // A raw move on axis 0 held for more than 0.1 s tells the intro that the player tried
            // to move.
            if (_rewired.GetAxisRawTimeActive(0) > 0.1f)
            {
                _introSequence.PlayerTriedToMove();
            }
        }

        // Input for playable
        if (state == State.Playing)
        {
            // Input goes to the controllable only while Playing, with no menu open and no skipped
            // frame.
            if (menuState == MenuState.None)
            {
                if (!_skipInputFrame)
                {
                    if (_currentControllable != null)
                    {
                        _currentControllable.ReceiveInput(_rewired);
                    }
                }
            }
        }

        // Switch to keyboard hints when receive input
        if (!_keyboardWasUsed && _controllersChecked)
        {
            if ((int) (controlSchemes & ControlScheme.Keyboard) > 0)
            {
                if (Input.GetKey(KeyCode.RightArrow) || 
                    Input.GetKey(KeyCode.LeftArrow) || 
                    Input.GetKey(KeyCode.UpArrow) || 
                    Input.GetKey(KeyCode.DownArrow)                    
                )
                {
                    Language.SetKeyboard();
                    _keyboardWasUsed = true;
                }
            }

        }

        _skipInputFrame = false;
    }

    /// <summary>
    /// The previous controllable is released before the new one is stored; passing null leaves
    /// nothing receiving input, which EndGame uses.
    /// </summary>
    public void SendInputTo(IControllable controllable)
    {
        if (_currentControllable != null)
        {
            _currentControllable.ReleaseInput();
        }
        _currentControllable = controllable;
    }

    public void AbortIntro()
    {
        _abortIntro = true;
    }

    public void RerollPlayer()
    {
        if (_loader != null)
        {
            _loader.TryRerollPlayer();
        }
    }

    /// <summary>
    /// Completes the tutorial, then moves the player to the start trigger's x while keeping y and
    /// z, and snaps the camera to the player. It needs _gameStartTrigger, which is always set when
    /// the intro ran.
    /// </summary>
    private void AbortIntroAndTutorial()
    {
        Managers.tutorial.CompleteTutorial();
        _introSequence.AbortIntro();

        state = State.Playing;
        var pos = Managers.kingdom.player.transform.position;
        pos.x = _gameStartTrigger.transform.position.x;
        Managers.kingdom.player.transform.position = pos;
        _mainCamera.SetTarget(Managers.kingdom.player.gameObject, true, true);
        state = State.Playing;
        Managers.director.playing = true;
    }


    /// <summary>
    /// TapStarted converts the tap to world space and checks the Coins layer within the radius. If
    /// the coin is closer than maxCoinPickupDistance horizontally, anyone may pick it up and a
    /// pickup is tried. A failed pickup or a far coin makes the coin bounce, and both cases return
    /// Coin. Otherwise a tap within 1.5 units of the selected payable's coin slot pays it. For
    /// example, a slot at (10,2) and a tap at (10.9,2.9) are about 1.27 apart, so the result is
    /// Payable. Anything else, including any tap outside Playing or with a menu open, returns
    /// OpenSpace.
    /// </summary>
    public WorldTapObject TapStarted(Vector2 position, float radius)
    {        
        if (state == State.Playing)
        {
            if (menuState == MenuState.None)
            {
                position = _mainCameraComponent.ScreenToWorldPoint(position);

                var player = Managers.kingdom.player;
                var radiusCollider = Physics2D.OverlapCircle(position, radius, LayerMask.GetMask("Coins"));
                if (radiusCollider != null)
                {
                    var coin = radiusCollider.GetComponent<Coin>();
                    // short range drop pickup on to pile
                    if (Mathf.Abs(player.transform.position.x - radiusCollider.transform.position.x) < Managers.touchControls.maxCoinPickupDistance)
                    {
                        coin.pickUpPolicy = Droppable.PickUpPolicy.Anybody;
                        if (player.TryPickupCoin(radiusCollider.gameObject))
                        {
                            return WorldTapObject.Coin;
                        }
                    }

                    // otherwise bounce the coin
                    coin.Bounce();
                    return WorldTapObject.Coin;
                }

                if (player.selectedPayable != null)
                {
                    var payable = player.selectedPayable;
                    Vector2 coinSlotPosition = payable.transform.TransformPoint(payable.floatingCoinPosition);

                    if ((position - coinSlotPosition).magnitude < 1.5f)
                    {
                        player.AddCoinToSelectedPayable();
                        return WorldTapObject.Payable;
                    }
                }
            }
        }


        return WorldTapObject.OpenSpace;
    }

    /// <summary>
    /// Checked in priority order: Ended, then Credits, then Playing. A Player drops a coin, a
    /// TeleporterExit teleports, and other controllables ignore the tap.
    /// </summary>
    public void ShortTap(Vector2 position)
    {
        if (state == State.Ended)
        {
            _continueButtonPressed = true;
        }
        else if (menuState == MenuState.Credits)
        {
            _credits.Abort();
        }
        else if (state == State.Playing)
        {
            var player = _currentControllable as Player;
            if (player != null)
            {
                player.TryDropCoin();
            }
            else
            {
                var teleporterExit = _currentControllable as TeleporterExit;
                if (teleporterExit != null)
                {
                    teleporterExit.DoTeleport();
                }
            }
        }
    }
        
    public void StartTime()
    {
        Managers.director.playing = true;
    }
    
    /// <summary>
    /// Hides the UI and fades in the curtain before reloading, with state set to Quitting.
    /// </summary>
    public void Restart()
    {
        interfaceOverlay.Hide(0.5f);
        _touchHints.Hide();
        _curtain.FadeIn(0.7f);
        Managers.audioManager.FadeCurrentTrack();
        HideMenu();
        if (resetUnlocksOnRestart)
        {
            Managers.unlocks.ResetAll();
        }

        state = State.Quitting;
        Managers.audioManager.MuteGameSound();
        // ShowMenu sets the time scale to 0, so it is restored before loading.
        Time.timeScale = 1;
        
        Loader.instance.Load(false);
    }

    /// <summary>
    /// Same as Restart but without the UI and curtain fades, and it calls Load with true.
    /// </summary>
    public void RestartAndLoad()
    {
        HideMenu();
        if (resetUnlocksOnRestart)
        {
            Managers.unlocks.ResetAll();
        }

        state = State.Quitting;
        Time.timeScale = 1;
        Managers.audioManager.MuteGameSound();
        Loader.instance.Load(true);
    }

    /// <summary>
    /// Static entry point that opens the menu only while Playing with no menu shown; unlike the
    /// button in Update, it does nothing during the intro.
    /// </summary>
    public static void ShowMenuIfInGame()
    {
        if (Managers.game != null)
        {
            if (Managers.game.state == Game.State.Playing)
            {
                if (Managers.game.menuState == Game.MenuState.None)
                {
                    Managers.game.ShowMenu();
                }
            }
        }
    }
    
    /// <summary>
    /// Pauses the game by freezing time and pausing and muting audio; HideMenu undoes each step.
    /// </summary>
    public void ShowMenu()
    {
        menuState = MenuState.Menu;
        Managers.audioManager.Pause();
        Managers.audioManager.MuteGameSound();
        Time.timeScale = 0;
        _menu.Show();
    }

    public void HideMenu()
    {
        // Does nothing when no menu is open, so a repeated call does not resume audio or skip an
        // input frame again.
        if (menuState != MenuState.None)
        {
            menuState = MenuState.None;
            Managers.audioManager.Resume();
            Managers.audioManager.MuteNone();
            Time.timeScale = 1;
            _menu.Hide();
            _skipInputFrame = true;
        }
    }

    public void SetMenuInteractable(bool interactable)
    {
        _menu.interactable = interactable;
    }

    /// <summary>
    /// EndGame sets Ended first, then releases input and records the result.
    /// </summary>
    public void EndGame(Result result)
    {
        state = State.Ended;
        Time.timeScale = 1;
        this.result = result;
        SendInputTo(null);
        Managers.stats.SetBool(Stat.Won, result == Result.Won);

        // make the ghosts exit.
        Managers.enemies.Retreat();

        // Unlock the next Land
        Managers.unlocks.UnlockAndQueueNextLand();

        // stop playing and end the game
        Managers.director.playing = false;
        // Keeps the lowest day count per land as the fastest escape; a land after Five records
        // nothing.
        if (result == Result.Won)
        {
            if (currentLand == Land.One)
            {
                Managers.stats.SetMin(Stat.FastestEscapeLandOne, Managers.kingdom.day);
            }
            else if (currentLand == Land.Two)
            {
                Managers.stats.SetMin(Stat.FastestEscapeLandTwo, Managers.kingdom.day);
            }
            else if (currentLand == Land.Three)
            {
                Managers.stats.SetMin(Stat.FastestEscapeLandThree, Managers.kingdom.day);
            }
            else if (currentLand == Land.Four)
            {
                Managers.stats.SetMin(Stat.FastestEscapeLandFour, Managers.kingdom.day);
            }
            else if (currentLand == Land.Five)
            {
                Managers.stats.SetMin(Stat.FastestEscapeLandFive, Managers.kingdom.day);
            }
        }
        
        if (OnGameEnd != null)
        {
            OnGameEnd();
        }
        
        // On a loss, the ruler's model and banner colour are stored for the next Ghost.
        if (result == Result.Lost)
        {
            // Delete the auto save when player loses
            Managers.saves.DeleteSavedGame(PersistentManager.AutoSaveSlotName);

            gameOverSound.Play();
            
            // Post to the settings so main menu knows player 1 was last controlled by player 
            PrefsStore.SetInt(PPPreviousPlayerStored, 1);
            PrefsStore.SetInt(PPPreviousPlayerModel, (int)Managers.kingdom.player.model);
            PrefsStore.SetString(PPPreviousPlayerColor, ColorFunctions.ColorToHex(Managers.kingdom.coatOfArms.primaryColor));
        }
        else
        {
            // Land Five gets no victory track because EndGameSequence starts the credits music
            // instead.
            if (currentLand != Land.Five)
            {
                Managers.audioManager.PlayTrack(victoryMusic);
            }
        }
            
        StartCoroutine(EndGameSequence());
    }

    /// <summary>
    /// Shows the vignette and waits 4 s. On a loss it follows the player for 1 s more. It then
    /// shows the day count and result and waits 3 s. A win on Land Five adds 2 s, hides the overlay
    /// and starts the credits. Continue is first accepted after 7 s on a win, 8 s on a loss, and 9
    /// s on a Land Five win. The waits use scaled time, which EndGame set to 1.
    /// </summary>
    IEnumerator EndGameSequence()
    {
        interfaceOverlay.ShowVignette();
        yield return new WaitForSeconds(4.0f);

        if (result == Result.Lost)
        {
            _mainCamera.SetTarget(Managers.kingdom.player.gameObject, false);
            yield return new WaitForSeconds(1.0f);
        }

        interfaceOverlay.ShowGameOverText(Managers.kingdom.day, result);

        yield return new WaitForSeconds(3.0f);

        // special case: on land 5, you win, start credits before map
        // non-blocking
        if (currentLand == Land.Five && result == Result.Won)
        {
            yield return new WaitForSeconds(2f);
            interfaceOverlay.Hide(1f);
            ShowCredits(false);
        }

        // Wait for continue button
        _continueButtonPressed = false;
        while (!_continueButtonPressed)
        {
            yield return null;
        }

        if (_credits.playing)
        {
            _credits.Abort();
        }

        // The map opens modally, in Continue mode after a win and in Restart mode after a loss.
        if (result == Result.Won)
        {
            menuState = MenuState.ModalMap;
            _menu.ShowMapOnly(Map.Mode.Continue);
        }
        else
        {
            menuState = MenuState.ModalMap;
            _menu.ShowMapOnly(Map.Mode.Restart);
        }
    }
    
    /// <summary>
    /// ShowCredits takes the credits length from the first clip of creditsMusic. Only when called
    /// from the menu does it lock the menu and set Credits, so credits after a win leave menuState
    /// unchanged.
    /// </summary>
    public void ShowCredits(bool fromMenu=true)
    {
        if (fromMenu)
        {
            menuState = MenuState.Credits;
            _menu.interactable = false;
            _menu.StopMenuMusic();
            Cursor.visible = false;
        }
        _credits.OnCreditsDone += HandleOnCreditsDone;

        Managers.audioManager.PlayTrack(creditsMusic);
        
        _credits.Play(creditsMusic.clips[0].length, fromMenu?1:0.7f);
    }

    void HandleOnCreditsDone()
    {
        Managers.audioManager.FadeCurrentTrack();
        // Unsubscribes so the handler added by ShowCredits does not stack on later calls.
        _credits.OnCreditsDone -= HandleOnCreditsDone;
        _credits.gameObject.SetActive(false);
        // Returns to the menu only when the credits were opened from it.
        if (menuState == MenuState.Credits)
        {
            _menu.interactable = true;
            Cursor.visible = true;
            menuState = MenuState.Menu;
        }
    }

    void HandleControllerConnectedEvent(Rewired.ControllerStatusChangedEventArgs args)
    {
        var controller = Rewired.ReInput.controllers.GetController(args.controllerType, args.controllerId);
        Rewired.ReInput.players.Players[0].controllers.AddController(controller, false);

        // Hints switch to the new joystick on the first connection, or when it is the only
        // joystick.
        if (!_inputDeviceIdentified || _rewired.controllers.Joysticks.Count == 1)
        {
            Language.SetController(Rewired.ReInput.controllers.GetJoystick(args.controllerId));
            _inputDeviceIdentified = true;
        }
    }
    
    public void Exit()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// Only the current land is saved.
    /// </summary>
    object IPersistent.RetrieveData()
    {
        var data = new GameData();
        data.land = currentLand;
        return data;
    }

    void IPersistent.ApplyData(object data)
    {
        var gameData = data as GameData;
        // Runs SetCurrentLand so the level config matches the saved land, and marks the game as
        // loaded for StartGame.
        SetCurrentLand(gameData.land);
        wasLoaded = true;
    }
}
