/*
 * Routes top-panel button clicks to the battle UI controller. The menu and battle-progress windows
 * open through its windows controller, and a help page name is handed to the help manager. Destroy
 * passes teardown on to the timer.
 */
using UI.Battle.General.Goals;
using UnityEngine;

namespace UI.Battle.General.TopPanel {
  using UnityEngine;

  public class RootController : MonoBehaviour {
    public MissionUI_CapturePoints objectivePoints;
    public Timer timer;
    public Goals.RootController goalsPanel;

    public void OnMenuClick() {
      MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.Open(
        MonoBehaviourSingleton<BattleUIController>.instance.windowsController);
    }

    public void Destroy() {
      timer.Destroy();
    }

    public void OnHelpClick(string page) {
      MonoBehaviourSingleton<BattleUIController>.instance.helpManager.HandleLink(page);
    }

    public void OnBattleProgressClick() {
      MonoBehaviourSingleton<BattleUIController>.instance.windows.battleProgress.Open(
        MonoBehaviourSingleton<BattleUIController>.instance.windowsController);
    }
  }
}
