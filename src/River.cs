/*
 * Plays a river sound until world winterness reaches 0.5, checking every 10 seconds. At that point
 * it stops the sound, triggers the freeze animation and hides the splashes and particles, and the
 * coroutine then ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class River : MonoBehaviour
{
	static readonly int APFreeze = Animator.StringToHash("Freeze");

	public AudioEmitter sound;
	public Animator river;
	public ParticleSystem particles;
	public Animator splashes;

	AudioEmitter _soundEmitter;


	public void Start()
	{
		// A river already frozen when enabled, as in a winter save, stays silent.
		if (sound != null && Managers.world.winterness < 0.5f)
			_soundEmitter = sound.Play(transform.position);
	}


	void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}


	/// <summary>
	/// Stops the looping sound when the river is destroyed before freezing.
	/// </summary>
	void OnDestroy()
	{
		if (_soundEmitter != null)
		{
			_soundEmitter.Stop();
			_soundEmitter = null;
		}
	}


	IEnumerator SlowUpdate()
	{
		while (Managers.world.winterness < 0.5f)
			yield return new WaitForSeconds(10f);

		if (_soundEmitter != null)
		{
			_soundEmitter.Stop();
			_soundEmitter = null;
		}

		river.SetTrigger(APFreeze);
		splashes.gameObject.SetActive(false);
		particles.gameObject.SetActive(false);
	}
}
