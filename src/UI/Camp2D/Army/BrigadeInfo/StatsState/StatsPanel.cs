/*
 * Fills the stats page bars and texts from the edited brigade. The officer bar gets maximum and
 * current command; each of the five stat bars gets the start value and the actual value. All of
 * these are divided by 100 before being passed to Init. Spotting and stealth are the entity's base
 * ranges plus the skill bonuses, formatted with no decimals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class StatsPanel : MonoBehaviour {
        public UnitStatProgressBarText officerProgress;

        public UnitStatProgressBarText efficiencyProgress;
        public UnitStatProgressBarText moraleProgress;
        public UnitStatProgressBarText staminaProgress;
        public UnitStatProgressBarText firearmsProgress;
        public UnitStatProgressBarText meleeProgress;

        public Text spottingText;
        public Text stealthText;


        public void UpdateData() {
            BrigadeModelInitData brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;

            BaseUnitData startData = brigade.StartData;
            BaseUnitData actualData = brigade.ActualData;
            float actualCommand = brigade.Command / 100;
            float maxCommand = brigade.MaxCommand / 100;
            // For the officer bar, the first argument is the maximum command, where the other bars
            // get the start value.
            officerProgress.Init(maxCommand, actualCommand);

            staminaProgress.Init(startData.StaminaClamped / 100, actualData.StaminaClamped / 100);
            efficiencyProgress.Init(startData.EfficiencyClamped / 100, actualData.EfficiencyClamped / 100);

            moraleProgress.Init(startData.MoraleClamped / 100, actualData.MoraleClamped / 100);

            firearmsProgress.Init(startData.FirearmsClamped / 100, actualData.FirearmsClamped / 100);
            meleeProgress.Init(startData.MeleeClamped / 100, actualData.MeleeClamped / 100);

            // The "f0" format rounds the combined range to a whole number for display.
            spottingText.text = (brigade.entity.spottingRange + brigade.SkillData.spotting).ToString("f0");
            stealthText.text = (brigade.entity.stealthRange + brigade.SkillData.stealth).ToString("f0");
        }
    }
}
