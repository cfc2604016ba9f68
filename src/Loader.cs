using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// Displays loader screen and loads game
public class Loader : MonoBehaviour {

	/// <summary>
	/// Must equal the number of Step values so the progress fill ends at 1.
	/// </summary>
	const int TotalLoadSteps = 3;
	const float RerollPlayerTimeout = 3;

	enum Step {
		CheckSave = 0,
		LoadScene = 1,
		GenerateOrLoad = 2,
	}

	enum Task {
		StartNewGame = 0,
		LoadGame = 1,
		NextLand = 2
	}
	const string MainScene = "main";
	const string LoaderSceneName = "loader";

	[Header("Links")]
	public CanvasGroup[] splashScreens;
	public UnityEngine.UI.Image progressFill;

	public LoaderPlayer loaderPlayer;

	public float splashScreenXOffset = 500;
	public float splashScreenParallaxFactor = 0.25f;

	public static Loader instance { get; private set; }
	CanvasGroup _canvasGroup;

	Task _task;

	bool _doNextLoadAction;
	bool _finishLoading;
	float _loadFinishTimeout;
	bool _allowPlayerRandomize;
	bool _doingLoad;

	Rewired.Player _rewired;

	// Player data -- These are set by the player and to the actual player if everything goes well
	CoatOfArms _coatOfArms;
	Color _playerSkinColor;
	Player.Model _playerModel;


	void Awake() {
		instance = this;
		_canvasGroup = GetComponent<CanvasGroup>();
		_rewired = Rewired.ReInput.players.GetPlayer(0);
	}

	void Update() {
		if (_rewired.GetButtonDown(1)) {
			TryRerollPlayer();
		}
	}

	
	// If we're waiting for the load to finish, and we're allowed to be done, give the player a new look.
	public void TryRerollPlayer() {
		// Rerolls are allowed only after the intro, while the closing countdown runs, and each one
		// resets it to 2 seconds.
		if (_allowPlayerRandomize && _loadFinishTimeout > 0) {
			_loadFinishTimeout = 2f;
			RandomizePlayerAppearance();
		}
	}

	// Load save game, and start loading
	public void LoadIncluded(TextAsset save) {
		PersistentManager.CheckAndReadySave(save);
		if (SceneManager.GetSceneByName(MainScene).isLoaded) {
			// Unloaded first so the additive load below never leaves two copies of the main scene.
			SceneManager.UnloadScene(MainScene);
		}
		gameObject.SetActive(true);
		// Kept in _loadCoroutine as in Load, so a load still running is stopped first and a later
		// Load can stop this one.
		if (_loadCoroutine != null) {
			StopCoroutine(_loadCoroutine);
		}
		_loadCoroutine = StartCoroutine(LoadSequence(allowLoad: false));
	}

	public void Load(bool allowLoad = true) {
		if (SceneManager.GetSceneByName(MainScene).isLoaded) {
			SceneManager.UnloadScene(MainScene);
		}

		gameObject.SetActive(true);
		if (_loadCoroutine != null) {
			StopCoroutine(_loadCoroutine);
		}
		_loadCoroutine = StartCoroutine(LoadSequence(allowLoad));
	}

	Coroutine _loadCoroutine;
	

