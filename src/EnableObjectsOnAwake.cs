/*
 * Activates every listed GameObject once, when this component wakes up.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableObjectsOnAwake : MonoBehaviour
{
  public List<GameObject> children;

  private void Awake()
  {
    foreach (var child in children)
    {
      child.SetActive(true);
    }
  }
}
