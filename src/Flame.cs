/*
 * Wraps the Particle Playground systems under one flame. StartFlame and StopFlame switch emission
 * on every system, and the wind setter bends the particles by rewriting the last key of each
 * system's lifetime x-velocity curve.
 */
using UnityEngine;
using ParticlePlayground;

public class Flame : MonoBehaviour
{
	public Vector2 size;

	private float _wind;
	const float WindParticleVelocityMultiplier = 10;

	PlaygroundParticlesC[] _particles;

	void Awake()
	{
		// The particle systems are collected once, so child systems added later are never started,
		// stopped or bent.
		_particles = GetComponentsInChildren<PlaygroundParticlesC>();
	}

	public void StartFlame()
	{
		foreach (PlaygroundParticlesC part in _particles)
		{
			part.Emit(true);
		}
	}

	public void StopFlame()
	{
		foreach (PlaygroundParticlesC part in _particles)
		{
			part.Emit(false);
		}
	}

	public float wind
	{
		get { return _wind; }
		set 
		{ 
			foreach (PlaygroundParticlesC part in _particles)
			{
				AnimationCurve curve = part.lifetimeVelocity.x;
				// The last key moves to time 1 with value wind times 10; a wind of 0.3 gives 3.
				// _wind is only stored when at least one particle system exists.
				Keyframe keyFrame = new Keyframe(1, value * WindParticleVelocityMultiplier, 0, 0);
				curve.MoveKey(curve.length - 1, keyFrame);
				_wind = value;
			}
		}
	}
}
