// Stand-in for Unity's event system: IPointerEnterHandler, the receiver of pointer-enter events.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
