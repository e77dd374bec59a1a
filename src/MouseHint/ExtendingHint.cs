/*
 * A hint panel that shows a short description and, once timeToExtend has passed, switches to the
 * long one, resizing each time. Init sets both texts and restarts the delay. Update counts time
 * until the switch happens once per Init.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MouseHint {
	public class ExtendingHint : MonoBehaviour {
		public RectTransform rectTransform;
		
		[SerializeField]
		private Text description;
		[SerializeField]
		private float maxWidth;
		[SerializeField]
		private float timeToExtend;		// delay before the long description is shown
		
		private float timer;
		private string longDescription;
		private bool extended;
		
		private void UpdateHint(string hintText) {
			TextGenerationSettings settings = description.GetGenerationSettings(new Vector2(maxWidth, 0));
			// The width is the text's preferred width capped at maxWidth, plus 17. For example,
			// text that wants 500 with maxWidth 300 becomes 317 wide. The height is the preferred
			// height under the same settings, plus 10.
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(StringUtil.sharedTextGenerator.GetPreferredWidth(hintText, settings), maxWidth) + 17);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StringUtil.sharedTextGenerator.GetPreferredHeight(hintText, settings) + 10);
			description.text = hintText;
		}
		
		public void Init(string shortDescription, string longDescription) {
			this.longDescription = longDescription;
			UpdateHint(shortDescription);
			// Resetting the timer and the flag makes every Init show the short text for the full
			// delay again.
			timer = 0;
			extended = false;
		}
		
		private void Update() {
			if (!extended) {
				timer += RuntimeVars.deltaRealTime;
				if (timer > timeToExtend) {
					// time is up, show long description
					UpdateHint(longDescription);
					extended = true;
				}
			}
		}
	}
}
