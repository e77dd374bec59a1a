using UnityEngine;

namespace RewardItem {
    /// <summary>
    /// Adds the count to the player's reputation. Only losses are scaled by difficulty.
    /// </summary>
    [CreateAssetMenu(fileName = "Reputation", menuName = "Reward/Item/Reputation")]
    public class Reputation : Base {
        public override void Transfer(int count) { PlayerController.instance.Reputation += count; }
        public override ERewardType Type { get { return ERewardType.Reputation; } }

        public override int ApplyCountModifiers(int count) {
            // Gains of 1 or more pass unchanged. Zero or negative counts are multiplied and
            // floored, so -5 × 1.5 = -7.5 becomes -8.
            if (count > 0) { return count; }
            return Mathf.FloorToInt(count * Config.gameSettings.GetDifficultySettings().reputationModifier);
        }
    }
}
