/*
 * Shows one ribbon per player medal, refreshed each time the panel is enabled. Rows are reused by
 * index, new ones are copied from the prefab under its parent when the pool runs short, and
 * surplus rows are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.Camp2D.Career {
	public class RibbonPanel : MonoBehaviour {
		public RectTransform ribbonPrefab;
		readonly List<RibbonElement> ribbonElements = new();

		void OnEnable() {
			UpdateContent();
		}

		public void UpdateContent() {
			var medals = PlayerController.instance.Medals;

			int count = 0;

			for (int i = 0, iMax = medals.Count; i < iMax; i++) {
				var medal = medals[i];

				RibbonElement element;
				if (count < ribbonElements.Count) {
					element = ribbonElements[count];
				} else {
					element = AddElement();
				}

				// Only the medal's template is passed, so a ribbon shows nothing specific to that
				// one award.
				element.Init(medal.template);
				element.gameObject.SetActive(true);
				count++;
			}

			for (; count < ribbonElements.Count; count++) {
				ribbonElements[count].gameObject.SetActive(false);
			}
		}

		RibbonElement AddElement() {
			var rt = Object.Instantiate(ribbonPrefab);
			rt.SetParent(ribbonPrefab.parent, false);
			var element = rt.GetComponent<RibbonElement>();
			ribbonElements.Add(element);
			return element;
		}
	}
}
