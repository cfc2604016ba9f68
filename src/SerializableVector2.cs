using System;
using UnityEngine;

/// <summary>
/// A Vector2 that JsonUtility writes as the plain fields x and y; converts both ways with Vector2.
/// </summary>
[Serializable]
public struct SerializableVector2 {
	public float x;
	public float y;

	public static implicit operator Vector2(SerializableVector2 vector) {
		return new Vector2(vector.x, vector.y);
	}

	public static implicit operator SerializableVector2(Vector2 vector) {
		return new SerializableVector2 { x = vector.x, y = vector.y };
	}
}
