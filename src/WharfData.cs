/*
 * Serializable save state for a wharf: part counts and whether the boat has been launched.
 */
using UnityEngine;

[System.Serializable]
public class WharfData
{
    public int numAvailableParts;
    public int numStackedParts;
    public bool boatLaunched;
}
