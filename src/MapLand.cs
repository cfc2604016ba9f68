/*
 * Map button for one land, holding its clouds, boat marker and pointer. The selectable flag drives
 * button interactivity. SetUnlocked shows or hides the clouds at once, while Reveal animates them
 * away. OnEnable hides the boat and pointer until SetCurrent or SetSelected shows them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLand : MonoBehaviour {

	static readonly int APWreck = Animator.StringToHash("Wreck");

	public Land land;

	public Animator boat;
	
	public Image pointer;

	Image _image;

	Button _button;

	MapCloud[] _clouds;

	bool _selectable;

	public bool selectable {
		get {
			return _selectable;
		}
		// Keeps the button's interactable flag in step with the stored value.
		set {
			_selectable = value;
			_button.interactable = _selectable;
		}
	}

	void Awake() {
		_image = Require.Component<Image>(this);

		_button = Require.Component<Button>(this);

		_clouds = GetComponentsInChildren<MapCloud>(true);
	}

	void OnEnable() {
		boat.gameObject.SetActive(false);
		pointer.enabled = false;
	}

	public void SetCurrent() {
		boat.gameObject.SetActive(true);
		// The boat shows as wrecked unless the game ended with result Won.
		if (Managers.game.state == Game.State.Ended && Managers.game.result == Game.Result.Won) {
			boat.SetBool(APWreck, false);
		} else {
			boat.SetBool(APWreck, true);
		}

	}

	public void SetUnlocked(bool unlocked) {
		foreach (var cloud in _clouds) {
			cloud.gameObject.SetActive(!unlocked);
		}
	}

	public void Reset() {
		foreach (var cloud in _clouds) {
			cloud.Reset();
		}
	}

	public void Reveal() {
		foreach (var cloud in _clouds) {
			cloud.Reveal();
		}
	}

	public void SetSelected(bool selected) {
		pointer.enabled = selected;

		// A selected land is tinted light grey; any other is reset to white.
		_image.color = selected ? new Color(0.8f, 0.8f, 0.8f) : Color.white;
	}

}
