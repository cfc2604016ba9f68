/*
 * Serializable struct pairing a name with a Wave.
 */
using System;
using UnityEngine;

[Serializable]
public struct NamedWave {

	public string name;
	public Wave wave;
}
