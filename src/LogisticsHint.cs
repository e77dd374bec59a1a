/*
 * Shows, as a mouse hint, the movement bonus the next logistics level would give. Reading HintGO
 * fetches the shared TextHint, fills it and returns its rect. Pointer enter and exit toggle
 * active, which limits the refresh in Update to the time the pointer is over it.
 */
using UnityEngine;
using MouseHint;
using UnityEngine.EventSystems;
using UI.Camp2D.Career;

public class LogisticsHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, iMouseHint {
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
		// Skipped when commanderStats is unassigned. Clearing the shared flag uses up the change for any
		// other hint.
		if (commanderStats != null && commanderStats.changed && active && hintGO != null) {
			PrepareHint();
			commanderStats.changed = false;
		}
	}

	private void PrepareHint() {
		// The player's commander is used only when no commanderStats is assigned; otherwise its
		// changedCommander is shown.
		PlayerController.CommanderData commanderData = PlayerController.instance.Commander;
		if (commanderStats != null) {
			commanderData = commanderStats.changedCommander;
		}
		int level = commanderData.logistics + 1;
		float movementBonus = commanderData.LogisticsBonus;

		if (level <= 10) { //max level
			// Indexed by the current logistics value. Logistics 9 gives level 10 and reads
			// logisticsBonus[9], while logistics 10 gives level 11 and shows the max-level text.
			float incomeBonus = Config.gameSettings.commander.logisticsBonus[level - 1];
			hintGO.UpdateHint(string.Format(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/Logistics/HintInc"), movementBonus + incomeBonus));
		} else {
			hintGO.UpdateHint(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/HintMaxLevel"));
		}
	}
}
