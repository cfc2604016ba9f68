/*
 * Drives the land-selection map screen. Show sets each land's clouds and selectability and the
 * action button's label for the given mode, selects a starting land, then runs a coroutine that
 * fades in earned figurines and plays any new unlock and land reveal. Hide fades figurines out in
 * reverse order and deactivates the object after about a third of a second. Only one show or hide
 * coroutine runs at a time, because starting either one stops the other. Each selection moves the
 * highlight and is copied into UnlockManager.queuedLand.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class Map : MonoBehaviour {

	public enum Mode {
		NewGame,
		Restart,
		Continue
	}

	static readonly int APOpen = Animator.StringToHash("Open");
	
	static readonly int APClose = Animator.StringToHash("Close");

	public Land[] cycleOrder;

	public Button backButton;

	public Button actionButton;

	public Button nextLandButton;

	public AudioEmitter showSound;
	
	public AudioEmitter hideSound;
	
	public AudioEmitter unlockSound;

	public AudioEmitter landUnveilSound;

	public AudioEmitter selectLandSound;

	EventSystem _eventSystem;

	Menu _menu;

	Mode _mode;

	CanvasGroup _canvasGroup;

	Animator _animator;

	List<MapUnlock> _unlocks;

	Dictionary<Land, MapLand> _lands;

	Land _selectedLand;

	Coroutine _showHideCoroutine;

	void Awake() {
		_animator = Require.Component<Animator>(this);
		_eventSystem = Require.UniqueGameObjectWithTag("EventSystem").GetComponent<EventSystem>();
		_menu = Require.ComponentInParent<Menu>(this);
		_canvasGroup = Require.Component<CanvasGroup>(this);
		_unlocks = new List<MapUnlock>(GetComponentsInChildren<MapUnlock>(true));
		// Sorting by distance from the map's centre makes the fade-in spread outward and the
		// reversed fade-out run inward.
		_unlocks.Sort((a, b) => {
			return a.transform.localPosition.magnitude.CompareTo(b.transform.localPosition.magnitude);
		});

		_lands = new Dictionary<Land, MapLand>();
		var landButtons = GetComponentsInChildren<MapLand>();
		// Dictionary.Add throws on a repeated Land, so each land needs exactly one active MapLand.
		foreach (var button in landButtons) {
			_lands.Add(button.land, button);
		}
	}

	public void Show(Mode mode) {
		_mode = mode;
		gameObject.SetActive(true);
		_canvasGroup.blocksRaycasts = true;
		_canvasGroup.interactable = true;

		showSound.Play();

		foreach (var unlock in _unlocks) {
			unlock.Hide();
		}

		_animator.SetTrigger(APOpen);

		_lands[Managers.game.currentLand].SetCurrent();

		foreach (var pair in _lands) {
			var land = pair.Key;
			var mapLand = pair.Value;
			mapLand.Reset();

			// A land unlocked just now stays under cloud here so ShowUnlocks can reveal it later.
			var unveilLand = Managers.unlocks.landWasUnlocked && land == Managers.unlocks.unlockedLand;
			// Land values are compared with <=, so the enum's order is the order of progression.
			mapLand.SetUnlocked(land <= Managers.unlocks.UnlockedLand() && !unveilLand);

			// In Continue mode the land currently being played cannot be picked.
			if (_mode == Mode.Continue) {
				mapLand.selectable = Managers.unlocks.IsUnlocked(land) && !(Managers.game.currentLand == land);
			} else {
				mapLand.selectable = Managers.unlocks.IsUnlocked(land);
			}
		}

		if (_mode == Mode.NewGame) {
			Managers.unlocks.QueueNewGame(Managers.game.currentLand);

			backButton.gameObject.SetActive(true);
			actionButton.GetComponentInChildren<LocalizedText>().SetKey("menuNewGame");

			SelectLand(Managers.game.currentLand);
		} else if (_mode == Mode.Restart) {
			Managers.unlocks.QueueNewGame(Managers.game.currentLand);

			backButton.gameObject.SetActive(false);
			actionButton.GetComponentInChildren<LocalizedText>().SetKey("menuRestart");

			SelectLand(Managers.game.currentLand);
		} else if (_mode == Mode.Continue) {
			backButton.gameObject.SetActive(false);
			actionButton.GetComponentInChildren<LocalizedText>().SetKey("menuContinue");

			// Continue starts from the land already queued, not from the current one.
			SelectLand(UnlockManager.queuedLand);
		}

		if (_showHideCoroutine != null) {
			StopCoroutine(_showHideCoroutine);
		}
		_showHideCoroutine = StartCoroutine(ShowUnlocks());
	}

	IEnumerator ShowUnlocks() {
		var unlocked = Managers.unlocks.UnlockedUnlockables();
		foreach (var unlock in _unlocks) {
			if (unlocked.Contains(unlock.unlockID)) {
				// The recent unlock is left out of the fade so it can play its Unlock animation
				// afterwards. Every earned figurine still adds a 0.075 s wait.
				if (!Managers.unlocks.hasRecentUnlock || unlock.unlockID != Managers.unlocks.recentUnlock) {
					unlock.FadeIn();
				}
				// Realtime waits use unscaled time, so the sequence still runs while the game's
				// time scale is zero.
				yield return new WaitForSecondsRealtime(0.075f);
			}
		}

		if (Managers.unlocks.hasRecentUnlock) {
			var recentUnlock = _unlocks.Find(u => u.unlockID == Managers.unlocks.recentUnlock);
			recentUnlock.Unlock();

			yield return new WaitForSecondsRealtime(0.75f);
			unlockSound.Play();
			yield return new WaitForSecondsRealtime(2.5f);
		}

		if (Managers.unlocks.landWasUnlocked) {
			yield return new WaitForSecondsRealtime(1f);
			landUnveilSound.Play();
			_lands[Managers.unlocks.unlockedLand].Reveal();
		}
		_showHideCoroutine = null;
	}

	public void Hide() {
		if (gameObject.activeInHierarchy) {
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.interactable = false;

			if (_showHideCoroutine != null) {
				StopCoroutine(_showHideCoroutine);
			}
			_showHideCoroutine = StartCoroutine(HideCoroutine());
		}
	}

	IEnumerator HideCoroutine() {
		_animator.SetTrigger(APClose);
		hideSound.Play();

		for (int i = _unlocks.Count - 1; i >= 0; i--) {
			_unlocks[i].FadeOut();
			yield return new WaitForSecondsRealtime(0.01f);
		}
		// Brings the total hide time to a third of a second by subtracting the 0.01 s already
		// spent per figurine. With 10 figurines the loop takes 0.1 s and this waits about 0.233 s.
		// Past 33 figurines the value is negative and the wait ends at once.
		yield return new WaitForSecondsRealtime(1 / 3f - 0.01f * _unlocks.Count);

		gameObject.SetActive(false);
		_showHideCoroutine = null;
	}

	void SelectNextLand(int direction) {
		// Steps through cycleOrder with wrap-around: adding Length keeps a -1 index positive, so
		// with 5 lands, index 0 and direction -1 give (-1+5)%5 = 4. The loop stops at the first
		// selectable land or when it comes back to the current one.
		var index = Array.IndexOf(cycleOrder, _selectedLand);

		index += direction;

		var nextLand = cycleOrder[(index + cycleOrder.Length) % cycleOrder.Length];
		while (nextLand != _selectedLand) {
			if (_lands[nextLand].selectable) {
				break;
			}

			index += direction;
			nextLand = cycleOrder[(index + cycleOrder.Length) % cycleOrder.Length];
		}
		SelectLand(nextLand);
	}

	void SelectLand(Land land) {
		// Unselectable lands are ignored. The first call unhighlights the land held in
		// _selectedLand's default value, which must also have a MapLand. Focus moves to the action
		// button.
		if (_lands[land].selectable) {
			_lands[_selectedLand].SetSelected(false);
			_selectedLand = land;
			_lands[_selectedLand].SetSelected(true);
			UnlockManager.queuedLand = _selectedLand;

			_eventSystem.SetSelectedGameObject(actionButton.gameObject);
		}
	}

	void OnButtonLand(Land land) {
		selectLandSound.Play();
		SelectLand(land);
	}

	public void OnButtonMapLandOne() {
		OnButtonLand(Land.One);
	}

	public void OnButtonMapLandTwo() {
		OnButtonLand(Land.Two);
	}

	public void OnButtonMapLandThree() {
		OnButtonLand(Land.Three);
	}

	public void OnButtonMapLandFour() {
		OnButtonLand(Land.Four);
	}

	public void OnButtonMapLandFive() {
		OnButtonLand(Land.Five);
	}

	public void OnButtonNextLand() {
		SelectNextLand(1);
	}

	public void OnButtonPreviousLand() {
		SelectNextLand(-1);
	}

	public void OnButtonBack() {
		_menu.HideMap();
	}

	/// <summary>
	/// New Game hands off to the menu; Restart and Continue hide the map view and restart the game.
	/// </summary>
	public void OnButtonAction() {
		if (_mode == Mode.NewGame) {
			_menu.OnMapActionButton();
		} else {
			_menu.HideMapView();
			Managers.game.Restart();
		}
	}

}
