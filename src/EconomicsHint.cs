/*
 * Shows, as a mouse hint, the income the next economy level would give. Reading HintGO fills the
 * shared TextHint and returns its rect. Pointer enter and exit toggle active, so Update refreshes
 * the text only while the pointer is over it and commanderStats reports a change; Update then
 * clears that flag.
 */
using UnityEngine;
using MouseHint;
using UnityEngine.EventSystems;
using UI.Camp2D.Career;

public class EconomicsHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, iMouseHint {
	public CommanderStats commanderStats;

	private TextHint hintGO;
	private bool active;
	
	public RectTransform HintGO {
		get {
			hintGO = Camp2DUIController.instance.mouseHint.textHint;
			PrepareHint();
			return hintGO.rectTransform;
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		active = true;
	}
	
	public void OnPointerExit(PointerEventData eventData) {
		active = false;
	}

	private void Update() {
		if (commanderStats.changed && active && hintGO != null) {
			PrepareHint();
			commanderStats.changed = false;
		}
	}

	private void PrepareHint() {
		PlayerController.CommanderData commanderData = PlayerController.instance.Commander;
		if (commanderStats != null) {
			commanderData = commanderStats.changedCommander;
		}
		int level = commanderData.economy + 1;
		float avaibleIncome = commanderData.EconomyBonus;

		if (level <= 10) { //max level
			// level - 1 equals the current economy value. Economy 3 reads economyBonus[3] and adds
			// it to the current EconomyBonus.
			float incomeBonus = Config.gameSettings.commander.economyBonus[level - 1];
			hintGO.UpdateHint(string.Format(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/Economy/HintInc"), avaibleIncome + incomeBonus));
		} else {
			hintGO.UpdateHint(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/HintMaxLevel"));
		}
	}
}
