/*
 * Grants recruits based on the current campaign recruit data. The count is scaled like gold and
 * rounded up to a multiple of 100.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Recruits", menuName = "Reward/Item/Recruits")]
    public class Recruits : Base {
        public override void Transfer(int count) { PlayerController.instance.AddRecruits(CampaignController.instance.CurrentRecruitsData, count); }
        public override ERewardType Type { get { return ERewardType.Recruits; } }

        public override int ApplyCountModifiers(int count) {
            float adaptation = 1;
            // The adaptation factor is read from the compensationGold curve, the same curve the
            // gold reward uses.
            if(CampaignController.instance.CurrentStage.rewardAdaptation != null) {
                adaptation = Config.gameSettings.rewardAdaptationSettings.compensationGold.Evaluate(CampaignController.instance.CurrentStage.rewardAdaptation.correctionCoefficient);
            }
            int result = Mathf.FloorToInt(count * Config.gameSettings.GetDifficultySettings().recruitesModifier * (1 + PlayerController.instance.Commander.PoliticsBonus / 100f) * adaptation);
            // Example: 120 × 1.0 × 1.0 × 1 = 120, and 120 % 100 = 20, so 80 is added to give 200.
            int restFiveHundred = result % 100;
            if(restFiveHundred > 0) {
                result += 100 - restFiveHundred;
            }
            return result;
        }
    }
}
