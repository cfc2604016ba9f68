using System;

/// <summary>
/// A colour as hue, saturation, brightness and alpha, each from 0 to 1; ColorFunctions converts
/// it to and from Color.
/// </summary>
[Serializable]
public struct HSBColor {
	public float h;
	public float s;
	public float b;
	public float a;
}
