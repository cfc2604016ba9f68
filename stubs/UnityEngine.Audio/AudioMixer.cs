// Stand-in for the Unity engine: AudioMixer, a placeholder that stores its exposed parameters and snapshot weights.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private AudioMixerSnapshot[] _snapshots = new AudioMixerSnapshot[0];
        private float[] _weights = new float[0];

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            _snapshots = (AudioMixerSnapshot[])snapshots.Clone();
            _weights = (float[])weights.Clone();
        }
    }
}
