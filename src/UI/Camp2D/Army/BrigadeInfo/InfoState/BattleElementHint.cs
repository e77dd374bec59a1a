/*
 * Fills the hover hint for one battle row from the brigade's unit record: officer portrait, rank
 * and name, weapon, starting soldiers, losses and kills.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.InfoState
{
    public class BattleElementHint : MonoBehaviour
    {
#pragma warning disable 649
        [SerializeField] private OfficerPortret officerPortret;
        [SerializeField] private Image rankImage;
        [SerializeField] private Text rankName;
        [SerializeField] private Text officerName;
        [SerializeField] private Text weaponName;
        [SerializeField] private Image weaponImage;
        [SerializeField] private Text soldiersCount;
        [SerializeField] private Text lostCount;
        [SerializeField] private Text killedCount;
#pragma warning restore 649

        public void Init(UnitModelInitData unit)
        {
            // With an officer, the portrait, rank image and rank name are shown for the player's
            // side. Without one they are hidden, and the name field shows the shared empty-officer
            // text.
            var ciUnit = unit.Officer;
            if (ciUnit != null)
            {
                officerPortret.Init(ciUnit, RuntimeVars.playerSide);
                rankImage.sprite = OfficerTemplate.GetRankImage(ciUnit.Rank, RuntimeVars.playerSide);
                rankImage.gameObject.SetActive(true);
                rankName.text = ciUnit.RankName;
                rankName.gameObject.SetActive(true);
                officerName.text = ciUnit.OfficerName;
            }
            else
            {
                officerPortret.Hide();
                rankImage.gameObject.SetActive(false);
                rankName.gameObject.SetActive(false);
                officerName.text = I2.Loc.StaticKey.Shared.EmptyOfficerName;
            }

            var weaponTemplate = unit.Weapon;
            weaponName.text = weaponTemplate.Name.ToUpper();
            weaponImage.sprite = weaponTemplate.weaponImage;
            
            // Starting soldiers are MaxHP rounded up. Losses subtract IntHP from that same figure,
            // and kills round total inflicted damage down, matching the row's numbers.
            soldiersCount.text = Mathf.CeilToInt(unit.MaxHP).ToString();
            lostCount.text = (Mathf.CeilToInt(unit.MaxHP) - unit.IntHP).ToString();
            killedCount.text = Mathf.FloorToInt(unit.totalInflictedDamage).ToString();
        }
    }
}
