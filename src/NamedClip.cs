/*
 * Serializable struct pairing a name with an AudioClip.
 */
using UnityEngine;

[System.Serializable]
public struct NamedClip {

	public string name;
	public AudioClip clip;
}
