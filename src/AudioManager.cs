using UnityEngine;

/// <summary>
/// Plays the soundtrack one track at a time, with at most one queued track waiting for the current
/// one to end, and holds the sound and music volumes (kept in the preferences) and the game-sound
/// mute, which every AudioEmitter applies to itself through GetVolume.
/// </summary>
public class AudioManager : Manager {

	public const string PPSoundVolume = "SoundVolume";
	public const string PPMusicVolume = "MusicVolume";

	[Tooltip("Seconds over which a track fades when it is replaced or faded")]
	public float trackFadeDuration = 2f;

	/// <summary>
	/// The playing instance, kept until it has ended, faded out included.
	/// </summary>
	AudioEmitter _currentTrack;
	/// <summary>
	/// A prefab; a newer queued track replaces one still waiting.
	/// </summary>
	AudioEmitter _queuedTrack;
	float _soundVolume = 1f;
	float _musicVolume = 1f;
	bool _gameSoundMuted;
	bool _paused;

	/// <summary>
	/// 0 to 1 in steps of 0.1, stored in the preferences.
	/// </summary>
	public float soundVolume {
		get { return _soundVolume; }
		set {
			float volume = ToVolumeStep(value);
			// Stored first: a first use of the preferences loads them and reapplies the stored
			// value, which this assignment then replaces.
			PrefsStore.SetFloat(PPSoundVolume, volume);
			_soundVolume = volume;
		}
	}

	/// <summary>
	/// 0 to 1 in steps of 0.1, stored in the preferences.
	/// </summary>
	public float musicVolume {
		get { return _musicVolume; }
		set {
			float volume = ToVolumeStep(value);
			// Stored first: a first use of the preferences loads them and reapplies the stored
			// value, which this assignment then replaces.
			PrefsStore.SetFloat(PPMusicVolume, volume);
			_musicVolume = volume;
		}
	}

	public override void Init() {
		_currentTrack = null;
		_queuedTrack = null;
		_gameSoundMuted = false;
		_paused = false;
		PrefsStore.CallWhenPrefsLoaded(() => {
			_soundVolume = ToVolumeStep(PrefsStore.GetFloat(PPSoundVolume, 1f));
			_musicVolume = ToVolumeStep(PrefsStore.GetFloat(PPMusicVolume, 1f));
		});
	}

	/// <summary>
	/// Starts the track now, fading out the one playing; a queued track is dropped.
	/// </summary>
	public void PlayTrack(AudioEmitter track) {
		_queuedTrack = null;
		FadeCurrentTrack();
		StartTrack(track);
	}

	/// <summary>
	/// Starts the track when the current one has ended, or now if none plays.
	/// </summary>
	public void QueueTrack(AudioEmitter track) {
		if (track == null) {
			return;
		}
		if (!TrackPlaying() && !_paused) {
			StartTrack(track);
		} else {
			_queuedTrack = track;
		}
	}

	/// <summary>
	/// The queued track, if any, starts once the fade is over.
	/// </summary>
	public void FadeCurrentTrack() {
		if (TrackPlaying()) {
			_currentTrack.FadeOut(trackFadeDuration);
		}
	}

	/// <summary>
	/// Holds the current track; no queued track starts until Resume.
	/// </summary>
	public void Pause() {
		_paused = true;
		if (TrackPlaying()) {
			_currentTrack.Pause();
		}
	}

	public void Resume() {
		_paused = false;
		if (_currentTrack != null) {
			_currentTrack.Resume();
		}
	}

	/// <summary>
	/// Silences the Game channel; interface sounds and music go on.
	/// </summary>
	public void MuteGameSound() {
		_gameSoundMuted = true;
	}

	public void MuteNone() {
		_gameSoundMuted = false;
	}

	public float GetVolume(AudioEmitter.Channel channel) {
		switch (channel) {
			case AudioEmitter.Channel.Music:
				return _musicVolume;
			case AudioEmitter.Channel.Interface:
				return _soundVolume;
			default:
				return _gameSoundMuted ? 0f : _soundVolume;
		}
	}

	void Update() {
		if (_currentTrack != null && !_currentTrack.isPlaying) {
			_currentTrack = null;
		}
		if (_currentTrack == null && _queuedTrack != null && !_paused) {
			var next = _queuedTrack;
			_queuedTrack = null;
			StartTrack(next);
		}
	}

	void StartTrack(AudioEmitter track) {
		if (track == null) {
			return;
		}
		var instance = track.Play();
		if (instance == null) {
			Debug.LogWarningFormat("AudioManager: track {0} did not start.", track.name);
		} else {
			// Whatever the prefab's channel, a track follows the music volume.
			instance.channel = AudioEmitter.Channel.Music;
		}
		_currentTrack = instance;
	}

	bool TrackPlaying() {
		return _currentTrack != null && _currentTrack.isPlaying;
	}

	/// <summary>
	/// Rounds to tenths, so repeated steps of 0.1 land on 0.7 and not 0.70000005.
	/// </summary>
	static float ToVolumeStep(float volume) {
		return Mathf.Round(Mathf.Clamp01(volume) * 10f) / 10f;
	}
}
