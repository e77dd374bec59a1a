/*
 * Extends the standalone input module to send a pointer-move event that Unity's standard pipeline
 * lacks. After normal processing, it reads the left-mouse pointer data and, only when the pointer
 * moved, runs iPointerMoveHandler up the hierarchy from the object under the raycast. It also
 * exposes that object directly.
 */
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class ManualInputModule : StandaloneInputModule
    {
        public override void Process()
        {
            base.Process();

            PointerEventData pointer;
            GetPointerData(kMouseLeftId, out pointer, true);

            if (!pointer.IsPointerMoving())
                return;

            // ExecuteHierarchy calls the handler on the first object, walking up from the hit
            // object through its parents, that implements it.
            ExecuteEvents.ExecuteHierarchy<iPointerMoveHandler>(pointer.pointerCurrentRaycast.gameObject, pointer, (x, y) => SendPointerMove(x, y));
        }

        public GameObject ObjectUnderPointer
        {
            get
            {
                PointerEventData pointer;
                GetPointerData(kMouseLeftId, out pointer, true);
                return pointer.pointerCurrentRaycast.gameObject;
            }
        }

        void SendPointerMove(iPointerMoveHandler handler, BaseEventData eventData)
        {
            handler.OnPointerMove(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }
    }

}
