/*
 * Fills one reward row with a brigade's name, large kind sprite and whole-number HP.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	/// <summary>
	/// A brigade joining the first corps.
	/// </summary>
	public class BrigadeElement : MonoBehaviour {
		[SerializeField] Text brigadeName = null;
		[SerializeField] Image kindImage = null;
		[SerializeField] Text hpText = null;

		public void Init(RewardSettings.BattleReward reward) {
			// The cast throws unless the item is a RewardItem.Brigade, so pass only brigade
			// rewards.
			var brigade = ((RewardItem.Brigade)reward.item).brigadeTemplate;
			brigadeName.text = brigade.Name;
			kindImage.sprite = brigade.entity.sprites.kindBig;
			hpText.text = brigade.IntHP.ToString();
		}
	}
}
