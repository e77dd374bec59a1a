/*
 * Gives the player the configured medal once per Transfer; the count is not used.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Medal", menuName = "Reward/Item/Medal")]
    public class Medal : Base {
        public MedalTemplate medalTemplate;
        public override void Transfer(int count) { PlayerController.instance.AddMedal(medalTemplate); }
        public override ERewardType Type { get { return ERewardType.Medal; } }
    }
}
