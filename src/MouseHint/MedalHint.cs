/*
 * Fills a medal hint from a MedalTemplate: the header gets its name, the body its description and
 * the image its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MouseHint {
	public class MedalHint : MonoBehaviour {
		public RectTransform rectTransform;
		public Text headerText;
		public Text descriptionText;
		public Image medalSprite;

		public void UpdateHint( MedalTemplate data ) {
			headerText.text = data.Name;
			descriptionText.text = data.Description;
			medalSprite.sprite = data.medalSprite;
		}
	}
}
