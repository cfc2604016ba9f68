using System;

/// <summary>
/// Inclusive int range with a random pick; the int counterpart of FloatRange.
/// </summary>
[Serializable]
public struct IntRange {
	public int min;
	public int max;

	public IntRange(int min, int max) {
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// Both ends can come up: IntRange(3, 4) gives 3 or 4.
	/// </summary>
	public int Random() {
		// Unity's int Range excludes its max, hence the + 1.
		return UnityEngine.Random.Range(min, max + 1);
	}
}
