using System;
using UnityEngine;

/// <summary>
/// A Vector3 that JsonUtility writes as the plain fields x, y and z; converts both ways with Vector3.
/// </summary>
[Serializable]
public struct SerializableVector3 {
	public float x;
	public float y;
	public float z;

	public static implicit operator Vector3(SerializableVector3 vector) {
		return new Vector3(vector.x, vector.y, vector.z);
	}

	public static implicit operator SerializableVector3(Vector3 vector) {
		return new SerializableVector3 { x = vector.x, y = vector.y, z = vector.z };
	}
}
