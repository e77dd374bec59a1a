/*
 * Adds the given count of the configured weapon template to the player, passing 0 as the middle
 * argument.
 */
using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Weapon", menuName = "Reward/Item/Weapon")]
    public class Weapon : Base {
        public WeaponTemplate weaponTemplate;
        public override void Transfer(int count) { PlayerController.instance.AddWeapon(weaponTemplate, 0, count); }
        
        public override ERewardType Type { get { return ERewardType.Weapon; } }
    }
}
