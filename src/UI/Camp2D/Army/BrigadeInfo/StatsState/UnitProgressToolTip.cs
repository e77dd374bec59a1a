/*
 * Builds the mouse-over hint for the brigade info page, showing the selected brigade's progress
 * toward its next level as a whole number out of 100.
 */
using UnityEngine;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState
{
	public class UnitProgressToolTip : MonoBehaviour, iMouseHint
	{
		public RectTransform HintGO
		{
			get
			{
				var hint = Camp2DUIController.instance.mouseHint.textHint;
				hint.UpdateHint(PrepareHint(Camp2DUIController.instance.pages.army.brigadeInfo.brigade), ESide.Any);
				return hint.rectTransform;
			}
		}

		string PrepareHint(BrigadeModelInitData brigade)
		{
			// A progress fraction of 0.456 becomes 45, so the hint reads 45/100.
			var progress = Mathf.FloorToInt(UnitUtil.CalcBrigadeProgress(Camp2DUIController.instance.pages.army.brigadeInfo.brigade) * 100);
			return string.Format("<size=14>Experience to next level:\n{0}/100</size>", progress);
		}
	}
}
