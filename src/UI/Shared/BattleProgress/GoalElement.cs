/*
 * Shows one goal row in the battle progress list. Init stores the goal. UpdateContent sets the
 * status sprite and the upper-cased message, then marks the layout dirty. The layout system then
 * calls CalculateLayoutInputVertical, which measures the wrapped text to produce preferredHeight.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.BattleProgress
{
	public class GoalElement : MonoBehaviour, ILayoutElement
	{
		[SerializeField]
		private Image status;
		[SerializeField]
		private Sprite[] state;
		[SerializeField]
		private Text description;
		private BattleGoal.Base goal;
		private float preferredHeight;

		/// <summary>
		/// A value of -1 tells the layout group to ignore this element for that property, so only
		/// the minimum height of 40 and the measured preferred height take part.
		/// </summary>
		float ILayoutElement.minWidth => -1;
		float ILayoutElement.preferredWidth => -1;
		float ILayoutElement.flexibleWidth => -1;
		float ILayoutElement.minHeight => 40f;
		float ILayoutElement.preferredHeight => preferredHeight;
		float ILayoutElement.flexibleHeight => -1;
		int ILayoutElement.layoutPriority => 0;

		void ILayoutElement.CalculateLayoutInputHorizontal()
		{
		}
		void ILayoutElement.CalculateLayoutInputVertical()
		{
			// Measures the text at the rect's current width with no height limit, then adds 10
			// units of padding.
			TextGenerationSettings generationSettings = description.GetGenerationSettings(new Vector2(description.rectTransform.rect.width, 0f));
			preferredHeight = StringUtil.sharedTextGenerator.GetPreferredHeight(description.text, generationSettings) + 10f;
		}

		public void Init(BattleGoal.Base goal)
		{
			this.goal = goal;
			UpdateContent();
		}

		public void UpdateContent()
		{
			// state[1] is shown when the goal's State is true, and state[0] otherwise.
			status.sprite = goal.State ? state[1] : state[0];
			description.text = goal.Message.ToUpper();
			LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
		}
	}
}
