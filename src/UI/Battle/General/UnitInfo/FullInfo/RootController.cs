/*
 * Fills the full unit-info page for the unit selected on the general page. It shows the soldier
 * count, rank stars, a command bar, five stat bars that compare starting data with current data,
 * and spotting and stealth ranges. OnEnable caches the unit and its start data, sets the label and
 * stars, then calls Update at once so the page is filled before the first frame. After that,
 * Update refreshes everything every frame against the cached unit, and rewrites the soldier text
 * only when a count changes.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo.FullInfo {
	public class RootController : MonoBehaviour {
		[SerializeField] private Text soldiersLabel;
		[SerializeField] private Text soldiersValue;

		[SerializeField] private Image[] rankStars;

		[SerializeField] private UnitStatProgressBarText officerProgress;
		[SerializeField] private UnitStatProgressBarText efficiencyProgress;
		[SerializeField] private UnitStatProgressBarText moraleProgress;
		[SerializeField] private UnitStatProgressBarText staminaProgress;
		[SerializeField] private UnitStatProgressBarText firearmsProgress;
		[SerializeField] private UnitStatProgressBarText meleeProgress;
		[SerializeField] private Text spottingText;
		[SerializeField] private Text stealthText;

		private IUnitDataProvider selectedUnit;
		/// <summary>
		/// The -1 start values differ from any non-negative count, so the first Update always
		/// writes the soldier text.
		/// </summary>
		private int intSoldiers = -1;
		private int intMaxSoldiers = -1;
		private int intStars = -1;
		private BaseUnitData templateBaseData;

		protected void OnEnable() {
			selectedUnit = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;

			templateBaseData = selectedUnit.StartData;

			soldiersLabel.text = StaticKey.Shared.HpLabel(selectedUnit).ToUpper();

			// Star i is shown when Stars > i. For example, Stars 2 shows stars 0 and 1 and hides
			// the rest.
			if (intStars != selectedUnit.Stars) {
				intStars = selectedUnit.Stars;
				for (int i = rankStars.Length - 1; i >= 0; i--) {
					rankStars[i].gameObject.SetActive(intStars > i);
				}
			}

			Update();
		}

		protected void Update() {
			// Artillery counts guns: the maximum is Weapon.CountForHP(MaxHP) and the current value
			// is WeaponCount. Other units use HP with the maximum rounded up, so MaxHP 99.2 shows
			// 100.
			int count = selectedUnit.Kind == EUnitKind.Artillery ? selectedUnit.Weapon.CountForHP(selectedUnit.MaxHP) : Mathf.CeilToInt(selectedUnit.MaxHP);
			int intValue = selectedUnit.Kind == EUnitKind.Artillery ? selectedUnit.WeaponCount : selectedUnit.IntHP;
			if (intSoldiers != intValue || intMaxSoldiers != count) {
				intSoldiers = intValue;
				intMaxSoldiers = count;
				soldiersValue.text = intSoldiers + " (" + intMaxSoldiers + ")";
			}

			//base stats
			float floatValue = selectedUnit.Command/100.0f;
			float maxValue = selectedUnit.MaxCommand/100.0f;

			officerProgress.Init(maxValue, floatValue);

			BaseUnitData unitData = selectedUnit.ActualData;

			// Each bar gets the starting value first and the current value second, both scaled
			// from percent to 0..1, so 75 becomes 0.75.
			efficiencyProgress.Init(templateBaseData.EfficiencyClamped/100.0f, unitData.EfficiencyClamped/100.0f);
			moraleProgress.Init(templateBaseData.MoraleClamped/100.0f, unitData.MoraleClamped/100.0f);
			staminaProgress.Init(templateBaseData.StaminaClamped/100.0f, unitData.StaminaClamped/100.0f);
			firearmsProgress.Init(templateBaseData.FirearmsClamped/100.0f, unitData.FirearmsClamped/100.0f);
			meleeProgress.Init(templateBaseData.MeleeClamped/100.0f, unitData.MeleeClamped/100.0f);

			// The range shown is the entity's base range plus the skill bonus, printed with no
			// decimals.
			spottingText.text = (selectedUnit.Entity.spottingRange + selectedUnit.SkillData.spotting).ToString("f0");
			stealthText.text = (selectedUnit.Entity.stealthRange + selectedUnit.SkillData.stealth).ToString("f0");
		}
	}
}
