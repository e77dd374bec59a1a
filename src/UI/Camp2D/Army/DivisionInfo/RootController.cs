/*
 * Hosts the info page for one existing division. Init stores the division, and the header, stats
 * and officer subpanels read it through savedDivision. State shows either the stats or the officer
 * subpanel. Init must run before the page is enabled, since the subpanels read savedDivision in
 * their own OnEnable.
 */
namespace UI.Camp2D.Army.DivisionInfo
{
  using System;
  using UnityEngine;

  public class RootController : MonoBehaviour
  {
    public Header header;

    [SerializeField]
    public StatsState.RootController statsState;

    public OfficerState.RootController officerState;

    /// <summary>
    /// NonSerialized keeps Unity from saving this reference with the scene; only Init sets it here.
    /// </summary>
    [NonSerialized]
    public DivisionController savedDivision;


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


    // ----- Notifications -----

    public void Init(DivisionController division)
    {
      this.savedDivision = division;
    }
  }
}
