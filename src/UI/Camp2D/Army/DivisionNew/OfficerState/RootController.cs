/*
 * Lets the player choose the officer of the draft division. A pick only assigns the officer and,
 * when the name is automatic, renames the division after him. The reserve, the academy and the
 * gold are settled later by the create click. A null pick leaves the draft unchanged, and both
 * cases return to the stats view.
 */
namespace UI.Camp2D.Army.DivisionNew.OfficerState
{
  using UnityEngine;
  using SelectOfficer = UI.Shared.SelectOfficer;

  public class RootController : MonoBehaviour
  {
    SelectOfficer.RootController selectOfficer;
    DivisionNew.RootController divisionNew;


    // ----- MonoBehaviour methods -----

    void Awake()
    {
      this.selectOfficer = this.GetComponentInChildren<SelectOfficer.RootController>();
      this.divisionNew = this.GetComponentInParent<DivisionNew.RootController>();
    }

    void OnEnable()
    {
      this.selectOfficer.Init(
        Config.gameSettings.officer.minRank.division,
        this.divisionNew.Division.officer,
        this.OnSelect
      );
    }


    // ----- Event handlers -----

    void OnSelect(GOAP.UnitOfficer officer)
    {
      if(officer != null)
      {
        // New officer
        var division = divisionNew.Division;
        division.officer = officer;
        if(division.isNameAutomatic)
          division.divisionUnitName = officer.LastName;
      }

      
      // Animate
      this.divisionNew.State = DivisionNew.RootController.EState.Stats;
    }
  }
}
