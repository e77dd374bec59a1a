/*
 * Switches the battle HUD's lower info area between the general, supply and ordinary unit panels,
 * and swaps the deployment widgets for the battle widgets. UpdateContent runs on enable and on
 * every selection change reported by the input controller. It hides all info panels and the action
 * buttons, then lets the current mode pick one panel from either the field selection or the
 * deployment list. Setting Mode toggles the deployment view, the start button and the army order
 * panel. Destroy must be called to drop the selection subscription and tear down the child panels.
 */
using System.Collections.Generic;
using GOAP;
using UI.Battle.General.Actions;
using UI.Battle.General.ArmyOrder;
using UI.Battle.General.Deployment;
using UI.Battle.General.SupplyInfo;
using UI.Battle.General.TopPanel;
using UI.Battle.General.UnitInfo;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General {
  public class RootController : UIPage_Base {
    public TopPanel.RootController topPanel;
    public UI.Battle.General.UnitInfo.RootController unitInfoPanel;
    public GeneralInfoPanel generalInfoPanel;
    public UI.Battle.General.SupplyInfo.RootController supplyInfoPanel;
    public UI.Battle.General.Actions.RootController unitActionsPanel;
    public UIPage_Battle_General_RightBottomPanel rightBottomPanel;
    public UI.Battle.General.ArmyOrder.RootController armyOrder;
    public UIPage_Battle_General_NotificationsPanel notificationPanel;
    public UI.Battle.General.Deployment.RootController deployment;
    public UnityEngine.UI.Button startBattleButton;

    EMode mode;

    /// <summary>
    /// Action buttons start locked; the subscription made here is only removed in Destroy.
    /// </summary>
    void Awake() {
      unitActionsPanel.actionButtons.LockAll();
      MonoBehaviourSingleton<GameInputController>.instance.OnSelectionChanged += OnSelectionChanged;
    }

    void OnEnable() {
      UpdateContent();
    }

    /// <summary>
    /// Returns the first unit among the manager's first unitsCount entries that is valid, on the
    /// player's side, not locked and of General kind, or null when none qualifies; it is the
    /// fallback subject when nothing is selected.
    /// </summary>
    GeneralModel DefaultGeneral() {
      UnitModel[] units = MonoBehaviourSingleton<UnitManager>.instance.units;
      var unitsCount = MonoBehaviourSingleton<UnitManager>.instance.unitsCount;
      for (int i = 0; i < unitsCount; i++) {
        var unit = units[i];
        if (!unit.IsValid || (unit.Side != RuntimeVars.playerSide) || unit.Locked || unit.kind != EUnitKind.General) {
          continue;
        }

        return (GeneralModel) unit;
      }

      return null;
    }

    /// <summary>
    /// Hiding every panel first means at most one info panel ends up active; with mode None nothing
    /// is reactivated, so the area stays empty.
    /// </summary>
    public void UpdateContent() {
      unitInfoPanel.gameObject.SetActive(false);
      generalInfoPanel.gameObject.SetActive(false);
      supplyInfoPanel.gameObject.SetActive(false);
      unitActionsPanel.actionButtons.gameObject.SetActive(false);

      switch (mode) {
        case EMode.Battle:
          UpdateBattleModeContent();
          break;
        case EMode.Deployment:
          UpdateDeploymentModeContent();
          break;
      }
    }

    void UpdateDeploymentModeContent() {
      // With no list entry picked, the field selection is shown instead, but action buttons stay
      // hidden during deployment.
      if (deployment.unitsList.SelectedElement == null) {
        UpdateBattleModeContent();
        unitActionsPanel.actionButtons.gameObject.SetActive(false);
        return;
      }
      var data = deployment.unitsList.SelectedElement.Unit;
      switch (data.kind) {
        case EUnitKind.General:
          generalInfoPanel.gameObject.SetActive(true);
          break;
        case EUnitKind.Supply:
          supplyInfoPanel.gameObject.SetActive(true);
          break;
        default:
          unitInfoPanel.gameObject.SetActive(true);
          break;
      }
    }

    void UpdateBattleModeContent() {
      List<UnitModel> units = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits;
      // Example: with no selection and a player general present, the general panel shows without
      // action buttons; selecting two units shows the panel for the first unit's kind plus the
      // action buttons.
      switch (units.Count) {
        case 0: {
          var general = DefaultGeneral();
          if (general != null) {
            generalInfoPanel.gameObject.SetActive(true);
          }
          break;
        }
        default:
          switch (units[0].kind) {
            case EUnitKind.General:
              generalInfoPanel.gameObject.SetActive(true);
              break;
            case EUnitKind.Supply:
              supplyInfoPanel.gameObject.SetActive(true);
              break;
            default:
              unitInfoPanel.gameObject.SetActive(true);
              break;
          }

          unitActionsPanel.actionButtons.gameObject.SetActive(true);
          break;
      }
    }

    void OnSelectionChanged(List<UnitModel> units) {
      // Clearing the list entry keeps SelectedUnit from falling back to it once the field
      // selection empties again.
      if (mode == EMode.Deployment && units.Count > 0) {
        //выбранная армия, ставим рамку всем армиям не активной
        deployment.unitsList.SelectedElement = null;
      }
      UpdateContent();
    }

    /// <summary>
    /// Only a non-general unit whose CorpsId equals the ID of the currently visible general panel
    /// is added, so the open panel's roster stays current.
    /// </summary>
    public void OnUnitEnterToBattle(UnitModel unit) {
      if (unit.kind != EUnitKind.General && generalInfoPanel.gameObject.activeSelf
          && generalInfoPanel.ID == unit.CorpsId) {
        generalInfoPanel.AddUnit(unit);
      }
    }

    public enum EMode {
      None,
      Battle,
      Deployment
    }

    public EMode Mode {
      get { return mode; }
      set {
        // Assigning the current value does nothing, so widgets and the battle sound are not
        // toggled twice.
        if (mode == value) {
          return;
        }

        mode = value;
        switch (mode) {
          case EMode.Battle:
            deployment.Hide();
            startBattleButton.gameObject.SetActive(false);
            armyOrder.gameObject.SetActive(true);
            if (BattleSound.instance != null) {
              BattleSound.instance.StartBattle();
            }
            break;
          case EMode.Deployment:
            armyOrder.gameObject.SetActive(false);
            deployment.Show();
            startBattleButton.gameObject.SetActive(true);
            break;
          case EMode.None:
            armyOrder.gameObject.SetActive(false);
            deployment.Hide();
            startBattleButton.gameObject.SetActive(false);
            if (BattleSound.instance != null) {
              BattleSound.instance.StartBattle();
            }
            break;
        }
      }
    }

    /// <summary>
    /// Switching to None hides the deployment widgets before the current mission is run.
    /// </summary>
    public void OnStartBattleClick() {
      Mode = EMode.None;
      BattleLogic.instance.missionManager.RunCurrentMission();

      if (BattleSound.instance != null) {
        BattleSound.instance.StartBattle();
      }
    }

    public override void Hide() {
      base.Hide();
      Mode = EMode.None;
    }

    /// <summary>
    /// Priority: the first field-selected unit, then the picked list entry in deployment mode, then
    /// the default general; null only when all three are absent.
    /// </summary>
    public IUnitDataProvider SelectedUnit {
      get {
        var list = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits;
        if (list.Count > 0) {
          return list[0];
        }
        if (mode == EMode.Deployment) {
          var deploymentSelected = deployment.unitsList.SelectedElement;
          if (deploymentSelected != null) {
            return deploymentSelected.Unit;
          }
        }
        var general = DefaultGeneral();
        if (general != null) {
          return general;
        }
        return null;
      }
    }

    /// <summary>
    /// Mode is reset first so deployment widgets are hidden, then the subscription from Awake is
    /// removed and child panels are destroyed.
    /// </summary>
    public void Destroy() {
      Mode = EMode.None;
      var inputcontroller = MonoBehaviourSingleton<GameInputController>.instance;
      inputcontroller.OnSelectionChanged -= OnSelectionChanged;

      rightBottomPanel.Destroy();
      armyOrder.Destroy();
      topPanel.Destroy();
    }
  }
}
