/*
 * A text hint that sizes its rect to the text and tints an identifier image by side.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MouseHint {
	public class TextHint : MonoBehaviour {
		public RectTransform rectTransform;
		
		[SerializeField]
		private Text description;
		[SerializeField]
		private float maxWidth;
		
		[SerializeField] private Image identificator;
		
		public void UpdateHint(string hintText, ESide side = ESide.Any) {
			TextGenerationSettings settings = description.GetGenerationSettings(new Vector2(maxWidth, 0));
			// The width is the preferred width capped at maxWidth, plus 17, and the height is the
			// preferred height plus 10. Longer text therefore grows taller rather than wider once
			// it reaches the cap.
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(StringUtil.sharedTextGenerator.GetPreferredWidth(hintText, settings), maxWidth) + 17);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StringUtil.sharedTextGenerator.GetPreferredHeight(hintText, settings) + 10);
			description.text = hintText;
			// North is blue and South is red. Any other value, including the default Any, is
			// white.
			switch (side) {
				case ESide.North:
					identificator.color = Color.blue;
					break;
				case ESide.South:
					identificator.color = Color.red;
					break;
				default:
					identificator.color = Color.white;
					break;
			}
		}
	}
}
