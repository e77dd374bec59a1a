/*
 * Shows a weapon reward with its name, image and count, and supplies a hover hint that describes
 * the weapon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	public class WeaponElement : MonoBehaviour, iMouseHint {
		[SerializeField] Text weaponName = null;
		[SerializeField] Image weaponImage = null;
		[SerializeField] Text countText = null;

		WeaponTemplate weapon;

		public RectTransform HintGO {
			get {
				// Rebuilds the shared text hint on every read and returns it, so reading it before
				// Init has set weapon fails.
				var hint = Controller.Current.StandartHints.textHint;
				hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}

		public void Init(RewardSettings.BattleReward reward) {
			weapon = ((RewardItem.Weapon)reward.item).weaponTemplate;
			weaponName.text = weapon.Name;
			weaponImage.sprite = weapon.weaponImage;
			countText.text = reward.Count.ToString();
		}
	}
}
