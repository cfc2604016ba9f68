/*
 * Serializable record of a merchant's integer state, cargo and Side.
 */
using System;

[Serializable]
public class MerchantData
{
  public int state;
  public int cargo;
  public Side side;
}
