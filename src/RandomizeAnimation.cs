/*
 * Sets the animator's Variation integer to a random value from 0 to variations − 1, on Awake or
 * whenever Randomize is called.
 */
using UnityEngine;

public class RandomizeAnimation : MonoBehaviour, IRandomizer
{
	static readonly int APVariation = Animator.StringToHash("Variation");

	public int variations;
	public bool randomizeOnAwake = true;


	void Awake()
	{
		if (randomizeOnAwake)
			Randomize();
	}


	public void Randomize()
	{
		GetComponent<Animator>().SetInteger(APVariation, Random.Range(0, variations));
	}
}
