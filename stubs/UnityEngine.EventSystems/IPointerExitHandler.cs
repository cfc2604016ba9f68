// Stand-in for Unity's event system: IPointerExitHandler, the receiver of pointer-exit events.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
