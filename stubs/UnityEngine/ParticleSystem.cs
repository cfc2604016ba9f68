// Stand-in for the Unity engine: ParticleSystem, which stores whether it plays and emits; no particles exist.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _emissionEnabled = true;
        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private int _emitted;

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get { return _system._emissionEnabled; }
                set { _system._emissionEnabled = value; }
            }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        /// <summary>
        /// Unity's Play also starts child particle systems by default; here only this system is
        /// marked as playing.
        /// </summary>
        public void Play()
        {
            _isPlaying = true;
        }

        public void Emit(int count)
        {
            _emitted += count;
        }
    }
}
