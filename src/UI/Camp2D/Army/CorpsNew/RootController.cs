/*
 * Drives the page for founding a new corps. Init builds a fresh commander for the player's side
 * and an empty corps named after the next corps number, and the subpanels read them back through
 * Commander and Corps. The State property swaps between the stats and officer subpanels: stats on
 * enable, neither on disable. OnCreateClick commits the draft. It places the commander, takes his
 * officer out of the reserve or the academy, charges the cost last shown by the create panel,
 * registers the corps and opens it in the corps content view. Destroy drops the create panel's
 * gold subscription.
 */
namespace UI.Camp2D.Army.CorpsNew
{
  using System;
  using UnityEngine;

  public class RootController : MonoBehaviour
  {
    [SerializeField]
    Header header;

    [SerializeField]
    StatsState.RootController statsState;

    public OfficerState.RootController officerState;


    // ----- Fields -----

    CorpsController corps;
    GeneralModelInitData general;


    // ----- Properties -----

    public CorpsController Corps
    {
      get
      {
        return this.corps;
      }
    }

    public GeneralModelInitData Commander
    {
      get
      {
        return this.general;
      }
    }


    // ----- States -----

    public enum EState
    {
      None,
      Stats,
      Officer
    }

    EState state;

    /// <summary>
    /// Write-only; each value shows at most one of the two subpanels, and a value cast from outside
    /// the enum throws.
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


    // ----- Methods -----

    public void Init()
    {
      this.general = new GeneralModelInitData(RuntimeVars.playerSide);

      this.corps = new CorpsController(this.general.ID);
      // The number is one more than the player's existing corps, so with two corps already the
      // argument is 3.
      this.corps.CorpsName = StringUtil.ArabicNumber(ArmyOrderController.instance.PlayerCorps.Count + 1) + " CORPS";
    }

    void OnEnable()
    {
      this.State = EState.Stats;
    }

    public void OnDisable()
    {
      this.State = EState.None;
    }

    public void OnCancelClick()
    {
      Camp2DUIController.instance.pages.army.corpsList.SelectedElement = null;
    }

    /// <summary>
    /// Commits the draft made by Init; call Init first, since every step reads the general or the
    /// corps it created.
    /// </summary>
    public void OnCreateClick()
    {
      // Add commander
      PlayerController.instance.AddBrigade(this.general);

      // Kill officer
      if(!PlayerController.instance.RemoveReserveOfficer(this.general.Officer.id))
      {
        // Buy or upgrade
        PlayerController.instance.RemoveAcademyOfficer(this.general.Officer.id);
        GAUtil.SendBuyOfficer(this.general.Officer.Experience);
      } 

      // Pay the gold
      PlayerController.instance.Gold -= Camp2DUIController.instance.pages.army.corpsNew.statsState.createPanel.Gold;


      // Create the corps
      ArmyOrderController.instance.AddCorps(
        this.corps,
        RuntimeVars.playerSide
      );


      // Init corps
      this.corps.CreateDefaultSupply();
      this.corps.RefuelSupply();
      this.corps.UpdateSkillsCamp();


      // Clearing to null first makes the next assignment a change from null, even if this corps
      // was the one already shown.
      Camp2DUIController.instance.pages.army.corpsContent.Corps = null;
      Camp2DUIController.instance.pages.army.corpsContent.Corps = this.corps;
      Camp2DUIController.instance.pages.army.corpsContent.SelectCorps();
    }

    public void Destroy()
    {
      this.statsState.Destroy();
    }
  }
}
