/*
 * Shows, as a mouse hint, the army capacity the next organization level would give. Reading HintGO
 * fetches the shared TextHint from Camp2DUIController, fills it and returns its rect. Pointer
 * enter and exit set active. While the pointer is over it, Update rewrites the text whenever
 * commanderStats reports a change and then clears that flag.
 */
using UnityEngine;
using MouseHint;
using UnityEngine.EventSystems;
using UI.Camp2D.Career;

public class ArmyHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, iMouseHint {
	public CommanderStats commanderStats;

	private TextHint hintGO;
	private bool active;

	public RectTransform HintGO {
		get {
			// The TextHint is shared and fetched again on every read, so it is filled here before
			// its rect is handed back.
			hintGO = Camp2DUIController.instance.mouseHint.textHint;
			PrepareHint();
			return hintGO.rectTransform;
		}
	}
	
	private void Update() {
		if (commanderStats.changed && active && hintGO != null) {
			PrepareHint();
			commanderStats.changed = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		active = true;
	}

	public void OnPointerExit(PointerEventData eventData) {
		active = false;
	}

	private void PrepareHint() {
		PlayerController.CommanderData commanderData = PlayerController.instance.Commander;
		if (commanderStats != null) {
			commanderData = commanderStats.changedCommander;
		}
		int level = commanderData.organization + 1;

		// An organization of 10 or more gives a level above 10, which shows the max-level text.
		if (level <= 10) { //max level
			var organizationBonus = Config.gameSettings.commander.organizationBonus;
			ArmyCapacity capacity = CampaignController.instance.CapacityBonus + CampaignController.instance.CampSettings.armyCapacity;
			// Adds the bonus of every level up to the next one. With organization 2 the level is
			// 3, so organizationBonus[0], [1] and [2] go on top of the camp's base capacity plus
			// CapacityBonus.
			for (int i = 0; i < level; i++) {
				capacity += organizationBonus[i];
			}

			hintGO.UpdateHint(string.Format(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/ArmyOrganization/HintInc"), 
				capacity.corps, capacity.divisions, capacity.brigades, capacity.infantryMaxHp));
		} else {
			hintGO.UpdateHint(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/HintMaxLevel"));
		}
	}
}
