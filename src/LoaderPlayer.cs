/*
 * Shows a preview of the player riding a steed on the loading screen. SetSteed instantiates a
 * steed prefab under this object on the UI layer, SetModel shows the king or queen rider and gives
 * it a hat sprite, and SetAppearance recolors rider and steed. The rider, crown and steed SpriteFX
 * fields cached by those calls are shared by Hide, FadeIn, FadeOut and FadeTo, so Hide and FadeOut
 * expect a steed and model to be set already. Clean destroys the steed.
 */
using UnityEngine;
using System.Collections;

public class LoaderPlayer : MonoBehaviour {

	public Steed defaultHorse;
	public HatPreset crownHat;
	public HatPreset santaHat;

	SpriteFX _crown;
	SpriteFX _rider;	
	SpriteFX _steedSpriteFX;

	Steed _steed;

	void Awake() {
	}

	void SetModel(Player.Model model, Player.Hat hat) {
		// Set model
		if (model == Player.Model.King) {
			_steed.king.SetActive(true);
			_steed.queen.SetActive(false);
			_rider = Require.Component<SpriteFX>(_steed.king);
		} else {
			_steed.queen.SetActive(true);
			_steed.king.SetActive(false);
			_rider = Require.Component<SpriteFX>(_steed.queen);
		}

		// Find and set crown
		_crown = Require.Component<SpriteFX>(Require.ChildWithName("Crown", _rider));

		// Any hat other than Santa, Crown included, takes its sprites from crownHat.
		var hatPreset = hat == Player.Hat.Santa ? santaHat : crownHat;
		// Choose hat sprite based on model
		_crown.GetComponent<SpriteRenderer>().sprite = model == Player.Model.King ? hatPreset.kingSprite : hatPreset.queenSprite;
	}

	void SetSteed(Steed steed) {
		// Only one steed is kept; after replacing it, SetModel must run again so the cached rider
		// and crown point into the new instance.
		if (_steed != null) {
			// Destroy previous steed
			Destroy(_steed.gameObject);
		}
		_steed = Instantiate(steed);
		Util.SetLayerRecursively(_steed.gameObject, LayerMask.NameToLayer("UI"));
		_steed.transform.SetParent(transform);
		_steed.transform.localScale = Vector3.one;
		_steed.transform.localPosition = new Vector3(0,0,0.01f);
		_steed.SetMode(Steed.Mode.Loader);

		_steedSpriteFX = Require.Component<SpriteFX>(_steed);
	}

	public void SetPreview(PlayerPreview preview) {
		Steed steed = Resources.Load<Steed>(preview.steedPrefabPath);
		SetSteed(steed);
		SetAppearance(preview.skinColor, preview.model, preview.primaryColor, preview.secondaryColor, preview.hat);
	}

	public void SetAppearance(Color skinColor, Player.Model model, Color primaryColor, Color secondaryColor, Player.Hat hat = Player.Hat.Crown) {
		// Falling back to the default horse lets SetAppearance be called before any preview was
		// set.
		if (_steed == null) {
			SetSteed(defaultHorse);
		}
		SetModel(model, hat);
	
		
		_rider.recolorA = primaryColor;
		_rider.recolorB = skinColor;
		_rider.FlashOverlay(Color.white, 0.3f, true);

		_steedSpriteFX.FlashOverlay(Color.white, 0.3f, true);
		// The secondary color only reaches the steed when the steed is flagged for it; otherwise
		// it is unused.
		if (_steed.recolorToCoatOfArms) {
			_steedSpriteFX.recolorA = secondaryColor;
		}

		_crown.FlashOverlay(Color.white, 0.3f, true);
	}

	public void Hide() {
		_crown.alpha = 0;
		_rider.alpha = 0;
		_steedSpriteFX.alpha = 0;
	}

	public void FadeIn() {
		// This can happen if the player just reloads. The rider and crown are found on the new
		// steed too, so the fade never reaches missing or destroyed ones.
		if (_steed == null) {
			SetSteed(defaultHorse);
			// The model follows whichever rider is active on the new default-horse instance.
			SetModel(_steed.king.activeSelf ? Player.Model.King : Player.Model.Queen, Player.Hat.Crown);
		}
		StartCoroutine(FadeTo(1, 0.3f));
	}

	public void FadeOut() {
		StartCoroutine(FadeTo(0, 0.2f));
	}

	public void Gallop() {
		_steed.GetComponent<Animator>().SetFloat("Speed", 4);
	}

	public void Clean() {
		Destroy(_steed.gameObject);
	}

	IEnumerator FadeTo(float targetAlpha, float duration) {
		// All three sprites fade together from the rider's alpha on unscaled time, so the fade
		// still runs while the time scale is 0; from 0 to 1 over 0.3 s, alpha is 0.5 at 0.15 s.
		float startAlpha = _rider.alpha;
		float elapsed = 0;
		while (elapsed < duration) {
			float currentAlpha = Mathf.Lerp(startAlpha, targetAlpha, elapsed / duration);
			_rider.alpha = currentAlpha;
			_steedSpriteFX.alpha = currentAlpha;
			_crown.alpha = currentAlpha;
			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}

		// The loop ends before elapsed reaches the duration, so the target alpha is set exactly
		// here.
		_crown.alpha = targetAlpha;
		_rider.alpha = targetAlpha;
		_steedSpriteFX.alpha = targetAlpha;
	}

    

}
