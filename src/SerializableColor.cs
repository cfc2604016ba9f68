using System;
using UnityEngine;

/// <summary>
/// A Color that JsonUtility writes as the plain fields r, g, b and a; converts both ways with Color.
/// </summary>
[Serializable]
public struct SerializableColor {
	public float r;
	public float g;
	public float b;
	public float a;

	public static implicit operator Color(SerializableColor color) {
		return new Color(color.r, color.g, color.b, color.a);
	}

	public static implicit operator SerializableColor(Color color) {
		return new SerializableColor { r = color.r, g = color.g, b = color.b, a = color.a };
	}
}
