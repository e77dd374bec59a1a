/*
 * Shows, as a mouse hint, a localized line for the next reconnaissance level. Reading HintGO
 * fetches the shared TextHint, fills it and returns its rect. Pointer enter and exit toggle
 * active, so Update refreshes only while the pointer is over it. Unlike the other skill hints, it
 * computes no bonus and picks a whole text per level.
 */
using UnityEngine;
using MouseHint;
using UI.Camp2D.Career;
using UnityEngine.EventSystems;
using I2.Loc;

public class ReconHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, iMouseHint {
	[SerializeField] private CommanderStats commanderStats;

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
		// Does nothing without commanderStats, even though PrepareHint accepts null. Clearing the
		// flag uses up the change.
		if (commanderStats != null && commanderStats.changed && active && hintGO != null) {
			PrepareHint();
			commanderStats.changed = false;
		}
	}
	
	private void PrepareHint() {
		PlayerController.CommanderData commanderData = PlayerController.instance.Commander;
		if (commanderStats != null) {
			commanderData = commanderStats.changedCommander;
		}
		int currentReconnaissance = commanderData.reconnaissance;
		if (currentReconnaissance < 10) { //max level
			// The key is built from the current level, so level 3 reads ".../HintIncLevel3".
			// Levels 10 and up show the max-level text instead.
			hintGO.UpdateHint(ScriptLocalization.Get("Camp/CommanderSkill/Reconnaissance/HintIncLevel" + currentReconnaissance));
		} else {
			hintGO.UpdateHint(I2.Loc.ScriptLocalization.Get ("Camp/CommanderSkill/HintMaxLevel"));
		}
	}
}
