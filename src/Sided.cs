using System;

/// <summary>
/// A pair of values, one for each side, also reachable by Side: this[Side.Left] is left.
/// </summary>
[Serializable]
public class Sided<T> {
	public T left;
	public T right;

	public T this[Side side] {
		get { return side == Side.Left ? left : right; }
		set {
			if (side == Side.Left) {
				left = value;
			} else {
				right = value;
			}
		}
	}
}
