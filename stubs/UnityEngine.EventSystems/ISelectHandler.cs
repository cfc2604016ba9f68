// Stand-in for Unity's event system: ISelectHandler, the receiver of selection events.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
