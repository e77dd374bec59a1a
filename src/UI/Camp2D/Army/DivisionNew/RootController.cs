/*
 * Runs the new-division page. Init builds a draft division whose default officer meets the
 * division rank minimum, and the subpanels read and change that draft through Division. State
 * swaps between the stats and officer views. OnCreateClick charges the create panel's cost, adds
 * the draft to the corps in the corps content view, removes the officer from the reserve or the
 * academy, and selects the new division. Destroy removes the create panel's gold subscription.
 */
namespace UI.Camp2D.Army.DivisionNew
{
  using System;
  using UnityEngine;

  public class RootController : MonoBehaviour
  {
    public Header header;
    public StatsState.RootController statsState;
    public OfficerState.RootController officerState;


    // ----- Fields -----

    DivisionController division;


    // ----- States -----

    public enum EState
    {
      None,
      Stats,
      Officer
    }

    // Active setup
    EState state;


    // ----- MonoBehaviour methods -----

    void OnEnable()
    {
      // Default
      this.State = EState.Stats;
    }

    /// <summary>
    /// Write-only; each value shows at most one subpanel, and a value cast from outside the enum
    /// throws.
    /// </summary>
    public EState State
    {
      set
      {
        this.state = value;

        switch(this.state)
        {
          case EState.None:
          {
            this.statsState.gameObject.SetActive(false);
            this.officerState.gameObject.SetActive(false);
            break;
          }

          case EState.Stats:
          {
            this.statsState.gameObject.SetActive(true);
            this.officerState.gameObject.SetActive(false);
            break;
          }

          case EState.Officer:
          {
            this.statsState.gameObject.SetActive(false);
            this.officerState.gameObject.SetActive(true);
            break;
          }


          default:
          {
            throw new Exception("Unknown state: " + this.state);
          }
        }
      }
    }


    // ----- Getters -----

    public DivisionController Division
    {
      get
      {
        return this.division;
      }
    }


    // ----- Logic -----

    public void Init()
    {
      // Create new brigade
      this.division = new DivisionController();
      this.division.officer = PlayerController.instance.GetOfficer(Config.gameSettings.officer.minRank.division);
      this.division.divisionUnitName = division.officer.LastName;
    }

    public void Destroy()
    {
      this.statsState.Destroy();
    }

    /// <summary>
    /// Clearing the selection in the corps content view is the only action taken on cancel.
    /// </summary>
    public void OnCancelClick()
    {
      // Change tab
      Camp2DUIController.instance.pages.army.corpsContent.SelectedElement = null;
    }

    /// <summary>
    /// The charge is the create panel's last UpdateCost result, which is zero when the chosen
    /// officer was in the reserve.
    /// </summary>
    public void OnCreateClick()
    {
      // Pay the gold
      PlayerController.instance.Gold -= this.statsState.createPanel.Gold;


      // Create the division
      Camp2DUIController.instance.pages.army.corpsContent.Corps.divisions.Add(this.division);


      // Kill officer
      if(!PlayerController.instance.RemoveReserveOfficer(division.officer.id))
      {
        // Buy or upgrade
        PlayerController.instance.RemoveAcademyOfficer(division.officer.id);
        GAUtil.SendBuyOfficer(division.officer.Experience);
      }


      // Update all canvases
      Camp2DUIController.instance.pages.army.corpsContent.Corps = Camp2DUIController.instance.pages.army.corpsContent.Corps;
      // Reassigning the same corps runs the Corps setter again before the new division is selected
      // by its id.
      Camp2DUIController.instance.pages.army.corpsContent.SelectDivision(division.id);
    }
  }
}
