/*
 * Lets the player replace the officer of an existing division. Awake finds the shared officer
 * picker below and the division info page above. Each enable opens the picker with the division
 * rank minimum and the current officer. A pick takes effect at once: the old officer goes back to
 * the reserve, the new one leaves the reserve or else the academy at his buy price, and the units
 * list is refreshed. Both after a pick and after a cancel, the page returns to the stats view.
 */
namespace UI.Camp2D.Army.DivisionInfo.OfficerState
{
  using UnityEngine;
  using SelectOfficer = UI.Shared.SelectOfficer;
  using DivisionInfo = UI.Camp2D.Army.DivisionInfo;

  public class RootController : MonoBehaviour
  {
    SelectOfficer.RootController selectOfficer;
    DivisionInfo.RootController divisionInfo;


    // ----- MonoBehaviour methods -----

    void Awake()
    {
      this.selectOfficer = this.GetComponentInChildren<SelectOfficer.RootController>();
      this.divisionInfo = this.GetComponentInParent<DivisionInfo.RootController>();
    }

    void OnEnable()
    {
      this.selectOfficer.Init(
        Config.gameSettings.officer.minRank.division,
        this.divisionInfo.savedDivision.officer,
        this.OnSelect
      );
    }


    // ----- Event handlers -----

    void OnSelect(GOAP.UnitOfficer officer)
    {
      // A null officer means nothing was picked, so only the return to the stats view below runs.
      if(officer != null)
      {
        // Get current officer
        var division = divisionInfo.savedDivision;
        var currentOfficer = division.officer;
        if(currentOfficer != null)
        {
          // Drop old officer to the reserve 
          PlayerController.instance.AddReserveOfficer(currentOfficer);
        }


        // Change officer
        division.officer = officer;
        // A false result means the officer was not in the reserve, so he is taken from the academy
        // and paid for instead.
        if(!PlayerController.instance.RemoveReserveOfficer(division.officer.id))
        {
          // Buy or upgrade
          PlayerController.instance.RemoveAcademyOfficer(officer.id);
          GAUtil.SendBuyOfficer(officer.Experience);
          PlayerController.instance.Gold -= Config.gameSettings.officer.GetBuyPrice(officer.Experience);
        }  

        // (Change title name - only if auto)
        if(division.isNameAutomatic)
          division.divisionUnitName = officer.LastName;

        
        // Update units list
        Camp2DUIController.instance.pages.army.corpsContent.UpdateSelectedElement();
      }


      // Animate
      this.divisionInfo.State = DivisionInfo.RootController.EState.Stats;
    }
  }
}
