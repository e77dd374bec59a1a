/*
 * Shows officer, corps, morale, condition and supply bars for the unit selected on the general
 * page. OnEnable captures that unit and fills the static labels, Update refreshes the bars each
 * frame, and OnDisable drops the reference so Update stops.
 */
using GOAP;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.SupplyInfo {
  public class RootController : MonoBehaviour {
    [SerializeField]
    Text corpsText;
    [SerializeField]
    Text officerName;
    [SerializeField]
    OfficerPortret officerImage;
    [SerializeField]
    Image moraleProgress;
    [SerializeField]
    Text moraleText;
    [SerializeField]
    Image conditionProgress;
    [SerializeField]
    Text conditionText;
    [SerializeField]
    Image supplyProgress;

    /// <summary>
    /// Set only while enabled; the enabling code must ensure the selected unit implements
    /// ISupplyDataProvider, or the cast in OnEnable throws.
    /// </summary>
    ISupplyDataProvider supply;
    /// <summary>
    /// Start at -1 so the first Update always writes the percentage text.
    /// </summary>
    int intMorale = -1;
    int intCondition = -1;

    void OnEnable() {
      supply = (ISupplyDataProvider)MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;
      var officer = supply.Officer;
      if (officer != null) {
        officerImage.Init(officer, supply.Side);
        officerName.FillWithOfficerName(officer.OfficerName);
        officerName.gameObject.SetActive(true);
      }
      else {
        officerImage.Hide();
        officerName.gameObject.SetActive(false);
      }

      var corps = supply.Corps;
      if (corps != null) {
        corpsText.text = corps.CorpsName;
      }
      else {
        corpsText.text = string.Empty;
      }

      gameObject.SetActive(true);
      Update();
    }

    void OnDisable() {
      supply = null;
    }

    void Update() {
      if (supply == null) {
        return;
      }

      moraleProgress.fillAmount = supply.Morale;
      // Text is rewritten only when the whole percentage changes; for example, morale 0.756 gives
      // 75 and "75%".
      var intVal = (int)(moraleProgress.fillAmount * 100f);
      if (intVal != intMorale) {
        intMorale = intVal;
        moraleText.text = intMorale + "%";
      }

      conditionProgress.fillAmount = supply.Condition;
      intVal = (int)(conditionProgress.fillAmount * 100f);
      if (intVal != intCondition) {
        intCondition = intVal;
        conditionText.text = intCondition + "%";
      }

      supplyProgress.fillAmount = supply.CurrentSupplyCost / supply.MaxSupplyCost;

    }
  }
}
