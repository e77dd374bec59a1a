/*
 * Builds the mouse-over hint for a difficulty display by putting the localized name of the current
 * difficulty level into a localized template.
 */
using System;
using System.Linq;
using UnityEngine;
public class DifficultyHint : MonoBehaviour, iMouseHint
{
	public RectTransform HintGO
	{
		get
		{
			MouseHint.TextHint textHint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.textHint;
			textHint.UpdateHint(I2.Loc.ScriptLocalization.Get("Shared/HintDifficulty").Replace("{[VALUE]}", EDifficultyUtil.LocalizedString(RuntimeVars.difficultyLevel)), ESide.Any);
			return textHint.rectTransform;
		}
	}
}
