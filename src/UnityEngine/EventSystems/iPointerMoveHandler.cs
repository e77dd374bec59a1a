/*
 * Event system handler that receives pointer move events.
 */
namespace UnityEngine.EventSystems
{
    public interface iPointerMoveHandler : IEventSystemHandler
    {
        void OnPointerMove(PointerEventData eventData);
    }
}
