/*
 * Keeps the speed-button highlight in line with the battle's game speed and turns clicks on those
 * buttons into speed changes, which are allowed only in Battle mode. Each record's speed is scaled
 * by 5 to get the game speed, so a record with speed 1 both sets and matches 5.
 */
using System;
using GOAP.Target;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIPage_Battle_General_RightBottomPanel : MonoBehaviour {
  [Serializable]
  public struct ButtonRec {
    public float speed;
    public GameObject selection;
  }

  public UIPage_Battle_General_RightBottomPanel_Minimap minimap;
  public ButtonRec[] speedButtons;
  public CameraSwitchElement cameraSwitch;

  GameObject currentButtonSelection;

  protected void Awake() {
    BattleLogic.instance.OnGameSpeedChanged += OnGameSpeedChanged;
    OnGameSpeedChanged(BattleLogic.instance.GameSpeed);
  }

  void OnGameSpeedChanged(float speed) {
    if (currentButtonSelection != null) {
      currentButtonSelection.SetActive(false);
    }
    for (var i = speedButtons.Length - 1; i >= 0; i -= 1) {
      var rec = speedButtons[i];
      // Searching from the end means the last matching record wins; with no match, no highlight
      // remains.
      if (Mathf.Abs(rec.speed*5 - speed) <= Mathf.Epsilon) {
        currentButtonSelection = rec.selection;
        currentButtonSelection.SetActive(true);
        return;
      }
    }
  }

  public void OnButtonClick(GameObject selection) {
    if (MonoBehaviourSingleton<BattleUIController>.instance.pages.general.Mode != UI.Battle.General.RootController.EMode.Battle) {
      return;
    }
    for (var i = speedButtons.Length - 1; i >= 0; i -= 1) {
      var rec = speedButtons[i];
      if (rec.selection == selection) {
        BattleLogic.instance.GameSpeed = rec.speed*5;
        return;
      }
    }
    // A selection object not listed in speedButtons is treated as an error.
    throw new Exception("Unknown button");
  }

  public void Destroy() {
    BattleLogic.instance.OnGameSpeedChanged -= OnGameSpeedChanged;
    minimap.Destroy();
  }
}
