// Stand-in for Unity's event system: ICancelHandler, the receiver of cancel events.
namespace UnityEngine.EventSystems
{
    public interface ICancelHandler
    {
        void OnCancel(BaseEventData eventData);
    }
}
