/*
 * Shop row for a weapon item. Init shows the weapon's name, image and the item count. The hover
 * hint refills the shared text hint with the weapon's hint text each time it is read. Ordering
 * gives the player that count of the weapon before the base order handling runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.FameShop {
	public class WeaponElement : Element, iMouseHint {
		[SerializeField] Text weaponName = null;
		[SerializeField] Image weaponImage = null;
		[SerializeField] Text countText = null;

		WeaponTemplate weapon;

		public RectTransform HintGO {
			get {
				var hint = Controller.Current.StandartHints.textHint;
				hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}

		public override void Init(Campaign.ReputationShopItem item) {
			base.Init(item);

			weapon = item.asset as WeaponTemplate;
			weaponName.text = weapon.Name;
			weaponImage.sprite = weapon.weaponImage;
			countText.text = item.count.ToString();
		}

		public override void OnOrderClick() {
			PlayerController.instance.AddWeapon(item.asset as WeaponTemplate, 0, item.count);
			base.OnOrderClick();
		}
	}
}
