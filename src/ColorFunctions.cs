using System.Globalization;
using UnityEngine;

/// <summary>
/// Colour helpers: random skin and banner colours, hex strings without '#', an RGB distance from
/// 0 to 1, and HSB conversions with hue, saturation and brightness from 0 to 1.
/// </summary>
public static class ColorFunctions {

	public static Color RandomSkinColor() {
		return HSBToColor(Random.Range(0.03f, 0.1f), Random.Range(0.25f, 0.6f), Random.Range(0.35f, 0.95f), 1f);
	}

	/// <summary>
	/// The start colour of a kingdom is always strong; later picks range from pale to dark so a
	/// contrasting colour can be found.
	/// </summary>
	public static Color RandomBannerColor(bool start = false) {
		if (start) {
			return HSBToColor(Random.Range(0f, 1f), Random.Range(0.7f, 1f), Random.Range(0.6f, 0.9f), 1f);
		}
		return HSBToColor(Random.Range(0f, 1f), Random.Range(0.2f, 1f), Random.Range(0.1f, 1f), 1f);
	}

	/// <summary>
	/// Reads "RRGGBB", or "RRGGBBAA"; a leading '#' is allowed. Anything else throws.
	/// </summary>
	public static Color HexToColor(string hex) {
		hex = hex.TrimStart('#');
		if (hex.Length != 6 && hex.Length != 8) {
			throw new System.FormatException("Not a hex colour: '" + hex + "'");
		}
		float a = hex.Length == 8 ? HexByte(hex, 6) : 1f;
		return new Color(HexByte(hex, 0), HexByte(hex, 2), HexByte(hex, 4), a);
	}

	/// <summary>
	/// Writes "RRGGBB" in upper case, the form HexToColor reads; alpha is dropped.
	/// </summary>
	public static string ColorToHex(Color color) {
		return ByteHex(color.r) + ByteHex(color.g) + ByteHex(color.b);
	}

	/// <summary>
	/// Euclidean RGB distance scaled so black to white is 1; alpha is ignored.
	/// </summary>
	public static float ColorDistance(Color a, Color b) {
		float dr = a.r - b.r;
		float dg = a.g - b.g;
		float db = a.b - b.b;
		return Mathf.Sqrt((dr * dr + dg * dg + db * db) / 3f);
	}

	public static Color Lerp(Color a, Color b, float t) {
		return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
	}

	/// <summary>
	/// Hue wraps round; saturation, brightness and alpha are clamped to 0 to 1.
	/// </summary>
	public static Color HSBToColor(float h, float s, float b, float a) {
		h = (h % 1f + 1f) % 1f * 6f;
		s = Mathf.Clamp01(s);
		b = Mathf.Clamp01(b);
		int sector = Mathf.FloorToInt(h) % 6;
		float f = h - Mathf.Floor(h);
		float p = b * (1f - s);
		float q = b * (1f - s * f);
		float t = b * (1f - s * (1f - f));
		switch (sector) {
			case 0: return new Color(b, t, p, Mathf.Clamp01(a));
			case 1: return new Color(q, b, p, Mathf.Clamp01(a));
			case 2: return new Color(p, b, t, Mathf.Clamp01(a));
			case 3: return new Color(p, q, b, Mathf.Clamp01(a));
			case 4: return new Color(t, p, b, Mathf.Clamp01(a));
			default: return new Color(b, p, q, Mathf.Clamp01(a));
		}
	}

	public static Color HSBToColor(HSBColor hsb) {
		return HSBToColor(hsb.h, hsb.s, hsb.b, hsb.a);
	}

	public static HSBColor ColorToHSB(Color color) {
		float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
		float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
		float delta = max - min;
		float h = 0f;
		if (delta > 0f) {
			if (max == color.r) {
				h = (color.g - color.b) / delta;
			} else if (max == color.g) {
				h = (color.b - color.r) / delta + 2f;
			} else {
				h = (color.r - color.g) / delta + 4f;
			}
			h = (h / 6f + 1f) % 1f;
		}
		return new HSBColor { h = h, s = max > 0f ? delta / max : 0f, b = max, a = color.a };
	}

	private static float HexByte(string hex, int start) {
		return int.Parse(hex.Substring(start, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
	}

	private static string ByteHex(float channel) {
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2", CultureInfo.InvariantCulture);
	}
}
