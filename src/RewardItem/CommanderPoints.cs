/*
 * Adds the count to the player's commander points without any modifier.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "CommanderPoints", menuName = "Reward/Item/CommanderPoints")]
    public class CommanderPoints : Base {
        public override void Transfer(int count) { PlayerController.instance.CommanderPoints += count; }
        public override ERewardType Type { get { return ERewardType.CommanderPoints; } }
    }
}
