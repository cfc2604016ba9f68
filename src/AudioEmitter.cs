using System.Collections;
using UnityEngine;

/// <summary>
/// A sound prefab with an AudioSource beside it. Play on the prefab takes an instance from
/// AudioPool, which picks one of the clips and plays it; looping comes from the AudioSource. The
/// instance applies the volume of its channel from AudioManager every frame and deactivates itself
/// once the sound is over, so the pool can hand it out again.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioEmitter : MonoBehaviour {

	/// <summary>
	/// Game sounds follow soundVolume and are silenced by AudioManager.MuteGameSound; interface
	/// sounds follow soundVolume only; music follows musicVolume.
	/// </summary>
	public enum Channel {
		Game,
		Interface,
		Music
	}

	const float DefaultFadeDuration = 0.5f;

	/// <summary>
	/// A clip index picks one of these, -1 a random one; an index past the end plays the last
	/// clip, so a rising series can go on.
	/// </summary>
	public AudioClip[] clips;

	[Tooltip("Seconds before this prefab can play again")]
	public float minRetriggerTime = 0f;

	[Tooltip("Skipped when the listener is farther away than the AudioSource's max distance")]
	public bool playInRangeOnly = false;

	[Tooltip("Instances of this prefab that can sound at once")]
	public int maxSimultaneous = 4;

	public Channel channel = Channel.Game;

	AudioSource _source;
	/// <summary>
	/// The prefab's AudioSource volume; fades and channel volumes scale it.
	/// </summary>
	float _baseVolume = 1f;
	float _fadeVolume = 1f;
	/// <summary>
	/// Set from ResetAndPlay until the sound is over, so only played instances switch themselves
	/// off and the prefab never does.
	/// </summary>
	bool _played;
	bool _paused;
	Coroutine _fade;

	/// <summary>
	/// True while sounding or paused, so the pool does not hand out a paused instance.
	/// </summary>
	public bool isPlaying {
		get { return _paused || (source != null && source.isPlaying); }
	}

	AudioSource source {
		get {
			if (_source == null) {
				_source = GetComponent<AudioSource>();
			}
			return _source;
		}
	}

	/// <summary>
	/// Plays at the listener, for sounds without a place. Null when AudioPool refuses.
	/// </summary>
	public AudioEmitter Play() {
		return AudioPool.PlayOnListener(this);
	}

	/// <summary>
	/// Plays at a position. Null when played again too soon, out of range or with every instance
	/// busy.
	/// </summary>
	public AudioEmitter Play(Vector3 position, int clipIndex = -1) {
		return AudioPool.Play(this, position, clipIndex);
	}

	/// <summary>
	/// Called by AudioPool on the instance it hands out: restores the prefab's volume and channel,
	/// picks the clip and plays it.
	/// </summary>
	public void ResetAndPlay(AudioEmitter prefab, int clipIndex) {
		CancelFade();
		_paused = false;
		_fadeVolume = 1f;
		channel = prefab.channel;
		var prefabSource = prefab.GetComponent<AudioSource>();
		_baseVolume = prefabSource != null ? prefabSource.volume : 1f;

		AudioClip clip = PickClip(clipIndex);
		if (clip != null) {
			source.clip = clip;
		}
		ApplyVolume();
		source.Play();
		_played = true;
	}

	public void Stop() {
		CancelFade();
		_paused = false;
		if (source != null) {
			source.Stop();
		}
		if (_played) {
			_played = false;
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Lowers the volume to zero over the duration in real time (it also fades in the paused
	/// menu), then stops.
	/// </summary>
	public void FadeOut(float duration = DefaultFadeDuration) {
		if (!gameObject.activeInHierarchy || duration <= 0f || !isPlaying) {
			Stop();
			return;
		}
		CancelFade();
		_fade = StartCoroutine(FadeRoutine(duration));
	}

	/// <summary>
	/// Holds the sound where it is; isPlaying stays true until Resume or Stop.
	/// </summary>
	public void Pause() {
		if (source != null && source.isPlaying) {
			source.Pause();
			_paused = true;
		}
	}

	public void Resume() {
		if (_paused) {
			_paused = false;
			source.UnPause();
		}
	}

	void Update() {
		if (!_played) {
			return;
		}
		if (!isPlaying) {
			Stop();
			return;
		}
		ApplyVolume();
	}

	IEnumerator FadeRoutine(float duration) {
		float start = _fadeVolume;
		float elapsed = 0f;
		while (elapsed < duration) {
			yield return null;
			elapsed += Time.unscaledDeltaTime;
			_fadeVolume = start * (1f - Mathf.Clamp01(elapsed / duration));
			ApplyVolume();
		}
		_fade = null;
		Stop();
	}

	void CancelFade() {
		if (_fade != null) {
			StopCoroutine(_fade);
			_fade = null;
		}
	}

	AudioClip PickClip(int clipIndex) {
		if (clips == null || clips.Length == 0) {
			return null;
		}
		if (clipIndex < 0) {
			return clips[Random.Range(0, clips.Length)];
		}
		return clips[Mathf.Min(clipIndex, clips.Length - 1)];
	}

	void ApplyVolume() {
		var manager = Managers.audioManager;
		float channelVolume = manager != null ? manager.GetVolume(channel) : 1f;
		source.volume = _baseVolume * _fadeVolume * channelVolume;
	}
}
