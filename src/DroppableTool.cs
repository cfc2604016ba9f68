/// <summary>
/// A droppable that adds no behaviour of its own to Droppable.
/// </summary>
public class DroppableTool : Droppable
{
}
