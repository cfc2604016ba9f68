/*
 * Plays an AudioSource only while the season and time of day fall inside its settings, fading
 * volume in and out. Update compares _playing with InTimeInterval each frame and starts or stops
 * on a change. Both paths reuse one fade coroutine, stopping the previous one first so two fades
 * never set the volume at once.
 */
using System.Collections;
using UnityEngine;

public class TimeBasedAudio : MonoBehaviour {

  [TimeOfDay]
  public float startTime;
  [TimeOfDay]
  public float endTime;
  public float fadeDuration = 2f;

  [EnumFlagButtons]
  public Season season = Season.Summer | Season.Autumn | Season.Winter;
  
  private AudioSource _audioSource;
  private bool _playing;
  private float _maxVolume;
  private Coroutine _fade;

  private void Awake() {
    _audioSource = Require.Component<AudioSource>(this);
    // A source that plays on awake counts as already playing, at full volume with no fade-in.
    _playing = _audioSource.playOnAwake;
    _maxVolume = _audioSource.volume;
  }

  private void Update() {
    if (!_playing && InTimeInterval()) {
      StartPlaying();
    } else if (_playing && !InTimeInterval()) {
      StopPlaying();
    }
  }

  private bool InTimeInterval() {
    float now = Managers.director.currentTime;

    bool isInSeason = ((season & Season.Summer) == Season.Summer) && Managers.world.summerness > 0.5f ||
                      ((season & Season.Autumn) == Season.Autumn) && Managers.world.autumnness > 0.5f ||
                      ((season & Season.Winter) == Season.Winter) && Managers.world.winterness > 0.5f;
    
    // Equal times mean always. Otherwise start is included and end excluded, wrapping round when
    // start > end: start 20, end 4 plays at 22 and 2 but not at 10.
    return isInSeason && 
           (startTime == endTime ||
            (startTime < endTime && now >= startTime && now < endTime) ||
            (startTime >= endTime && (now >= startTime || now < endTime)));
  }

  private void StartPlaying() {
    _playing = true;
    _audioSource.Play();
    if (_fade != null) StopCoroutine(_fade);
    _fade = StartCoroutine(FadeRoutine(_audioSource.volume, _maxVolume, fadeDuration));
  }

  private void StopPlaying() {
    _playing = false;
    if (_fade != null) StopCoroutine(_fade);
    // Stopping only fades to 0; the source keeps running silently, and StartPlaying calls Play
    // again later.
    _fade = StartCoroutine(FadeRoutine(_audioSource.volume, 0f, fadeDuration));
  }

  private IEnumerator FadeRoutine(float from, float to, float duration) {
    float elapsed = 0f;
    while (elapsed < duration) {
      yield return null;
      if (_audioSource == null || !_audioSource.isPlaying) {
        yield break;
      }
      elapsed += Time.deltaTime;
      _audioSource.volume = Mathf.Lerp(from, to, elapsed / duration);
    }
  }
}
