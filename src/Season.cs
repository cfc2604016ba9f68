/*
 * Seasons take the distinct bits 1, 2 and 4, so values can be combined with bitwise OR.
 */
using UnityEngine;

public enum Season {
  Summer = 1 << 0,
  Autumn = 1 << 1,
  Winter = 1 << 2
}
