/*
 * Serializable record holding the count of presents that remain.
 */
using UnityEngine;
using System;

[Serializable]
public class ChristmasSleighData
{
	public int remainingPresents;
}
