/*
 * Groups the stats subpanel of the new-corps page and forwards Destroy to its create panel, which
 * drops the gold subscription.
 */
namespace UI.Camp2D.Army.CorpsNew.StatsState
{
  using UnityEngine;
  using UnityEngine.UI;

  public class RootController : MonoBehaviour
  {
    public CreatePanel createPanel;


    // ----- Clean -----

    public void Destroy()
    {
      this.createPanel.Destroy();
    }
  }
}
