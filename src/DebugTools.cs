/*
 * Runs an in-game debug menu. Every frame it records the frame rate into a ring buffer, shows the
 * average and minimum, and polls keyboard shortcuts. While the menu is open it also refreshes
 * status text and toggle labels from static debug flags and managers. Visibility follows a state
 * value that only SetState changes: from the starting Hidden state the menu opens only after seven
 * quick presses of the debug action, while from Closed a single press toggles it. Opening fetches
 * the main camera and stat names and starts a once-per-second stats refresh, so the camera
 * handlers rely on the menu having been opened at least once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Rewired;

public class DebugTools : MonoBehaviour {

	/// <summary>
	/// Prefabs offered by the spawn panel; Awake sorts this list in place and makes one button per
	/// non-null entry.
	/// </summary>
	public List<GameObject> spawnablePrefabs;

	[Header("Links")]
	public GameObject mainControls;
	public Text FPSText;
	public Text minFPSText;
	public Text timeScaleText;
	public Text timeText;
	public Text statusText;
	public Text screenText;
	public Text statNamesText;
	public Text statValuesText;
	public Text directorStatusText;
	public Text consoleText;

	public GameObject actionsPanel;
	public GameObject spawnPanel;
	public GameObject savesPanel;
	public GameObject directorPanel;
	public GameObject blenderPanel;
	public GameObject cameraPanel;
	public GameObject statsPanel;

	// Buttons with dynamic state
	public CanvasGroup inGameButton;
	public Button dayNightPlayingButton;
	public Button showCoinBagButton;
	public Button showHighlightsButton;
	public Button spawningEnabledButton;
	public Button taxesEnabledButton;
	public Button showFPSButton;
	public Button removeSteedButton;
	public Button titlePreservedButton;
	public Button brightForestButton;
	public Button disableMovementButton;
	public Button disableFogButton;
	public Button infiniteStaminaButton;
	public Button disableDayCounterButton;

	// Gyroscope debug
	public Slider gyroGravityX;
	public Slider gyroGravityY;
	public Slider gyroGravityZ;
	public Slider gyroRotX;
	public Slider gyroRotY;
	public Slider gyroRotZ;

	EventSystem _eventSystem;
	/// <summary>
	/// Ring buffer of the last MaxFPSSamples frame rates, each computed as 1 / unscaled frame time;
	/// _fpsArrayIndex is the slot the next sample overwrites.
	/// </summary>
	float[] _fps;
	const int MaxFPSSamples = 90;
	/// <summary>
	/// Rewired action id polled each frame for presses that open or close the menu.
	/// </summary>
	const int OpenDebugToolsAction = RewiredAxis.Debug;
	int _fpsArrayIndex;
	/// <summary>
	/// Counts Timescale presses; TimeScales is indexed by this value modulo its length.
	/// </summary>
	int _timeScaleIndex;
	/// <summary>
	/// The single panel currently active; ShowPanel hides it before activating the next one, and it
	/// stays set while the menu is closed.
	/// </summary>
	GameObject _openPanel;
	/// <summary>
	/// Last object made by SpawnPrefab, used by the lock and control buttons; null until something
	/// is spawned.
	/// </summary>
	GameObject _lastSpawned;
	Rewired.Player _rewired;
	MainCamera _camera;
	/// <summary>
	/// Camera x stored by OnButtonSetPin, used as the pan target and as the point where an
	/// unlock-at-pin fires.
	/// </summary>
	float _panPin;


	/// <summary>
	/// Camera x positions for slots 0 to 4, bound to keys 1 to 5; slots never saved hold 0.
	/// </summary>
	float[] _camPos = new float[5];
	/// <summary>
	/// Speeds cycled by OnButtonTimescale; the first press moves to index 1, so the order seen is
	/// 2, 3, 0.5, then 1.
	/// </summary>
	readonly float[] TimeScales = { 1, 2, 3, 0.5f };

	enum State {
		Hidden,		// No input or FPS
		Closed,		// Only FPS
		ClosedWithFPS, // The FPS, but also input because the player selected it
		Open,		// Menu open
	}
	/// <summary>
	/// Starts as Hidden, the enum's first value, so the menu begins by needing the multi-press
	/// opening.
	/// </summary>
	State _state;
	/// <summary>
	/// Presses counted while the state is neither Open nor Closed; reset when _openButtonTimeout
	/// runs out or when the count reaches seven.
	/// </summary>
	int _openButtonPressed;
	/// <summary>
	/// Seconds left to finish the press sequence; each press adds 0.3 and Update drains it in
	/// unscaled time.
	/// </summary>
	float _openButtonTimeout;

	bool _hidden;
	bool _showFPS;
	/// <summary>
	/// Set by OnButtonUnlockAtPin; Update clears it once the camera comes within 0.1875 units of
	/// _panPin.
	/// </summary>
	bool _unlockCameraAtPin;

	void Awake() {
		_eventSystem = FindObjectOfType<EventSystem>();
		_fps = new float[MaxFPSSamples];
		_rewired = ReInput.players.GetPlayer(0);

		// Make sure all panels are inactive
		mainControls.SetActive(false);
		actionsPanel.SetActive(false);
		spawnPanel.SetActive(false);
		savesPanel.SetActive(false);
		directorPanel.SetActive(false);
		blenderPanel.SetActive(false);
		cameraPanel.SetActive(false);
		statsPanel.SetActive(false);
		// With no panel open yet, this only activates the actions panel, making it the one shown
		// when the menu first opens.
		ShowPanel(actionsPanel);

		// Let people see FPS but don't open input until they click
		_hidden = true;
		inGameButton.alpha = _hidden ? 0 : 1;

		// Spawn panel
		Button prototype = spawnPanel.GetComponentInChildren<Button>(true);
		InitializeMultiButtonPanel(prototype, spawnablePrefabs, SpawnPrefab);

		// Blender panel
		Button blenderPrototype = blenderPanel.GetComponentInChildren<Button>(true);
		List<BlenderState> blenderStates = new List<BlenderState>(Resources.LoadAll<BlenderState>("Blender"));
		// Only weather-category blender states get buttons.
		blenderStates.RemoveAll(state => state.category != BlenderState.Category.Weather);
		InitializeMultiButtonPanel(blenderPrototype, blenderStates, PushBlenderState);

		// Send log output to debug console
		Application.logMessageReceived += HandleLog;
		consoleText.text = string.Empty;
	}

	/// <summary>
	/// Called on every SetState(Open), so the camera and stat names are fetched fresh each time the
	/// menu opens. Stat names go one per line, to sit beside the values that SlowUpdate writes one
	/// per line.
	/// </summary>
	void InitSceneLinks() {
		_camera = Require.Component<MainCamera>(Camera.main);

		statNamesText.text = string.Join("\n", Managers.stats.GetStatDisplayNames());
	}

	void OnDestroy() {
		Application.logMessageReceived -= HandleLog;
	}

	/// <summary>
	/// The newest entry goes on top. The old text is cut to its first 2000 characters before the
	/// new line is added, so the oldest output drops off the bottom; for example, a 2500-character
	/// console keeps only its first 2000 characters under the new entry.
	/// </summary>
	void HandleLog(string logString, string stackTrace, LogType type) {
		string old = consoleText.text;
		old = consoleText.text.Substring(0, old.Length < 2000 ? old.Length : 2000);
		consoleText.text = string.Format("{0}: {1}\n{2}", type, logString, old);
	}

	/// <summary>
	/// Makes one copy of the prototype for each non-null option, labelled with the option's
	/// upper-case name, and wires each copy to call onClick with that option.
	/// </summary>
	void InitializeMultiButtonPanel<T>(Button prototype, List<T> options, Action<T> onClick) where T : UnityEngine.Object
	{
		// Options are sorted by ToString before buttons are made, so the buttons appear in that
		// order; this also reorders the caller's list. Empty slots sort first and get no button.
		options.Sort((T x, T y) => string.Compare(x == null ? null : x.ToString(), y == null ? null : y.ToString()));
		foreach (var option in options)
		{
			if (option != null)
			{
				Button newButton = Instantiate(prototype);
				newButton.transform.SetParent(prototype.transform.parent, false);
				string name = option.name;
				newButton.name = name + " Button";
				newButton.GetComponentInChildren<Text>(true).text = name.ToUpper();
                // Each button's listener closes over its own local, so a click passes that
                // button's option.
                var lambdaCapture = option;
				newButton.onClick.AddListener(() => onClick(lambdaCapture));
			}
		}
		// Hidden after cloning so that only the generated buttons show.
		prototype.gameObject.SetActive(false);
	}

	/// <summary>
	/// Expects labels whose first four characters are a status prefix, which gets replaced: "[_]
	/// SHOW FPS" becomes "[X] SHOW FPS" when status is true. A label shorter than four characters
	/// makes Substring throw.
	/// </summary>
	void SetButtonToggleStatus(Button button, bool status)
	{
		var text = button.GetComponentInChildren<Text>();
		text.text = $"[{(status ? "X" : "_")}] {text.text.Substring(4)}";
	}

	/// <summary>
	/// Rebuilds the save panel: seven SAVE buttons, then seven LOAD buttons, for the automatic slot
	/// and six numbered ones. Afterwards every button that was under the parent before, the
	/// template included, is destroyed, so the template for a later call is whichever button is
	/// found first at that time.
	/// </summary>
	void ReloadSavePanel() {
		Button prototype = savesPanel.GetComponentInChildren<Button>(true);

		// Collected before cloning, so the list holds only the old buttons, template included.
		Button[] previousButtons = prototype.transform.parent.GetComponentsInChildren<Button>(true);

		string[] slotNames = { "AUTO", "SLOT1", "SLOT2", "SLOT3", "SLOT4", "SLOT5", "SLOT6" };
		foreach (string slotName in slotNames) {
			Button newButton = Instantiate(prototype);
			newButton.transform.SetParent(prototype.transform.parent, false);
			Text t = newButton.GetComponentInChildren<Text>(true);
			string name = "SAVE " + slotName;
			newButton.name = name;
			t.text = name;
			string captured = slotName;
			newButton.onClick.AddListener(() => SaveSlot(captured));
		}

		foreach (string slotName in slotNames) {
			Button newButton = Instantiate(prototype);
			newButton.transform.SetParent(prototype.transform.parent, false);
			Text t = newButton.GetComponentInChildren<Text>(true);
			string name = "LOAD " + slotName;
			newButton.name = name;
			t.text = name;
			string captured = slotName;
			newButton.onClick.AddListener(() => LoadSlot(captured));
		}

		// Destroy takes effect at the end of the frame, so the old buttons are first moved after
		// the new ones. Without this, SelectFirstPanelButton, which OnButtonSaves runs in the same
		// frame, could pick a button about to vanish.
		foreach (Button b in previousButtons) {
			b.transform.SetAsLastSibling();
			GameObject.Destroy(b.gameObject);
		}
	}

	/// <summary>
	/// Rebuilt from scratch every frame while the director panel is the stored open panel, even
	/// with the menu closed: the current day and time, then one line per director event.
	/// </summary>
	void UpdateDirectorPanel() {
		string displayString = string.Format("Day {0} {1}", Managers.director.currentDay, Util.TimeToString(Managers.director.currentTime));

		foreach (var ev in Managers.director.events) {
			displayString += "\n" + ev.ToString();
		}

		directorStatusText.text = displayString;
	}

	// Saves to named slot, does not execute immediately
	void SaveSlot(string slot) {
		Managers.saves.Save(slot);
		ReloadSavePanel();
	}

	// Executes immediately, does not save specific named slot
	void LoadSlot(string slot) {
		Managers.saves.LoadNamedSave(slot);
	}

	void Update() {
		// Update FPS array
		_fps[_fpsArrayIndex] = 1 / Time.unscaledDeltaTime;
		_fpsArrayIndex++;
		if (_fpsArrayIndex >= MaxFPSSamples) {
			_fpsArrayIndex = 0;
		}

		// Find min and average FPS
		float min = float.MaxValue;
		float sum = 0;
		// All 90 slots are averaged, including ones not yet written, which hold 0. After 45 frames
		// at 60 FPS the display shows an average of 30 and a minimum of 0 until the buffer fills.
		for (int i = 0; i < MaxFPSSamples; i++) {
			sum += _fps[i];
			min = Mathf.Min(_fps[i], min);
		}
		float average = sum / MaxFPSSamples;

		FPSText.text = $"FPS: {average:0}";
		minFPSText.text = $"MIN: {min:0}";

		// Open displays
		if (_state == State.Open) {

			timeText.text = string.Format("TIME: D{0} {1}", Managers.director.currentDay, Util.TimeToString(Managers.director.currentTime));
			statusText.text = $"{(Managers.kingdom.isSafe ? "SAFE" : "UNSAFE")}";
			screenText.text = $"SCREEN: {Screen.width}x{Screen.height} @{Managers.screen.zoom:0.0}";

			// Toggle labels are re-read from their flags every frame, so they also reflect changes
			// made by keys or other code, not only by these buttons.
			SetButtonToggleStatus(dayNightPlayingButton, Managers.director.playing);
			SetButtonToggleStatus(showCoinBagButton, !CoinBag.DebugHideCoinBag);
			SetButtonToggleStatus(showHighlightsButton, !Payable.DebugDisableHighlights);
			SetButtonToggleStatus(spawningEnabledButton, !Portal.DebugDisableSpawns);
			SetButtonToggleStatus(taxesEnabledButton, !Wallet.DebugDisableTaxes);
			SetButtonToggleStatus(showFPSButton, _showFPS);
			SetButtonToggleStatus(removeSteedButton, Player.DebugReplaceSteed);
			SetButtonToggleStatus(titlePreservedButton, Title.DebugPreserve);
			SetButtonToggleStatus(brightForestButton, Managers.ambient.debugBrightForest);
			SetButtonToggleStatus(disableMovementButton, Mover.DebugDisableMovement);
			SetButtonToggleStatus(disableFogButton, CloudController.DebugDisableClouds);
			SetButtonToggleStatus(infiniteStaminaButton, Player.DebugInfiniteStamina);
			SetButtonToggleStatus(disableDayCounterButton, InterfaceOverlay.DebugDisable);

			// Raw gyroscope gravity and rotation rate are mirrored onto sliders for inspection.
			var gyro = Input.gyro;
			gyroGravityX.value = gyro.gravity.x;
			gyroGravityY.value = gyro.gravity.y;
			gyroGravityZ.value = gyro.gravity.z;
			gyroRotX.value = gyro.rotationRate.x;
			gyroRotY.value = gyro.rotationRate.y;
			gyroRotZ.value = gyro.rotationRate.z;
		}

		// Panels that need updates
		if (_openPanel == directorPanel) {
			UpdateDirectorPanel();
		}

		// Open Debug Tools
		if (_rewired.GetButtonDown(OpenDebugToolsAction)) {
			OpenButtonPressed();
		}

		// Toggle pause
		if (_rewired.controllers.Keyboard.GetKeyDown(KeyCode.P)) {
			OnButtonTogglePause();
		}

		// Unlock Camera
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.U)) {
			OnButtonUnlockCamera();
		}

		// Teleport to stored camera position
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.Alpha1)) { OnButtonLoadCamPos(0); }
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.Alpha2)) { OnButtonLoadCamPos(1); }
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.Alpha3)) { OnButtonLoadCamPos(2); }
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.Alpha4)) { OnButtonLoadCamPos(3); }
		if (_rewired.controllers.Keyboard.GetKey(KeyCode.Alpha5)) { OnButtonLoadCamPos(4); }

		// Time until special Debug Tool opening button presses expire
		if (_openButtonPressed > 0) {
			_openButtonTimeout -= Time.unscaledDeltaTime;
			if (_openButtonTimeout <= 0) {
				_openButtonPressed = 0;
			}
			else if (_openButtonPressed >= 7) {
				SetState(State.Open);
				_openButtonPressed = 0;
			}
		}

		// Unlock camera at a specific pin position
		if (_unlockCameraAtPin) {
			// Setting the target to the camera's own x stops it where it is. For example, a pin at
			// 10 and a camera at 9.85 differ by 0.15, which is under 0.1875, so the camera is
			// fixed at 9.85.
			if (Mathf.Abs(_camera.transform.position.x - _panPin) < 0.1875f) {
				_camera.SetTarget(_camera.transform.position.x, false);
				_unlockCameraAtPin = false;
			}
		}
	}

	/// <summary>
	/// Waits one real-time second before each refresh, so values appear a second after opening.
	/// Because the loop checks the state only after refreshing, one last refresh happens after the
	/// menu closes.
	/// </summary>
	IEnumerator SlowUpdate() {
		do {
			yield return new WaitForSecondsRealtime(1);

			statValuesText.text = string.Join("\n", Managers.stats.GetStatDisplayValues());
		} while (_state == State.Open);
	}

	/// <summary>
	/// Ignored unless a game exists and is in its Playing state. Open and Closed toggle directly;
	/// any other state only counts the press toward the seven needed.
	/// </summary>
	void OpenButtonPressed() {
		if (Managers.game == null || Managers.game.state != Game.State.Playing) {
			return;
		}

		if (_state == State.Open) {
			SetState(State.Closed);
		}
		else if (_state == State.Closed) {
			SetState(State.Open);
		}
		else {
			_openButtonPressed++;
			_openButtonTimeout += 0.3f;
		}
	}

	/// <summary>
	/// Opening re-links scene objects, shows the controls and cursor, restores the focused button,
	/// and starts SlowUpdate. Closed hides the controls but leaves the cursor and in-game button
	/// visible if FPS display was toggled on. Every other state hides everything, so input is off
	/// until the multi-press sequence is done again.
	/// </summary>
	void SetState(State newState) {
		if (newState == State.Open) {
			InitSceneLinks();
			mainControls.SetActive(true);
			Cursor.visible = true;
			inGameButton.alpha = 1;
			if (_openPanel != null) {
				SelectFirstPanelButton();
			}
			StartCoroutine(SlowUpdate());
		}
		else if (newState == State.Closed) {
			// Clearing the selection means a hidden button is no longer the focused one.
			_eventSystem.SetSelectedGameObject(null);
			mainControls.SetActive(false);
			Cursor.visible = _showFPS;
			inGameButton.alpha = _showFPS ? 1 : 0;
		}
		else {
			mainControls.SetActive(false);
			Cursor.visible = false;
			inGameButton.alpha = 0;
		}
		_state = newState;
	}

	/// <summary>
	/// The selection is cleared first because the event system ignores a request to select the
	/// object already selected; clearing makes the button get selected again. If the panel has no
	/// usable button, focus goes to the in-game button so controller navigation still has a target.
	/// </summary>
	void SelectFirstPanelButton() {
		Button firstButton = _openPanel.GetComponentInChildren<Button>();
		if (firstButton != null && firstButton.enabled && firstButton.gameObject.activeInHierarchy) {
			_eventSystem.SetSelectedGameObject(null);
			_eventSystem.SetSelectedGameObject(firstButton.gameObject);
		}
		else {
			_eventSystem.SetSelectedGameObject(inGameButton.gameObject);
		}
	}

	/// <summary>
	/// Places the prefab at the camera's x, shifted 6 units ahead of the player when the camera
	/// follows the player, so a player with x scale -1 gets the object 6 units to the left. Height
	/// is the prefab's own y clamped to -1..5, and depth is its own z. The result is parented under
	/// the object tagged GameLayer and remembered for the lock and control buttons.
	/// </summary>
	void SpawnPrefab(GameObject prefab) {
		Vector3 position = new Vector3();
		position.x = _camera.transform.position.x;
		if (_camera.cameraTarget == Managers.kingdom.player.gameObject) {
			position.x += 6 * Managers.kingdom.player.transform.localScale.x;
		}
		position.y = Mathf.Clamp(prefab.transform.localPosition.y, -1, 5);
		position.z = prefab.transform.localPosition.z;

		_lastSpawned = Pool.SpawnOrInstantiateGO(prefab, position, Quaternion.identity);
		_lastSpawned.transform.SetParent(GameObject.FindGameObjectWithTag("GameLayer").transform);
	}

	void PushBlenderState(BlenderState state) {
		Managers.blender.AddState(state, 1, 0, 1);
	}

	/// <summary>
	/// Only one panel is active at a time; the previous one is hidden before the new one is shown
	/// and focused.
	/// </summary>
	void ShowPanel(GameObject panel) {
		if (_openPanel != null) {
			_openPanel.gameObject.SetActive(false);
		}

		_openPanel = panel;
		_openPanel.SetActive(true);
		SelectFirstPanelButton();
	}

    // Simple buttons

	public void OnInGameButton() {
		OpenButtonPressed();
	}
	public void OnButtonActions() {
		ShowPanel(actionsPanel);
	}
	public void OnButtonSpawn() {
		ShowPanel(spawnPanel);
	}
	public void OnButtonSaves() {
		// Built before ShowPanel so that the focus step finds the new first button.
		ReloadSavePanel();
		ShowPanel(savesPanel);
	}
	public void OnButtonDirector() {
		ShowPanel(directorPanel);
	}
	public void OnButtonBlender() {
		ShowPanel(blenderPanel);
	}
	public void OnButtonCamera() {
		ShowPanel(cameraPanel);
	}
	public void OnButtonStats() {
		ShowPanel(statsPanel);
	}

	public void OnButtonCompleteTutorial() {
		Managers.tutorial.CompleteTutorial();
	}

	public void OnButtonGetAllUpgrades() {
		Managers.kingdom.stoneBuildingUnlocked = true;
		Managers.kingdom.archerStatueCharged = true;
		Managers.kingdom.farmerStatueCharged = true;
		Managers.kingdom.workerStatueCharged = true;
		Managers.kingdom.knightStatueCharged = true;
		PayableUpgrade.DebugDisableCooldown = true;
	}

	public void OnButtonTimescale() {
        // The index advances before use; the label shows the new scale with one decimal, for
        // example 0.5 after the third press.
        Time.timeScale = TimeScales[++_timeScaleIndex % TimeScales.Length];
        timeScaleText.text = $"TIMESCALE = {Time.timeScale:0.0}";
    }

    public void OnButtonGiveCoins() {
        Managers.kingdom.player.GetComponent<Wallet>().coins += 10;
    }

	public void OnButtonHideDebugger() {
		SetState(State.Hidden);
	}

	/// <summary>
	/// Only flips the flag; cursor and in-game button visibility follow it at the next switch to
	/// Closed, while the toggle label updates each frame.
	/// </summary>
	public void OnButtonShowFPS() {
		_showFPS = !_showFPS;
	}

	public void OnButtonRandomizeAppearance() {
		Managers.kingdom.RandomizeCoatOfArms();
		Managers.kingdom.player.RandomAppearance();
	}

	public void OnButtonRetreatEnemies () {
		Managers.enemies.Retreat();
	}

	public void OnButtonDayNightPause() {
		Managers.director.playing = !Managers.director.playing;
	}

	public void OnButtonSkipHour() {
		Managers.director.AdvanceTime(1);
	}

	public void OnButtonSkipDay() {
		Managers.director.AdvanceTime(24);
	}

	public void OnButtonSpawnDebugWave() {
		Managers.enemies.SpawnDebugWave();
	}

	/// <summary>
	/// Moves the player 9 units from the beach along the beach's x scale and turns it to face the
	/// opposite way. It then adds 20 coins, removes regular portals, and a second later spawns a
	/// boat and three workers.
	/// </summary>
	public void OnButtonTeleportToBeach() {
		Player player = FindObjectOfType<Player>();
		Beach beach = FindObjectOfType<Beach>();

		Vector3 position = player.transform.position;
		position.x = beach.transform.position.x + 9f * beach.transform.localScale.x;
		player.transform.position = position;
		player.transform.localScale = new Vector3(-beach.transform.localScale.x, 1, 1);

		player.GetComponent<Wallet>().coins += 20;

		foreach (Portal portal in FindObjectsOfType<Portal>()) {
			if (portal.type == Portal.Type.Regular) {
				Destroy(portal.gameObject);
			}
		}

		StartCoroutine(SpawnBoatAndWorkers());
	}

	IEnumerator SpawnBoatAndWorkers() {
		// WaitForSeconds uses scaled time, so while the game is paused the spawns wait until time
		// runs again; SpawnPrefab places them near the camera.
		yield return new WaitForSeconds(1f);

		SpawnPrefab(Resources.Load<Boat>("Prefabs/Objects/Boat").gameObject);
		SpawnPrefab(Resources.Load<Worker>("Prefabs/Characters/Worker").gameObject);
		SpawnPrefab(Resources.Load<Worker>("Prefabs/Characters/Worker").gameObject);
		SpawnPrefab(Resources.Load<Worker>("Prefabs/Characters/Worker").gameObject);
	}

	public void OnButtonLockToPlayer() {
		_camera.SetTarget(Managers.kingdom.player.gameObject, false, true);
	}
	public void OnButtonLockOnPlayerWithoutLead() {
		_camera.SetTarget(Managers.kingdom.player.gameObject, false, false);
	}
	public void OnButtonUnlockAtPin() {
		_unlockCameraAtPin = true;
	}
	public void OnButtonLockToLastSpawn() {
		_camera.SetTarget(_lastSpawned, false, false);
	}

	public void OnButtonHideShowCoinbag() {
		CoinBag.DebugHideCoinBag = !CoinBag.DebugHideCoinBag;
	}

	public void OnButtonHideShowHighlights() {
		Payable.DebugDisableHighlights = !Payable.DebugDisableHighlights;
	}
	
	public void OnButtonToggleTaxes() {
		Wallet.DebugDisableTaxes = !Wallet.DebugDisableTaxes;
	}
	
	public void OnButtonSpawningEnabled() {
		Portal.DebugDisableSpawns = !Portal.DebugDisableSpawns;
	}

	/// <summary>
	/// Unlike the autumn and winter buttons, this schedules summer and switches the world to it at
	/// once, without clearing existing events.
	/// </summary>
	public void OnButtonResetToSummer() {
		Managers.director.AddFirstDayOfSeason(Season.Summer, Managers.director.regularWave);
		Managers.world.GoToSeason(Season.Summer);
	}
	
	public void OnButtonStartAutumn() {
		// Clears every director event, queues autumn's first day and sets seasonChangeDays to 0.5;
		// the winter button below does the same for winter.
		Debug.LogWarning("Season override, events cleared");
		Managers.director.ClearAllEvents();
		Managers.director.AddFirstDayOfSeason(Season.Autumn, Managers.director.regularWave);
		Managers.world.seasonChangeDays = 0.5f;
	}
	
	public void OnButtonStartWinter() {
		Debug.LogWarning("Season override, events cleared");
		Managers.director.ClearAllEvents();
		Managers.director.AddFirstDayOfSeason(Season.Winter, Managers.director.regularWave);
		Managers.world.seasonChangeDays = 0.5f;
	}

	public void OnButtonDeactivatePlayerSprite () {
		Managers.kingdom.player.DebugDeactivatePlayerSprite();
	}

	public void OnButtonRemoveSteedAfterSwitch() {
		Player.DebugReplaceSteed = !Player.DebugReplaceSteed;
	}
	
	public void OnButtonTitlePreserved() {
		Title title = FindObjectOfType<Title>();
		// The title is reset while the preserve flag still has its previous value, and the flag
		// flips afterwards.
		title.Reset();
		Title.DebugPreserve = !Title.DebugPreserve;
	}

	// Moves the camera with the target being the "default" target
	public void OnButtonCameraMove(float amt) {
		_camera.MoveTargetBy(amt, false);
	}

	// Stores a pan target at the current camera position
	public void OnButtonSetPin() {
		_panPin = _camera.transform.position.x;
	}

	// Pans immediately to the pin
	public void OnButtonPanToPin() {
		_camera.PanWithSpeed(_panPin, 1);
	}

	// Stops the active pan operation
	public void OnButtonStopPan() {
		_camera.StopPan();
	}

	// Changes the speed of the active pan operation
	public void OnButtonChangePanSpeed(float amt) {
		_camera.ModifyPanSpeed(amt);
	}

	public void OnButtonBrightForest() {
		Managers.ambient.debugBrightForest = !Managers.ambient.debugBrightForest;
	}

	public void OnButtonControlLastSpawn() {
		// Does nothing if nothing was spawned or the spawned object has no IControllable;
		// otherwise input goes to it and the camera follows it.
		if (_lastSpawned == null) {
			return;
		}
		IControllable controllable = _lastSpawned.GetComponent<IControllable>();
		if (controllable != null) {
			Managers.game.SendInputTo(controllable);
			_camera.SetTarget(_lastSpawned, false, true);
		}
	}

	public void OnButtonControlPlayer() {
		Managers.game.SendInputTo(Managers.kingdom.player);
	}

	public void OnButtonResetAllUnlocks() {
		Managers.unlocks.ResetAll();
	}

	public void OnButtonUnlockAllUnlocks() {
		Managers.unlocks.UnlockAll();
	}

	public void OnButtonDeletePlayerPrefs() {
		PrefsStore.DeleteAll();
	}

	public void OnButtonDisableMovement() {
		Mover.DebugDisableMovement = !Mover.DebugDisableMovement;
	}

	public void OnButtonDisableFog () {
		CloudController.DebugDisableClouds = !CloudController.DebugDisableClouds;
	}

	public void OnButtonInfiniteStamina () {
		Player.DebugInfiniteStamina = !Player.DebugInfiniteStamina;
	}

	public void OnButtonReassignWork () {
		Managers.kingdom.ReassignWork();
	}

	public void OnButtonDisableDayCounter () {
		InterfaceOverlay.DebugDisable = !InterfaceOverlay.DebugDisable;
	}

	public void OnButtonPayForSelection () {
		Managers.kingdom.player.DebugPayForSelection(10);
	}

	public void OnButtonTogglePause () {
		// Pauses, or resumes at 1 whatever the speed was before pausing; _timeScaleIndex is
		// untouched, so the next Timescale press continues its cycle.
		Time.timeScale = Time.timeScale > 0 ? 0 : 1;
	}

	public void OnButtonUnlockCamera () {
		// The null check matters because the U key works before the menu has ever been opened and
		// the camera fetched.
		if (_camera != null) {
			_camera.SetTarget(null, false, false);
		}
	}

	public void OnButtonSaveCamPos (int slot) {
		// The slot must be 0 to 4, or indexing throws; only the camera's x is stored.
		_camPos[slot] = _camera.transform.position.x;
	}

	public void OnButtonLoadCamPos (int slot) {
		// The camera is looked up when the menu first opens; until then the keys do nothing.
		if (_camera != null) {
			// Keys 1 to 5 call this with slots 0 to 4.
			_camera.SetTarget(_camPos[slot], true);
		}
	}

	public void OnButtonTeleportPlayerHere () {
		Vector3 playerPos = Managers.kingdom.player.transform.position;
		// Keeps the player's y and z and moves only its x to the camera's x.
		playerPos.x = _camera.transform.position.x;
		Managers.kingdom.player.transform.position = playerPos;
	}

	public void OnButtonResetAchievements () {
		Managers.achievements.ResetAchievements();
	}
}
