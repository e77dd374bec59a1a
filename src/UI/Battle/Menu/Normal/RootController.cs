/*
 * Main page of the in-battle menu, with restart, load, options, exit and back. Restart and exit
 * open a confirmation dialog whose callback acts only on Ok. Restart branches on
 * RuntimeVars.startMode. A campaign battle reloads the active scene and tells the campaign
 * controller to restart. Historical and own battles look up their settings by the campaign
 * controller's settings name and load them. Escape closes the menu, and enabling the page
 * refreshes the save button's state.
 */
using I2.Loc;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Battle.Menu.Normal {
	[UsedImplicitly]
	public class RootController : MonoBehaviour {
		[SerializeField] private SaveButton saveButton;
		
		private void OnEnable() {
			// Runs on every enable, so the save button reflects whether the mission is active when
			// the menu page is shown.
			saveButton.UpdateInteractable();
		}

		[UsedImplicitly]
		public void OnRestartClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation(ScriptLocalization.Get("Battle/WndBattleMenu/Normal/MessageRestartConfirmation"), EButton.Ok | EButton.Cancel, OnRestartConfirm);
		}

		private void OnRestartConfirm(EButton button) {
			if (button != EButton.Ok) {
				return;
			}

			// Any other start mode does nothing after confirmation.
			switch (RuntimeVars.startMode) {
				case EStartMode.CampaignBattle:
					LevelManager.LoadLevel(SceneManager.GetActiveScene().name);
					CampaignController.instance.RestartBattle();
					break;
				case EStartMode.HistoricalBattle:
					RestartHistoricalBattle();
					break;
				case EStartMode.OwnBattle:
					RestartOwnBattle();
					break;
			}
		}

		private void RestartHistoricalBattle() {
			string campaignName = CampaignController.instance.SettingsName;
			// An empty settings name gives a message instead of a restart.
			if (string.IsNullOrEmpty(campaignName)) {
				MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation("The battle uses outdate save and impossible to restart the battle.", EButton.Ok, null);
				return;
			}

			// Settings come back null when no historical battle has that name, and a message is
			// shown.
			HistoricalBattleSettings settings = HistoricalBattlesSettings.Load().GetBattleWithName(campaignName);
			if (settings == null) {
				MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation("Battle not found", EButton.Ok, null);
				return;
			}
			LevelManager.LoadHistoricalBattle(settings);
		}

		private void RestartOwnBattle() {
			string campaignName = CampaignController.instance.SettingsName;
			if (string.IsNullOrEmpty(campaignName)) {
				MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation("The battle uses outdate save and impossible to restart the battle.", EButton.Ok, null);
				return;
			}

			// Same lookup as the historical case, but against the own-battles list.
			OwnBattleSettings settings = OwnBattlesSettings.Load().GetBattleWithName(campaignName);
			if (settings == null) {
				MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation("Battle not found", EButton.Ok, null);
				return;
			}
			LevelManager.LoadOwnBattle(settings);
		}
		
		[UsedImplicitly, SuppressMessage("ReSharper", "UnusedMember.Global", Justification="Binded via editor")]
		public void OnLoadClick() {
			// Switching the menu state goes through the menu's State setter, which hides this page
			// and shows the Load page.
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Load;
		}
		
		[UsedImplicitly, SuppressMessage("ReSharper", "UnusedMember.Global", Justification="Binded via editor")]
		public void OnOptionsClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Options;
		}

		[UsedImplicitly, SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Binded via editor")]
		public void OnExitClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.ShowConfirmation(ScriptLocalization.Get("Shared/MessageExitToMainMenu"), EButton.Ok | EButton.Cancel, OnExitConfirm);
		}

		private void OnExitConfirm(EButton button) {
			if (button != EButton.Ok) {
				return;
			}
			LevelManager.LoadMainMenu();
		}

		[UsedImplicitly, SuppressMessage("ReSharper", "UnusedMember.Global", Justification="Binded via editor")]
		public void OnBackClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.Close();
		}

		private void Update() {
			// Escape is polled each frame while this page is active and closes the whole menu, not
			// just this page.
			if (Input.GetKeyDown(KeyCode.Escape)) {
				OnBackClick();
			}
		}
	}
}
