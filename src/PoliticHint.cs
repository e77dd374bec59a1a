/*
 * Shows, as a mouse hint, the control the next politics level would give. Reading HintGO fills the
 * shared TextHint and returns its rect. Pointer enter and exit toggle active, and Update refreshes
 * the text while the pointer is over it whenever commanderStats reports a change, then clears that
 * flag.
 */
using UnityEngine;
using MouseHint;
using UnityEngine.EventSystems;
using UI.Camp2D.Career;


public class PoliticHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, iMouseHint {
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
		// Falls back to the player's commander only when commanderStats is null.
		PlayerController.CommanderData commanderData = PlayerController.instance.Commander;
		if (commanderStats != null) {
			commanderData = commanderStats.changedCommander;
		}
		int level = commanderData.politics + 1;
		float avaibleControl = commanderData.PoliticsBonus;
		
		if (level <= 10) { //max level
			// Politics 4 gives level 5 and reads politicBonus[4], added to the current
			// PoliticsBonus. Politics 10 or more shows the max-level text.
			float controlBonus = Config.gameSettings.commander.politicBonus[level - 1];
			hintGO.UpdateHint(string.Format(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/Politics/HintInc"), avaibleControl + controlBonus));
		} else {
			hintGO.UpdateHint(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/HintMaxLevel"));
		}
	}
}
