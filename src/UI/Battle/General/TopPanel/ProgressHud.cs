/*
 * Draws a bar of the player's share of surviving soldiers and guns against the enemy, with a hover
 * tooltip giving both sides' counts. When the commander's reconnaissance is below 2 outside
 * historical battles, Awake greys the bar and leaves it uninitialised, so Start and Update do
 * nothing. Otherwise Start recounts every 5 seconds through ShowProgress, which sets a new target,
 * and Update eases the fill and separator toward it.
 */
using GOAP;
using UI.Battle.General.Goals;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.TopPanel {
  using UnityEngine;

  public class ProgressHud : MonoBehaviour, iMouseHint {
    [SerializeField]
    Image background;
    [SerializeField]
    Image filler;
    [SerializeField]
    RectTransform separator;
    [SerializeField]
    Color unionColor;
    [SerializeField]
    Color csaColor;
    [SerializeField]
    Color notActive;
    [SerializeField]
    MouseHint.TextHint hint;

    int unionHP;
    int unionInitialHP;
    int unionGuns;
    int unionInitialGuns;
    int csaInitialHP;
    int csaHP;
    int csaGuns;
    int csaInitialGuns;

    float targetProgress;
    float actualProgress;
    float lerpTime;
    RectTransform rectTransform;

    bool inited;

    public RectTransform HintGO {
      get {
        // Low reconnaissance hides enemy figures, so the tooltip shows advice instead of counts.
        if (PlayerController.instance.Commander.ReconnaissanceBonus < 2 && RuntimeVars.startMode != EStartMode.HistoricalBattle) {
          hint.UpdateHint("Increase reconnaissance skill for enemy army information", ESide.Any);
          return hint.rectTransform;
        }
        hint.UpdateHint(GenerateTooltip(), ESide.Any);
        return hint.rectTransform;
      }
    }

    void Awake() {

      if (PlayerController.instance.Commander.ReconnaissanceBonus < 2 && RuntimeVars.startMode != EStartMode.HistoricalBattle) {
        background.color = notActive;
        filler.color = notActive;
        return;
      }

      // In the North branch the filler gets the Union color and the background the CSA color; the
      // other branch swaps them, and any other side keeps the authored colors.
      if (RuntimeVars.playerSide == ESide.North) {
        background.color = csaColor;
        filler.color = unionColor;
      }
      else if (RuntimeVars.playerSide == default(ESide)) {
        background.color = unionColor;
        filler.color = csaColor;
      }
      rectTransform = GetComponent<RectTransform>();

      inited = true;
    }

    void Start() {
      if (!inited) {
        return;
      }

      ShowProgress();
      InvokeRepeating("ShowProgress", 5, 5);
    }

    void Update() {
      if (!inited) {
        return;
      }

      if (actualProgress != targetProgress && !float.IsNaN(targetProgress)) {
        // lerpTime grows by a fifth of each frame's seconds and is reset by ShowProgress, so the
        // bar reaches the target within 5 seconds; after 2.5 s t is 0.5.
        lerpTime += Time.deltaTime / 5.0f;
        actualProgress = Mathf.Lerp(actualProgress, targetProgress, lerpTime);
        filler.fillAmount = actualProgress;
        // The separator sits at the fill edge: a 400-wide bar at 0.6 puts it at x 240.
        separator.anchoredPosition = new Vector2(rectTransform.sizeDelta.x * actualProgress, separator.anchoredPosition.y);
      }
    }

    void ShowProgress() {
      CalculateDifference();
      if (hint.gameObject.activeSelf) {
        hint.UpdateHint(GenerateTooltip(), ESide.Any);
      }

      // If nothing was counted, max is 0 and the target becomes NaN, which Update ignores; 300 own
      // soldiers plus 4 guns against 200 plus 0 gives 304/504, about 0.6.
      var max = (float)(unionGuns + unionHP + csaHP + csaGuns);
      lerpTime = 0;
      targetProgress = ((RuntimeVars.playerSide == ESide.North ?
          unionGuns + unionHP :
          csaGuns + csaHP)) / max;
    }

    void CalculateDifference() {
      unionHP = unionInitialHP = unionGuns = unionInitialGuns = csaInitialHP = csaHP = csaGuns = csaInitialGuns = 0;
      for (int i = 0; i < MonoBehaviourSingleton<UnitManager>.instance.unitsCount; i++) {
        var u = MonoBehaviourSingleton<UnitManager>.instance.units[i];

        switch (u.entity.properties.side) {
          case ESide.North:
            CalculateDifference(u, ref unionGuns, ref unionInitialGuns, ref unionHP, ref unionInitialHP);
            break;
          case ESide.South:
            CalculateDifference(u, ref csaGuns, ref csaInitialGuns, ref csaHP, ref csaInitialHP);
            break;
        }
      }
    }

    /// <summary>
    /// Ships and trains are skipped. Artillery counts weapons and other units count HP; captured or
    /// retreating units leave the current total but still count toward the initial one.
    /// </summary>
    void CalculateDifference(UnitModel unit, ref int guns, ref int initialGuns, ref int hp, ref int initialHp) {
      if ((unit is ShipModel) || (unit is TrainModel)) {
        return;
      }
      if (unit.Kind == EUnitKind.Artillery) {
        if (!unit.IsCaptured && !unit.flags[(int)EUnitState.Retreating]) {
          guns += unit.WeaponCount;
        }
        initialGuns += unit.Weapon.CountForHP(unit.MaxHP);
      }
      else {
        if (!unit.IsCaptured && !unit.flags[(int)EUnitState.Retreating]) {
          hp += unit.IntHP;
        }
        initialHp += Mathf.CeilToInt(unit.MaxHP);
      }
    }

    string GenerateTooltip() {
      var builder = StringUtil.SharedStringBuilder;
      builder.AppendLine("Union:");
      builder.AppendFormat(" Soldiers: {0}/{1}\n", unionHP, unionInitialHP);
      // Gun lines appear only for a side that started with artillery.
      if (unionInitialGuns > 0) {
        builder.AppendFormat(" Guns: {0}/{1}", unionGuns, unionInitialGuns);
      }
      builder.AppendLine("\nCSA:");
      builder.AppendFormat(" Soldiers: {0}/{1}\n", csaHP, csaInitialHP);
      if (csaInitialGuns > 0) {
        builder.AppendFormat(" Guns: {0}/{1}", csaGuns, csaInitialGuns);
      }
      return builder.ToString();
    }
  }
}
