using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// overGO shows while hovered and downGO while pressed. Either one may be left unassigned.
/// </summary>
public class MouseOver : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
	public GameObject overGO;				// visual feedback when mouse over
	public GameObject downGO;				// visual feedback when mouse down
	
	/// <summary>
	/// Both visuals are cleared here because exit and up events are not delivered to a disabled
	/// object.
	/// </summary>
	private void OnDisable() {
		if (overGO) {
			overGO.SetActive(false);
		}
		if (downGO) {
			downGO.SetActive(false);
		}
	}
	
	public virtual void OnPointerEnter(PointerEventData eventData) {
		// Coming back over the button while its own press is still held shows the pressed visual,
		// not the hover one.
		if (eventData.pointerPress == this.gameObject) {
			// just pressed on this button
			if (downGO) {
				downGO.SetActive(true);
			}
		} else {
			// mouse just enters
			if (overGO) {
				overGO.SetActive(true);
			}
		}
	}
	
	public virtual void OnPointerExit(PointerEventData eventData) {
		// turn off all visuals
		if (overGO) {
			overGO.SetActive(false);
		}
		if (downGO) {
			downGO.SetActive(false);
		}
	}

	public virtual void OnPointerDown(PointerEventData eventData) {
		if (overGO) {
			overGO.SetActive(false);
		}
		if (downGO) {
			downGO.SetActive(true);
		}
	}
	
	public virtual void OnPointerUp(PointerEventData eventData) {
		if (downGO) {
			downGO.SetActive(false);
		}
		// Hover returns after release only if the pointer is still over this object or one of its
		// children.
		GameObject currentGO = eventData.pointerCurrentRaycast.gameObject;
		if (currentGO != null // mouse is over some object
			&& currentGO.transform.IsChildOf( this.transform ) // and this object is our with child
			&& overGO) {	// and we have highlight object
			overGO.SetActive(true);
		}
	}
}
