/*
 * Each time it is enabled, fills the division info stats panel from the saved division. It shows
 * soldier counts per arm and the gun count, the brigade count with a singular or plural label,
 * five progress bars comparing start and current stats, and the inflicted damage.
 */
namespace UI.Camp2D.Army.DivisionInfo.StatsState
{
  using System;
  using UnityEngine;
  using UnityEngine.UI;

  public class StatsPanel : MonoBehaviour
  {
    public Text soldiersCount;
    public Text gunsCount;
    public Text infantryCount;
    public Text artilleryCount;
    public Text cavalryCount;
    public Text brigadesCount;
    public Text brigadesText;
    public UnitStatProgressBarText efficiencyProgress;
    public UnitStatProgressBarText moraleProgress;
    public UnitStatProgressBarText staminaProgress;
    public UnitStatProgressBarText firearmsProgress;
    public UnitStatProgressBarText meleeProgress;
    public Text killsCount;
    public Text lossesCount;


    // ----- Methods -----

    void OnEnable()
    {
      // Prepare data
      var division = Camp2DUIController.instance.pages.army.divisionInfo.savedDivision;

      // Update personal
      this.soldiersCount.text = division.Soldiers.ToString();
      this.gunsCount.text = division.Guns.ToString();
      this.infantryCount.text = division.SoldiersInfantry.ToString();
      this.artilleryCount.text = division.SoldiersArtillery.ToString();
      this.cavalryCount.text = division.SoldiersCavalry.ToString();


      // Update brigades
      this.brigadesCount.text = division.units.Count.ToString();
      // Exactly one brigade takes the singular label; zero brigades, and two or more, take the
      // plural.
      if(division.units.Count == 1)
      {
        this.brigadesText.text = I2.Loc.StaticKey.Shared.Brigade.ToUpper();
      }
      else
      {
        this.brigadesText.text = I2.Loc.StaticKey.Shared.Brigades.ToUpper();
      }

      // Update summary progressbars
      var startStats = PlayerController.instance.CalcStartData(division);
      var actualStats = PlayerController.instance.CalcActualData(division);
      // Stats are divided by 100 to give fractions, so a clamped efficiency of 75 becomes 0.75.
      this.efficiencyProgress.Init(startStats.EfficiencyClamped / 100f, actualStats.EfficiencyClamped/ 100f);
      this.moraleProgress.Init(startStats.MoraleClamped / 100f, actualStats.MoraleClamped/ 100f);
      this.staminaProgress.Init(startStats.StaminaClamped / 100f, actualStats.StaminaClamped / 100f);
      this.firearmsProgress.Init(startStats.FirearmsClamped / 100f, actualStats.FirearmsClamped / 100f);
      this.meleeProgress.Init(startStats.MeleeClamped / 100f, actualStats.MeleeClamped / 100f);

      // Update summary result
      this.killsCount.text = division.TotalInflictedDamage.ToString("f0");
    }
  }
}
