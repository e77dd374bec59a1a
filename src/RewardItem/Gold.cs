/*
 * Grants gold. The count is scaled by the difficulty's gold modifier, the commander's politics
 * bonus in percent and a stage adaptation factor, then rounded up to a multiple of 100.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Gold", menuName = "Reward/Item/Gold")]
    public class Gold : Base {
        public override void Transfer(int count) { PlayerController.instance.Gold += count; }
        public override ERewardType Type { get { return ERewardType.Gold; } }

        public override int ApplyCountModifiers(int count) {
            float adaptation = 1;
            // The adaptation factor stays 1 when the current stage has no adaptation data.
            if(CampaignController.instance.CurrentStage.rewardAdaptation != null) {
                adaptation = Config.gameSettings.rewardAdaptationSettings.compensationGold.Evaluate(CampaignController.instance.CurrentStage.rewardAdaptation.correctionCoefficient);
            }
            int result = Mathf.FloorToInt(count * Config.gameSettings.GetDifficultySettings().goldModifier * (1 + PlayerController.instance.Commander.PoliticsBonus / 100f) * adaptation);
            // Example: 250 × 1.0 × (1 + 10 / 100) × 1 = 275, and 275 % 100 = 75, so 25 is added to
            // give 300. An exact multiple, or a negative result whose remainder is not positive,
            // is left as is.
            int restFiveHundred = result % 100;
            if(restFiveHundred > 0) {
                result += 100 - restFiveHundred;
            }
            return result;
        } 
    }
}
