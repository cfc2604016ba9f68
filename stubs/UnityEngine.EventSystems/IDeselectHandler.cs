// Stand-in for Unity's event system: IDeselectHandler, the receiver of deselection events.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
