using UnityEngine;

public class Randomizer
{
	/// <summary>
	/// Calls Randomize() on each child implementing the IRandomizer interface
	/// </summary>
	/// <param name="root">Root of the hierarchy.</param>
	public static void RandomizeChildren(Transform root)
	{
		// Includes root itself. Inactive objects are skipped.
		foreach (IRandomizer child in root.GetComponentsInChildren(typeof(IRandomizer)))
			child.Randomize();
	}
}