	IEnumerator LoadSequence(bool allowLoad) {

		_doingLoad = true;

		// Prepare
		_doNextLoadAction = false;
		_finishLoading = false;
		_allowPlayerRandomize = false;
		_canvasGroup.alpha = 1;

		ShowProgress(Step.CheckSave, 0);
		PrefsStore.Reload();
		if (allowLoad) {
			PersistentManager.CheckAndReadySave(PersistentManager.AutoSaveSlotName);
		}
        
		UnlockManager.LoadUnlocks();

		// Waits until the save check, prefs and unlocks are done, since the task choice depends on
		// all three.
		while (PersistentManager.checkingForSave || !PrefsStore.loaded || !UnlockManager.unlocksLoaded) {
			yield return null;
		}
		// Runs after prefs load so the stored language choice is in place.
		Language.LoadPreferredLanguage();
		
		ShowProgress(Step.CheckSave, 1);

		// Determine task
		if (PersistentManager.readySave != null) {
			_task = Task.LoadGame;
		} else {
			_task = Task.StartNewGame;
			// A queued land only becomes NextLand when there is no save and it is not a new game.
			if (UnlockManager.HasQueuedLand() && !UnlockManager.queuedLandIsNewGame) {
				_task = Task.NextLand;
			}
		}
		

		if (_task == Task.StartNewGame) {
			StartCoroutine(ShowSplashScreens());
		} else {
			StartCoroutine(ShowPlayer());
		}

		if (_task == Task.StartNewGame) {
			// Generate the player appearance now
			_coatOfArms = new CoatOfArms();
			RandomizePlayerAppearance();
			// Hidden until the splash screens finish and call FadeIn.
			loaderPlayer.Hide();
		} else if (_task == Task.LoadGame){
			// Load in player appearance
			loaderPlayer.SetPreview(PersistentManager.readySave.playerPreview);
		} else if (_task == Task.NextLand) {
			
			loaderPlayer.SetPreview(UnlockManager.playerPreview);
		}

		// Wait for full-black
		while (!_finishLoading && !_doNextLoadAction) {
			yield return null;
		}
		_doNextLoadAction = false;

		// Pause Game
		Time.timeScale = 0;

		// Load Game
		var asyncLoad = SceneManager.LoadSceneAsync(MainScene, LoadSceneMode.Additive);
		// Async loads can stop short of 1.0, so a slightly lower threshold is used.
		while(asyncLoad.progress < 0.99f) {
			ShowProgress(Step.LoadScene, asyncLoad.progress);
			yield return null;
		}

		ShowProgress(Step.LoadScene, asyncLoad.progress);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(MainScene));
        
        // Wait for full-black
		while (!_finishLoading && !_doNextLoadAction) {
			yield return null;
		}

		// Generate or load
		if (_task == Task.StartNewGame) {
			// Generate a level
			var level = FindObjectOfType<Level>();
			ShowProgress(Step.GenerateOrLoad, 0.5f);
			level.GenerateCurrentConfig();
			while (level.isGenerating) {
				yield return null;
			}
			ShowProgress(Step.GenerateOrLoad, 1);
			_loadFinishTimeout = RerollPlayerTimeout;
		} else if (_task == Task.LoadGame) {
			// Load the level
			var saves = FindObjectOfType<PersistentManager>();
			ShowProgress(Step.GenerateOrLoad, 0.5f);
			saves.Load();
			// Two frames are given for the load to apply; nothing here checks that it is done.
			yield return null;
			yield return null;
			ShowProgress(Step.GenerateOrLoad, 1);
			_loadFinishTimeout = 1;
		}

		if (_task == Task.NextLand) {
			// Generate a level
			var level = FindObjectOfType<Level>();
			ShowProgress(Step.GenerateOrLoad, 0.5f);
			level.GenerateCurrentConfig();
			while (level.isGenerating) {
				yield return null;
			}
			ShowProgress(Step.GenerateOrLoad, 0.75f);
			_loadFinishTimeout = 1;
			ShowProgress(Step.GenerateOrLoad, 1);
		}
		// Cleared for every task, so a queued land is used only once.
		UnlockManager.ClearQueuedLand();

		// Wait for the intro to finish
		while (!_finishLoading) {
			yield return null;
		}

		loaderPlayer.Gallop();

		

		if (_task == Task.StartNewGame) {
			// Allow player rerolls
			_allowPlayerRandomize = true;
		}
		// Counts down in unscaled time because timeScale is 0 here.
		while (_loadFinishTimeout > 0) {
			_loadFinishTimeout -= Time.unscaledDeltaTime;
			yield return null;
		}

		// Transfer player appearance
		if (_task == Task.StartNewGame) {
			TransferPlayerAppearance();
		}

		Time.timeScale = 1;
		Managers.game.StartGame();
		_doingLoad = false;

		loaderPlayer.FadeOut();

		// Fade out
		float duration = 1;
		float elapsed = 0;
		while (elapsed < duration) {
			// Fades alpha from 1 to 0 over one second.
			_canvasGroup.alpha = 1 - elapsed;
			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}

