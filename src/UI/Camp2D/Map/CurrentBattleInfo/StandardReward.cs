/*
 * Shows one reward row, for a single battle result, of the battle selected on the map page.
 * Rewards are summed by type, and the reputation arrow shows the sign of the total. If the battle
 * hides its rewards, the row hides itself instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Map.CurrentBattleInfo
{
    public class StandardReward : MonoBehaviour
    {
        [SerializeField]
        private Text goldCountText;
        [SerializeField]
        private Text recruitsCountText;
        [SerializeField]
        private Text fameCountText;
        [SerializeField]
        private Image arrow;
        [SerializeField]
        private Sprite[] arrowSprites;
        public void UpdateContent(EBattleResult result)
        {
            Campaign.BattleSettings battleSettings = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.map.CurrentMarker.Battle.battleSettings;
            if (battleSettings.hideReward)
            {
                base.gameObject.SetActive(false);
                return;
            }
            // Reactivated explicitly because a battle shown earlier with hideReward may have left
            // the row inactive.
            base.gameObject.SetActive(true);
            RewardSettings.BattleReward[] rewards = battleSettings.rewardSettings.rewards;
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            // Only rewards for the given result count, and types other than gold, recruits and
            // reputation are ignored. The loop runs backward, but the sums don't depend on order.
            // E.g. for Victory, gold 100 and 50 plus reputation -5 give 150 gold and -5
            // reputation, while a Draw gold reward of 20 is left out.
            for (int i = rewards.Length - 1; i >= 0; i--)
            {
                RewardSettings.BattleReward battleReward = rewards[i];
                if (battleReward.result == result)
                {
                    switch (battleReward.item.Type)
                    {
                        case ERewardType.Gold:
                            num += battleReward.Count;
                            break;
                        case ERewardType.Recruits:
                            num2 += battleReward.Count;
                            break;
                        case ERewardType.Reputation:
                            num3 += battleReward.Count;
                            break;
                    }
                }
            }
            this.goldCountText.text = num.ToString();
            this.recruitsCountText.text = num2.ToString();
            this.fameCountText.text = num3.ToString();
            // Positive reputation uses arrowSprites[0], negative uses arrowSprites[1], and zero
            // hides the arrow.
            if (num3 > 0)
            {
                this.arrow.gameObject.SetActive(true);
                this.arrow.sprite = this.arrowSprites[0];
            }
            else
            {
                if (num3 < 0)
                {
                    this.arrow.gameObject.SetActive(true);
                    this.arrow.sprite = this.arrowSprites[1];
                }
                else
                {
                    this.arrow.gameObject.SetActive(false);
                }
            }
        }
    }
}
