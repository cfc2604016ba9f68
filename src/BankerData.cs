using UnityEngine;

/// <summary>
/// Serializable so the stored coin count is saved with the player's data.
/// </summary>
[System.Serializable]
public class BankerData {
  // Number of coins stashed at the bank
  public int stashedCoins;
}
