/*
 * A serializable save container that holds only the Land.
 */
using System;
using UnityEngine;

[Serializable]
public class GameData
{
    public Land land;
}
