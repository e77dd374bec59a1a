/*
 * Holds the stored name separately from the field's text. Selecting the field swaps in the stored
 * spelling for editing. When editing ends, the trimmed input is accepted only if it is non-empty
 * and different, onChanged fires only then, and focus is released afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Camp2D.Army {
	// инпут для имени юнита - пишет капсом, при выделении показывает исходное имя
	public class UnitNameInput : MonoBehaviour, ISelectHandler {
		[SerializeField] InputField inputField = null;
		[SerializeField] UnityEvent onChanged = null;

		string text;

		void Awake() {
			inputField.onEndEdit.AddListener(OnEndEdit);
		}

		internal void Init(string text) {
			this.text = text;
			inputField.text = text.ToUpper();
		}

		public void OnSelect(BaseEventData eventData) {
			inputField.text = text;
		}

		void OnEndEdit(string newName) {
			newName = newName.Trim();
			// Empty or whitespace-only input is rejected, and the field falls back to the stored
			// name.
			bool changed = !string.IsNullOrEmpty(newName) && (text != newName);
			if (changed) {
				text = newName;
			}
			inputField.text = text.ToUpper();
			if (changed) {
				onChanged.Invoke();
			}

			// Deselect is deferred rather than run inside the end-edit callback.
			Invoke("Deselect", 0);
		}

		void Deselect() {
			// Clears focus only if the field still holds it, so focus that has since moved to
			// another object is left alone.
			if (EventSystem.current.currentSelectedGameObject == inputField.gameObject) {
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		public string Text => text;
	}
}
