/*
 * Officer state of the brigade page: it opens the shared officer picker and applies the chosen
 * officer to the brigade. The picker is given the lowest rank allowed for the brigade's kind, the
 * current officer, and OnSelect as its callback.
 */
using UI.Shared.SelectOfficer;
using UnityEngine;

namespace UI.Camp2D.Army.BrigadeInfo.OfficerState
{
    public class RootController : MonoBehaviour
    {
        private UI.Shared.SelectOfficer.RootController selectOfficer;
        private UI.Camp2D.Army.BrigadeInfo.RootController brigadeInfo;
        
        void Awake()
        {
            this.selectOfficer = GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
            this.brigadeInfo = GetComponentInParent<UI.Camp2D.Army.BrigadeInfo.RootController>();
        }
        
        void OnEnable()
        {
            // The picker is limited to the minimum rank configured for this brigade's kind.
            this.selectOfficer.Init( Config.gameSettings.officer.minRank.GetRank(this.brigadeInfo.brigade.Kind), this.brigadeInfo.brigade.officer, OnSelect);
        }

        private void OnSelect(GOAP.UnitOfficer officer)
        {
            if (officer != null)
            {
                var savedBrigade = brigadeInfo.savedBrigade;
                var brigade = brigadeInfo.brigade;


                var existed = savedBrigade.Officer;
                // Any previous officer goes back to the player's reserve.
                if (existed != null)
                    PlayerController.instance.AddReserveOfficer(existed);

                savedBrigade.officer = officer;

                // An officer not found in the reserve is taken from the academy, reported through
                // GAUtil, and paid for with gold priced by experience.
                if (!PlayerController.instance.RemoveReserveOfficer(officer.id))
                {
                    PlayerController.instance.RemoveAcademyOfficer(officer.id);
                    GAUtil.SendBuyOfficer(officer.Experience);
                    PlayerController.instance.Gold -= Config.gameSettings.officer.GetBuyPrice(officer.Experience);
                }

                // The displayed brigade gets its own copy of the officer.
                brigade.officer = new GOAP.UnitOfficer(officer);

                // An automatically named brigade takes the new officer's last name in both copies.
                if (brigade.isNameAutomatic)
                {
                    brigade.name = officer.LastName;
                    savedBrigade.name = officer.LastName;
                    brigadeInfo.UpdateHeader();
                }

                // Level and skills are recalculated for the new officer.
                savedBrigade.level = UnitUtil.CalcBrigadeLevel(savedBrigade);
                savedBrigade.UpdateSkills(null);

                MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.UpdateSelectedElement();
                brigadeInfo.statsState.UpdateData();
            }

            // Both a chosen officer and null end by switching back to the stats state; null
            // changes nothing else.
            brigadeInfo.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.Stats;
        }
    }
}
