/*
 * Fills one officer row on the end-of-battle screen from a UnitOfficer and the rank it held before
 * the battle. The row always shows the portrait, the old rank's image and name, and the officer's
 * name, then marks the officer as dead, wounded or promoted.
 */
using UnityEngine;
using UnityEngine.UI;
using GOAP;
using I2.Loc;

namespace UI.Battle.Window.BattleEnd.Officers
{
    public class OfficerElement : MonoBehaviour
    {
        [SerializeField] OfficerPortret portret;

        [SerializeField] Image currentRankImage;
        [SerializeField] Text currentRankName;

        [SerializeField] Text nameText;

        [SerializeField] GameObject woundedGO;
        [SerializeField] GameObject deadGO;

        [SerializeField] GameObject promoutedGO;
        [SerializeField] Image newRankImage;
        [SerializeField] Text newRankName;
        
        [System.NonSerialized]public UnitOfficer officer;
        [System.NonSerialized]public EOfficerRank oldRank;

        public void Init( UnitOfficer officer, EOfficerRank oldRank)
        {
            this.officer = officer;
            this.oldRank = oldRank;
            
            // Portrait and rank images are chosen for the player's side taken from RuntimeVars.
            portret.Init(officer, RuntimeVars.playerSide);
            currentRankImage.sprite = OfficerTemplate.GetRankImage(oldRank, RuntimeVars.playerSide);
            currentRankName.text = StaticKey.OfficerRank(oldRank);
            StringUtil.FillWithOfficerName(nameText, officer.OfficerName);

            // Only one marker is activated: dead takes precedence over wounded, and the promoted
            // block, with the officer's current rank, appears only when neither is set. Init never
            // deactivates a marker, so the other two keep the state they had before.
            if (officer.dead)
            {
                deadGO.SetActive(true);
            }
            else if (officer.wounded)
            {
                woundedGO.SetActive(true);
            }
            else
            {
                promoutedGO.SetActive(true);
                newRankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
                newRankName.text = officer.RankName;
            }
        }
    }
}
