using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

namespace UI {
	[RequireComponent(typeof(RectTransform))]
	public class WindowsController : MonoBehaviour, IPointerDownHandler {
		private Window currentWindow;   // window to render
		private List<Window> windowsStack = new List<Window>();    // list of all pushed windows
		private Vector3[] worldCorners = new Vector3[4];    // controller rect corners in world coordinates
		private Vector3[] windowWorldCorners = new Vector3[4];  // window rect corners in world coordinates
		
		public Window CurrentWindow {
			get {
				return currentWindow;
			}
		}
		
		public void OnPointerDown( PointerEventData eventData ) {
			// if clicked outside window, call its OnOutsideAction()
			if (eventData.pointerCurrentRaycast.gameObject == this.gameObject) {
				// Assumes a current window exists. OpenWindow activates this object only when it
				// shows a window.
				currentWindow.OnOutsideAction();
			}
		}
		
		public void OpenWindow( Window windowToPush ) {
			// skip if already added
			if (windowsStack.IndexOf(windowToPush) >= 0) {
				Debug.LogError("Window <color=yellow>" + windowToPush.gameObject.name + "</color> already added");
				return;
			}
			Debug.Log("Window <color=yellow>" + windowToPush.gameObject.name + "</color> added");
			
			// set window as child, use local space
			Vector2 localOffset = Vector2.zero;	// amount of window rect should be translated
			GetComponent<RectTransform>().GetWorldCorners(worldCorners);	// controller w corners
			RectTransform windowRectTransform = windowToPush.GetComponent<RectTransform>();
			// Reparent first, with local layout kept, so the corners read next are measured where
			// the window will actually sit.
			windowRectTransform.SetParent(this.transform, false);
            windowRectTransform.GetWorldCorners(windowWorldCorners);    // window neww corners
            // Each axis is clamped on its own. Example: controller x spans 0..100 and window x
            // spans 80..120, so the offset is -20 and the window ends at 60..100. A window at
            // least as wide as the controller is aligned to the left edge instead.
            if ((windowWorldCorners[2].x - windowWorldCorners[0].x) >= (worldCorners[2].x - worldCorners[0].x)) {
				localOffset.x = worldCorners[0].x - windowWorldCorners[0].x;	// too large pop-up, place in left corners
			} else if (windowWorldCorners[0].x < worldCorners[0].x) {
				localOffset.x = worldCorners[0].x - windowWorldCorners[0].x;	// left corners are out, set it on their place
			} else if (windowWorldCorners[2].x > worldCorners[2].x) {
				localOffset.x = worldCorners[2].x - windowWorldCorners[2].x;	// right corners are out, set it on their place
			} else {
				// center is in place
			}
			// A window at least as tall as the controller is aligned to the top edge, so its upper
			// part stays visible.
			if ((windowWorldCorners[2].y - windowWorldCorners[0].y) >= (worldCorners[2].y - worldCorners[0].y)) {
				localOffset.y = worldCorners[2].y - windowWorldCorners[2].y;	// too large popup, place in upper corners
			} else if (windowWorldCorners[0].y < worldCorners[0].y) {
				localOffset.y = worldCorners[0].y - windowWorldCorners[0].y;	// lower corners are out, set it on their place
			} else if (windowWorldCorners[2].y > worldCorners[2].y) {
				localOffset.y = worldCorners[2].y - windowWorldCorners[2].y;	// upper corners are out, set it on their place
			} else {
				// center is in place
			}
			// The offset is measured in world space, so it is turned into the parent's local
			// space, scale included, before it moves anchoredPosition.
			localOffset = this.transform.InverseTransformVector( localOffset );	// transform world corner delta into local space
			windowRectTransform.anchoredPosition += localOffset;
			// add to end of stack
			windowsStack.Add(windowToPush);
			windowToPush.OnAdded();
			
			if (currentWindow == null) {
				// first window, turn on this gameObject
				this.gameObject.SetActive(true);
				currentWindow = windowToPush;
				// display window
				ShowCurrentWindow();
			} else if (windowToPush.priority > currentWindow.priority) {
				// pushed window has higher priority, hide currentWindow and push new one
				HideCurrentWindow();
			} else {
				// windows with higher or equal priority exists, stack pushed window
				// do nothing, it will be rendered after
			}
		}
		
		public void CloseWindow( Window windowToDel ) {
			// skip if wasn't added
			if (windowsStack.Remove(windowToDel)) {
				// removed safely
				Debug.Log("Window <color=yellow>" + windowToDel.gameObject.name + "</color> removed");
				// OnRemoved runs before the close callbacks when the removed window is the current
				// one.
				windowToDel.OnRemoved();
				if (currentWindow == windowToDel) {
					HideCurrentWindow();
				}
			} else {
				Debug.LogError("Window <color=yellow>" + windowToDel.gameObject.name + "</color> can't be removed");
			}
		}
		
		private void ShowCurrentWindow() {
			currentWindow.gameObject.SetActive(true);
			currentWindow.OnOpenStart();
			currentWindow.OnOpenFinish();
		}
		
		/// <summary>
		/// Called both when the current window is closed and when it is preempted. In the preempted
		/// case it is still in the list.
		/// </summary>
		private void HideCurrentWindow() {
			// hide current window
			currentWindow.OnCloseStart();
			currentWindow.gameObject.SetActive(false);
			currentWindow.OnCloseFinish();
			// get next window
			if (windowsStack.Count > 0) {
				int index = 0;
				// Strict '>' keeps the earliest pushed window among equal priorities, e.g.
				// priorities [1, 3, 3] give index 1.
				for (int i = 1; i < windowsStack.Count; i++) {
					if (windowsStack[i].priority > windowsStack[index].priority) {
						index = i;
					}
				}
				currentWindow = windowsStack[index];
				ShowCurrentWindow();
			} else {
				// all windows were closed, hide current gameObject
				currentWindow = null;
				this.gameObject.SetActive(false);
			}
		}
	}
}
