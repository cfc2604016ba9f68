// Stand-in for the Unity engine: AudioSource; it plays silently, for its clip's length in scaled time unless it loops.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private float _volume = 1f;
        private bool _loop;
        private bool _playOnAwake = true;
        private float _maxDistance = 500f;
        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _startTime;
        [NonSerialized] private float _offset;

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return _loop; }
            set { _loop = value; }
        }

        public bool playOnAwake
        {
            get { return _playOnAwake; }
            set { _playOnAwake = value; }
        }

        public float maxDistance
        {
            get { return _maxDistance; }
            set { _maxDistance = value; }
        }

        public bool isPlaying
        {
            get
            {
                // Disabling the source only hides playback here: on re-enable it reports playing
                // again if time is left, whereas Unity stops a disabled source.
                if (!_playing || _paused || _clip == null || !isActiveAndEnabled)
                    return false;
                return _loop || Played() < _clip.length;
            }
        }

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled)
                return;
            _playing = true;
            _paused = false;
            _offset = 0f;
            // Playback time uses scaled Time.time, whereas Unity audio ignores Time.timeScale.
            _startTime = Time.time;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            _offset = Played();
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused)
                return;
            _paused = false;
            _startTime = Time.time;
        }

        private float Played()
        {
            return _paused ? _offset : _offset + Time.time - _startTime;
        }
    }
}
