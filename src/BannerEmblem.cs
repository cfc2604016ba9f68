/*
 * Serializable struct holding an emblem sprite, its description and an includeRandomly flag.
 */
using System;
using UnityEngine;

[Serializable]
public struct BannerEmblem {
	public bool includeRandomly;
	public Sprite sprite;
	public String description;
}
