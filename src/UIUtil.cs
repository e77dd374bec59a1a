/*
 * Helpers for UI panels: detecting a mouse press outside a panel, and cloning a template element
 * beside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class UIUtil {
	/// <summary>
	/// Returns true only on the frame a mouse button goes down while the pointer is over nothing,
	/// or over something outside this hierarchy; IsChildOf counts the transform itself as inside.
	/// </summary>
	public static bool CheckOutsideAction (Transform transform) {
		if (Input.GetMouseButtonDown (0) || Input.GetMouseButtonDown (1) || Input.GetMouseButtonDown (2)) {
			// The cast throws if the current input module is not a ManualInputModule.
			GameObject selected = ((ManualInputModule)EventSystem.current.currentInputModule).ObjectUnderPointer;
			if (selected == null || !selected.transform.IsChildOf (transform)) {
				return true;
			}
		}
		return false;
	}

	public static T AddElement<T> (List<T> list, RectTransform prefab) where T : MonoBehaviour {
		var go = Object.Instantiate<RectTransform> (prefab);
		// Passing false keeps the prefab's local layout under the shared parent; if the clone
		// lacks T, null is added to the list and returned.
		go.SetParent (prefab.parent, false);
		var comp = go.GetComponent<T> ();
		list.Add (comp);
		return comp;
	}
}
