/*
 * Lists the player's reserve officers by reusing rows by index. Rows are copied from the prefab
 * under the prefab's parent when the pool runs short, and surplus rows are hidden. Each refresh
 * scrolls back to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI.Camp2D.Barracks {
	public class ReservePanel : MonoBehaviour {
		readonly List<ReserveOfficerElement> officerElements = new();
		public RectTransform officerPrefab;
		public ScrollRect scroll;
		public Text noRecordsText;

		public void UpdateContent() {
			scroll.verticalNormalizedPosition = 1;

			var officers = PlayerController.instance.ReserveOfficers;
			int count = 0;
			int officerCount = officers.Count;
			// The placeholder text shows only when the reserve is empty.
			if (officerCount > 0) {
				noRecordsText.gameObject.SetActive(false);
			} else {
				noRecordsText.gameObject.SetActive(true);
			}

			for (int i = 0; i < officerCount; i++) {
				var officer = officers[i];

				ReserveOfficerElement element;
				if (count < officerElements.Count) {
					element = officerElements[count];
				} else {
					element = AddElement();
				}

				element.Officer = officer;
				element.gameObject.SetActive(true);
				count++;
			}

			// Rows past the officer count keep stale data but are hidden.
			for (; count < officerElements.Count; count++) {
				officerElements[count].gameObject.SetActive(false);
			}
		}

		ReserveOfficerElement AddElement() {
			var rt = Object.Instantiate(officerPrefab);
			rt.SetParent(officerPrefab.parent, false);
			var element = rt.GetComponent<ReserveOfficerElement>();
			officerElements.Add(element);
			return element;
		}
	}
}
