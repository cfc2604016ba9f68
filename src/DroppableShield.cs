/// <summary>
/// A droppable tool that tells its shield shop whenever it is disabled.
/// </summary>
public class DroppableShield : DroppableTool
{
  public PayableShield shieldShop;

  public override void OnDisable()
  {
    base.OnDisable();

    if (shieldShop != null)
    {
      shieldShop.OnShieldDestroyed();
    }
  }
}
