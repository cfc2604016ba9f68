/*
 * Serializable struct pairing a pattern sprite with its description; unlike the emblem struct, it
 * has no random-inclusion flag.
 */
using System;
using UnityEngine;

[Serializable]
public struct BannerPattern {
	public Sprite sprite;
	public String description;
}