		loaderPlayer.Clean();
		gameObject.SetActive(false);
		_loadCoroutine = null;
	}

	void Deactivate() {
		gameObject.SetActive(false);
	}

	// player lerps in
	IEnumerator ShowPlayer() {
		// Waits two frames so the loaded visuals start from their default state.
		yield return null;
		yield return null;

		loaderPlayer.FadeIn();

		float playerActivateTime = 0.5f;
		// Real time, since the time scale may still be 0 from a pause or an interrupted load.
		yield return new WaitForSecondsRealtime(playerActivateTime);

		// Finish load
		_finishLoading = true;
	}


	// Show the splash screens one after another
	IEnumerator ShowSplashScreens() {

		// Just to make everything be initialized to the default style.
		yield return null;
		yield return null;

		float splashActivateTime = 4.8f;

		float splashFadeTime = 0.5f;

		// The splash screens array needs at least three entries.
		yield return StartCoroutine(ShowSplashScreen(splashScreens[0], splashActivateTime, splashFadeTime));
		yield return StartCoroutine(ShowSplashScreen(splashScreens[1], 2.6f, splashFadeTime));
	
		yield return StartCoroutine(ShowSplashScreen(splashScreens[2], 3.0f, splashFadeTime));

		loaderPlayer.FadeIn();

		// Finish load
		_finishLoading = true;
	}

	// Load up a splash screen in intervals
	IEnumerator ShowSplashScreen(CanvasGroup screen, float duration = 4, float fadeDuration = 0.5f) {
		
		var front = screen.transform.Find("Front");
		var back = screen.transform.Find("Back");

		var frontPos = front.transform.localPosition;
		var backPos = back.transform.localPosition;

		float elapsed = 0;
		while (elapsed < fadeDuration) {
			float t = elapsed / fadeDuration;
			screen.alpha = t;

			// Slides in from the right by splashScreenXOffset; the back moves at the parallax
			// factor, e.g. 500 and 0.25 give 125.
			frontPos.x = (1 - t) * splashScreenXOffset;
			backPos.x = (1 - t) * splashScreenXOffset * splashScreenParallaxFactor;

			front.transform.localPosition = frontPos;
			back.transform.localPosition = backPos;

			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}
		screen.alpha = 1;
		frontPos.x = 0;
		backPos.x = 0;
		front.transform.localPosition = frontPos;
		back.transform.localPosition = backPos;

		// Allow rendering
		_doNextLoadAction = true;

		// Hold
		elapsed = 0;
		while (elapsed < duration) {
			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}

		// Fade out
		elapsed = 0;
		while (elapsed < fadeDuration) {
			float t = elapsed / fadeDuration;
			screen.alpha = 1 - t;
			frontPos.x = -t * splashScreenXOffset;
			backPos.x = -t * splashScreenXOffset * splashScreenParallaxFactor;
			front.transform.localPosition = frontPos;
			back.transform.localPosition = backPos;

			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}
		screen.alpha = 0;
	}

	void ShowProgress(Step step, float progress) {
		// Each step fills a third of the bar, e.g. LoadScene at 0.5 gives (1 + 0.5) / 3 = 0.5.
		progressFill.fillAmount = ((int)step + progress) / TotalLoadSteps;
	}

	// Choose the player's model, skin color and coat of arms
	void RandomizePlayerAppearance() {
		_playerModel = UnityEngine.Random.value < 0.5f ? Player.Model.Queen : Player.Model.King;
		_playerSkinColor = ColorFunctions.RandomSkinColor();
		// _coatOfArms must exist before this is called; LoadSequence creates it first.
		_coatOfArms.Randomize();

		loaderPlayer.SetAppearance(_playerSkinColor, _playerModel, _coatOfArms.primaryColor, _coatOfArms.secondaryColor, Player.Hat.Crown);
	}

	// Applies the chosen appearance to the player
	void TransferPlayerAppearance() {
		Managers.kingdom.coatOfArms = _coatOfArms;

		// get our player
		var player = FindObjectOfType<Player>();
		// Skin and model go to the Player found in the loaded main scene, so this must run after
		// the scene load.
		player.skinColor = _playerSkinColor;
		player.model = _playerModel;
	}
}
