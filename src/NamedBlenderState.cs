/*
 * Serializable struct that labels a BlenderState with a string name.
 */
using System;
using UnityEngine;

[Serializable]
public struct NamedBlenderState {
	public string name;
	public BlenderState state;
}
