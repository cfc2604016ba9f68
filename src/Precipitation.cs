/*
 * Drives a rain or snow particle system from the blender's matching weather value, emitting only
 * above 0.1 and setting the first manipulator's x velocity from the wind.
 */
using System;
using UnityEngine;
using ParticlePlayground;

public class Precipitation : MonoBehaviour
{
	public enum Type
	{
		Rain,
		Snow,
	}

	public Type type;

	PlaygroundParticlesC _particles;


	void Awake()
	{
		_particles = Require.Component<PlaygroundParticlesC>(this);
	}


	void Update()
	{
		float factor;
		if (type == Type.Rain)
			factor = Managers.blender.state.rain.value;
		else
			factor = Managers.blender.state.snow.value;

		// The mask shrinks as the value rises: factor 0.3 on 1000 particles sets the mask to 700.
		if (factor > 0.1f)
		{
			if (!_particles.emit)
				_particles.Emit(true);

			// reduce amount of particles
			_particles.particleMask = Mathf.RoundToInt(_particles.particleCount * (1f - factor));

			// add wind
			if (_particles.manipulators.Count > 0)
			{
				var windSpeed = Managers.world.WindSpeed() * 20f;
				_particles.manipulators[0].property.velocity.x = windSpeed;
			}
		}
		else if (_particles.emit)
			_particles.Emit(false);
	}
}
