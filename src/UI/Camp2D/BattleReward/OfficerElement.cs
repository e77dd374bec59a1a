/*
 * Fills an officer reward row with the portrait, the rank image and the name, all drawn for the
 * player's side.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	/// <summary>
	/// An officer joining the reserve.
	/// </summary>
	public class OfficerElement : MonoBehaviour {
		[SerializeField] OfficerPortret officerImage = null;
		[SerializeField] Image rankImage = null;
		[SerializeField] Text officerName = null;

		public void Init(RewardSettings.BattleReward reward) {
			// The cast throws unless the reward's item is a RewardItem.Officer, so this element
			// only fits officer rewards.
			var officer = ((RewardItem.Officer)reward.item).officerTemplate;
			officerImage.Init(officer, RuntimeVars.playerSide);
			rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
			officerName.text = officer.OfficerName;
		}
	}
}
