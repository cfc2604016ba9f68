/*
 * Serializable holder for an array of state-fader data.
 */
using UnityEngine;

[System.Serializable]
class BlenderData
{
    public BlenderStateFaderData[] states;
}
