/*
 * Each Transfer builds a new UnitOfficer from the template and adds it to the player's reserve;
 * the count is not used.
 */
using GOAP;

using UnityEngine;

namespace RewardItem {
    [CreateAssetMenu(fileName = "Officer", menuName = "Reward/Item/Officer")]
    public class Officer : Base {
        public OfficerTemplate officerTemplate;
        public override void Transfer(int count) { PlayerController.instance.AddReserveOfficer(new UnitOfficer(officerTemplate)); }
        public override ERewardType Type { get { return ERewardType.Officer; } }
    }
}
