/*
 * Lists the player's academy officers by reusing rows: row i shows officer i. Rows are created
 * through UIUtil.AddElement when the pool is short, and surplus rows are hidden. Each refresh
 * scrolls back to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Barracks {
	public class AcademyPanel : MonoBehaviour {
		readonly List<AcademyOfficerElement> officerElements = new();
		public RectTransform officerPrefab;
		public ScrollRect scroll;
		public Text noRecordsText;

		public void UpdateContent() {
			scroll.verticalNormalizedPosition = 1;

			var officers = PlayerController.instance.AcademyOfficers;
			int officerCount = officers.Count;
			// The placeholder text shows only when there are no academy officers.
			noRecordsText.gameObject.SetActive(officerCount <= 0);

			int count = 0;
			for (int i = 0; i < officerCount; i++) {
				var officer = officers[i];

				AcademyOfficerElement element;
				if (count < officerElements.Count) {
					element = officerElements[count];
				} else {
					element = UIUtil.AddElement(officerElements, officerPrefab);
				}

				element.Officer = officer;
				element.gameObject.SetActive(true);
				count++;
			}

			// Rows past the officer count keep their old data but are hidden.
			for (; count < officerElements.Count; count++) {
				officerElements[count].gameObject.SetActive(false);
			}
		}
	}
}
