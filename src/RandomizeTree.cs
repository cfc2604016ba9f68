/*
 * Places a tree in front at zFront with white tint or behind at zBack with backColor, at even
 * odds, then adds a random z offset. Example: behind with a random value of 0.5 gives 1.6 + 0.005
 * = 1.605.
 */
using UnityEngine;

public class RandomizeTree : MonoBehaviour, IRandomizer
{
	public Color backColor;
	public float zFront = 0.01f;
	public float zBack = 1.6f;
	public float randomOffsetRange = 0.01f;


	public void Randomize()
	{
		var pos = transform.localPosition;

		if (Random.value < 0.5f)
		{
			pos.z = zFront;

			// fix some coloring
			foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
				sr.color = Color.white;
		}
		else
		{
			pos.z = zBack;

			// fix some coloring
			foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
				sr.color = backColor;
		}

		pos.z += Random.value * randomOffsetRange;

		transform.localPosition = pos;
	}
}
