using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The credits roll. Play scrolls the roll from startY toward endY, a full run at speed 1, and ends
/// after the given duration; Abort ends it early. Either way OnCreditsDone is raised once. Runs in
/// real time, since the credits also play from the paused menu.
/// </summary>
public class Credits : MonoBehaviour {

	public static Credits instance;

	public event Action OnCreditsDone;

	[Tooltip("The scrolling content")]
	public Transform roll;
	[Tooltip("Local y of the roll when the credits start")]
	public float startY = -200f;
	[Tooltip("Local y of the roll after a full run at speed 1")]
	public float endY = 1200f;

	Coroutine _routine;

	public bool playing { get; private set; }

	void Awake() {
		// Set before hiding, so Credits.instance is usable while the credits start hidden.
		instance = this;
		gameObject.SetActive(false);
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// Rolls for duration seconds; speed scales how far the roll gets in that time.
	/// </summary>
	public void Play(float duration, float speed) {
		if (_routine != null) {
			StopCoroutine(_routine);
			_routine = null;
		}
		gameObject.SetActive(true);
		playing = true;
		SetRollPosition(0f);
		_routine = StartCoroutine(Roll(duration, speed));
	}

	/// <summary>
	/// Does nothing when the credits are not playing.
	/// </summary>
	public void Abort() {
		if (!playing) {
			return;
		}
		if (_routine != null) {
			StopCoroutine(_routine);
			_routine = null;
		}
		Finish();
	}

	IEnumerator Roll(float duration, float speed) {
		float elapsed = 0f;
		while (elapsed < duration) {
			yield return null;
			elapsed += Time.unscaledDeltaTime;
			SetRollPosition(speed * Mathf.Clamp01(elapsed / duration));
		}
		_routine = null;
		Finish();
	}

	void SetRollPosition(float progress) {
		if (roll != null) {
			Vector3 position = roll.localPosition;
			position.y = Mathf.Lerp(startY, endY, progress);
			roll.localPosition = position;
		}
	}

	void Finish() {
		playing = false;
		if (OnCreditsDone != null) {
			OnCreditsDone();
		}
	}
}
