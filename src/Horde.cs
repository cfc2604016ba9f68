/*
 * Keeps a list of enemies on a game object; its Update does nothing.
 */
using System.Collections.Generic;

using UnityEngine;

public class Horde : MonoBehaviour
{
    public List<Enemy> enemies;

    public void Update()
    {
    }
}
