/*
 * Carries only a text for display; its Transfer changes no player state.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Notification", menuName = "Reward/Item/Notification")]
    public class Notification : Base {
        [TextArea(3, 10)]
        public string text;

        public override void Transfer(int count) { }
        public override ERewardType Type { get { return ERewardType.Notification; } }
    }
}
