/*
 * Debug page that ends the current mission or the whole battle, with a result passed in as an int
 * and cast to the game's enums.
 */
using UnityEngine;

namespace UI.Battle.General.DebugPanel.Finish {
	public class RootController : MonoBehaviour {
		public void FinishMission(int result) {
			BattleLogic.instance.missionManager.CurrentMission.state = (MissionDefinition.EState) result;
			BattleLogic.instance.missionManager.FinishMission();
		}

		public void FinishBattle(int result) {
			// Before the battle result is reported, the current command is aborted, missions are
			// deactivated, speed is set to zero, and front lines and battle units are removed.
			GameInputController.instance.AbortCurrentCommand();
			BattleLogic.instance.missionManager.Deactivate();
			BattleLogic.instance.GameSpeed = 0f;
			FrontLinesHolder.instance.Cleanup();
			BattleController.instance.RemoveBattleUnits();
			BattleLogic.instance.FinishBattle((EBattleResult) result);
		}
		
		public void OnBackClick() {
			// Returns to the main debug page through the parent panel.
			GetComponentInParent<UI.Battle.General.DebugPanel.RootController>().CurrentPage = UI.Battle.General.DebugPanel.RootController.EPage.Main;
		}
	}
}
