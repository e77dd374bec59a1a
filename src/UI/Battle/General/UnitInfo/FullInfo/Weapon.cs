/*
 * Shows the selected unit's weapon image, name and type, and three bars scaled against the largest
 * values reported by Entity.GetMinMaxWeaponData. The bars are set once in OnEnable, so they match
 * the unit selected when the panel was enabled. The hover hint, by contrast, reads the selection
 * at hover time and uses the weapon's PrepareHint text.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo.FullInfo {
	public class Weapon : MonoBehaviour, iMouseHint {
		[SerializeField] private Image weaponImage;
		[SerializeField] private Text weaponName;
		[SerializeField] private Text weaponType;

		[SerializeField] private Image reloadingProgress;
		[SerializeField] private Image rangeProgress;
		[SerializeField] private Image meleeProgress;
		[SerializeField] private Text meleeText;

		public RectTransform HintGO {
			get {
				MouseHint.TextHint tooltip = Controller.Current.StandartHints.textHint;
				tooltip.UpdateHint(MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit.Weapon.PrepareHint(), ESide.Any);
				return tooltip.rectTransform;
			}
		}

		protected void OnEnable() {
			IUnitDataProvider selectedUnit = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;
			WeaponTemplate weapon = selectedUnit.Weapon;

			weaponImage.sprite = weapon.weaponImage;
			weaponName.text = weapon.Name;
			weaponType.text = weapon.Type;

			Entity.MinMaxWeaponData maxWeaponData = selectedUnit.Entity.GetMinMaxWeaponData();
			// The reload bar is inverted so that a faster reload fills more. For example,
			// baseReload 2 against a maximum of 8 fills 0.75.
			reloadingProgress.fillAmount = 1.0f - weapon.baseReload / maxWeaponData.baseReload.max;
			rangeProgress.fillAmount = weapon.effeciveRangeHint / maxWeaponData.effectiveRangeHint.max;

			string meleeLabel;
			float meleeValue;
			// For artillery, the third bar shows ranged damage with a Damage label in place of
			// melee damage.
			if (selectedUnit.Kind == EUnitKind.Artillery) {
				meleeLabel = StaticKey.Shared.Weapon.Damage.ToUpper();
				meleeValue = weapon.damage / maxWeaponData.damage.max;
			} else {
				meleeLabel = StaticKey.Shared.Weapon.Melee.ToUpper();
				meleeValue = weapon.meleeDamage / maxWeaponData.meleeDamage.max;
			}

			meleeText.text = meleeLabel;
			meleeProgress.fillAmount = meleeValue;
		}
	}
}
