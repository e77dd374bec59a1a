/*
 * Holds references to the officer and stats panels of the division info page.
 */
namespace UI.Camp2D.Army.DivisionInfo.StatsState
{
  using UnityEngine;

  public class RootController : MonoBehaviour
  {
    [SerializeField]
    OfficerPanel officerPanel;

    [SerializeField]
    StatsPanel statsPanel;
  }
}
