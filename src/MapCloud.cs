using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MapCloud : MonoBehaviour {

	float _originalX;

	Image _renderer;

	void Awake() {
		_renderer = Require.Component<Image>(this);
		_originalX = transform.localPosition.x;
	}

	public void Reset() {
		gameObject.SetActive(true);
		var pos = transform.localPosition;
		pos.x = _originalX;
		transform.localPosition = pos;

		_renderer.color = new Color(1, 1, 1, 1);
	}

	public void Reveal() {
		gameObject.SetActive(true);
		StartCoroutine(Reveal(0.5f));
	}

	/// <summary>
	/// A random start delay staggers the clouds; they fade out and drift up to 10 units sideways
	/// over the duration, then turn off.
	/// </summary>
	IEnumerator Reveal(float duration) {
		yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0f, duration));

		var offset = UnityEngine.Random.Range(-10f, 10f);
		float elapsed = 0;
		while (elapsed < duration) {
			var t = elapsed / duration;
			_renderer.color = new Color(1, 1, 1, 1 - t);
			var pos = transform.localPosition;
			pos.x = _originalX + t * offset;
			transform.localPosition = pos;

			// Unscaled time keeps the reveal running while the game is paused.
			elapsed += Time.unscaledDeltaTime;

			yield return null;
		}
		gameObject.SetActive(false);
	}

}
