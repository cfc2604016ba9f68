/*
 * Assigns a random controller from options to the Animator, on Awake if enabled or whenever
 * Randomize is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomizeAnimatorController : MonoBehaviour, IRandomizer
{
	public List<RuntimeAnimatorController> options;
	public bool randomizeOnAwake = true;


	void Awake()
	{
		if (randomizeOnAwake)
			Randomize();
	}


	public void Randomize()
	{
		GetComponent<Animator>().runtimeAnimatorController = options[Random.Range(0, options.Count)];
	}
}
