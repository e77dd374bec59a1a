/*
 * Shows the last battle's name and result with the delayed reward the player is about to receive.
 * Open totals the static reward's gold, recruits, reputation and commander points into their
 * texts, lets AdditionalReward fill its part, and opens the window only after all content is set.
 * OnOkClick transfers the delayed reward and then closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	/// <summary>
	/// Window listing the campaign's delayed reward. Closing it with Ok hands the reward to the
	/// player.
	/// </summary>
	public class RootController : Window {
		[SerializeField] Text battleNameText = null;
		[SerializeField] Text resultText = null;
		[SerializeField] Text goldText = null;
		[SerializeField] Text recruitsText = null;
		[SerializeField] Text reputationText = null;
		[SerializeField] Text commanderPointsText = null;
		[SerializeField] AdditionalReward additionalReward = null;

		public override void Open(WindowsController windowsController) {
			var lastBattle = CampaignController.instance.LastBattle;
			battleNameText.text = lastBattle.battleSettings.BattleName;
			// The result text is a localized string chosen by the battle's result.
			resultText.text = I2.Loc.StaticKey.Shared.BattleResult(lastBattle.result);

			// Entries of one type add up; the other types are listed by AdditionalReward.
			int gold = 0, recruits = 0, reputation = 0, commanderPoints = 0;
			var rewards = CampaignController.instance.delayedReward.staticReward;
			// Order does not change the sums, so the backward walk gives the same totals; a type
			// with no entries shows 0.
			for (int i = rewards.Count - 1; i >= 0; i--) {
				var reward = rewards[i];
				switch (reward.item.Type) {
					case ERewardType.Gold:
						gold += reward.Count;
						break;
					case ERewardType.Recruits:
						recruits += reward.Count;
						break;
					case ERewardType.Reputation:
						reputation += reward.Count;
						break;
					case ERewardType.CommanderPoints:
						commanderPoints += reward.Count;
						break;
				}
			}
			goldText.text = gold.ToString();
			recruitsText.text = recruits.ToString();
			reputationText.text = reputation.ToString();
			commanderPointsText.text = commanderPoints.ToString();

			additionalReward.Init();
			base.Open(windowsController);
		}

		public void OnOkClick() {
			CampaignController.instance.delayedReward.Transfer();
			Close();
		}
	}
}
