/*
 * One row of the shop list: it shows a weapon record's name, image, shop count, buy price and
 * three stat bars, and can be selected for the action panel. ShopPanel calls Init and then sets
 * Disabled; while disabled, the row ignores clicks and selection changes. A click routes selection
 * through the armory page, whose setter flips Selected here, and selecting fills the action panel
 * with this row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;
using System.Linq;
using I2.Loc;
using GOAP;

//
//
// Element of the shop list in Armory camp panel.
//
//

namespace UI.Camp2D.Armory
{
	public class ShopWeaponElement : MonoBehaviour, IPointerClickHandler, iMouseHint, iSelectable
	{
		public Text weaponNameText;
		public Image weaponImage;
		public Text inShopCountText;
		public Text costValueText;

		public GameObject selectGO;

		public Image reloadingProgress;
        public Image rangeProgress;
        public Image meleeProgress;

        public Text meleeText;

		public Text availability;

        public Image disabledPanel;
        private bool disabled;

		/// <summary>
		/// Write-only; it also shows the overlay panel that greys out the row.
		/// </summary>
		public bool Disabled
		{
			set
			{
				disabledPanel.gameObject.SetActive(value);
				disabled = value;
			}
		}

		//--
		//-- Weapon
		//--
		private PlayerController.WeaponRec weapon;
		/// <summary>
		/// Each read fills the shared text hint with the template's hint and returns that hint's
		/// transform.
		/// </summary>
		public RectTransform HintGO
		{
			get
			{
                MouseHint.TextHint hint = Controller.Current.StandartHints.textHint;
				hint.UpdateHint(weapon.template.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}
        public void Init(ref PlayerController.WeaponRec inventoryItem, Entity.MinMaxWeaponData minMaxWeaponData)
		{
			// Keeps a copy of the record so Weapon and the hint can use it after Init.
			weapon = inventoryItem;
			var weaponTemplate = weapon.template;

			weaponNameText.text = weaponTemplate.Name.ToUpper();
			weaponImage.sprite = weaponTemplate.weaponImage;
			inShopCountText.text = inventoryItem.shopCount.ToString();
			costValueText.text = inventoryItem.BuyPrice.ToString();

			// A shorter reload fills more of the bar; a weapon whose reload equals the kind's
			// maximum gets an empty bar.
			reloadingProgress.fillAmount = 1 - weaponTemplate.baseReload / minMaxWeaponData.baseReload.max;
			// Scaled by the kind's maximum, so the longest-ranged weapon fills the bar.
			rangeProgress.fillAmount = weaponTemplate.effeciveRangeHint / minMaxWeaponData.effectiveRangeHint.max;

			// For artillery the third bar shows ranged damage; for other kinds it shows melee
			// damage.
			if (MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.CurrentKind == EUnitKind.Artillery)
            {
                meleeProgress.fillAmount = weaponTemplate.damage / minMaxWeaponData.damage.max;
                meleeText.text = StaticKey.Shared.Weapon.Damage.ToUpper();
            }
            else
            {
                meleeProgress.fillAmount = weaponTemplate.meleeDamage / minMaxWeaponData.meleeDamage.max;
                meleeText.text = StaticKey.Shared.Weapon.Melee.ToUpper();
            }

        }

		public PlayerController.WeaponRec Weapon
		{
			get { return weapon; }
		}


		//--
		//-- iSelectable
		//--
		public void OnPointerClick(PointerEventData eventData)
		{
			// Only a left click on an enabled row selects it. The click sound plays only when a
			// CampSound instance exists.
			if (eventData.button == PointerEventData.InputButton.Left && !disabled)
			{
				MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.SelectedElement = this;
                if (CampSound.instance != null)
                    CampSound.instance.Click();
			}
		}

		public bool Selected
		{
			get { return selectGO.activeSelf; }
			set
			{
                // An unchanged state is a no-op, and so is any change while disabled, deselection
                // included.
                if (selectGO.activeSelf == value || disabled)
                    return;

                selectGO.SetActive(value);
                if (value)
                    MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.actioPanel.Init(this);
			}
		}
    }
}
