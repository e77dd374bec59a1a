/*
 * One row of the stock list: it shows a weapon record's name, image, stock count text and sell
 * price, plus reload, range and damage bars scaled by the kind's maxima. Clicking the row hands it
 * to the armory page as its selection. That page then sets Selected here, which marks the row and
 * fills the action panel with it. Unlike the shop row, it has no disabled state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GOAP;
using I2.Loc;

//
//
// Element of stock list in the Armory camp panel.
//
//

namespace UI.Camp2D.Armory
{
	public class StockWeaponElement : MonoBehaviour, IPointerClickHandler, iMouseHint, iSelectable
	{
		public Text weaponNameText;
		public Image weaponImage;
		public Text inStockCountText;
		public Text costValueText;

		public GameObject selectGO;

		public Image reloadingProgress;
        public Image rangeProgress;
        public Image meleeProgress;

        public Text meleeText;
		


		//--
		//-- Weapon
		//--
		private PlayerController.WeaponRec weapon;
		/// <summary>
		/// Each read refills the shared text hint with this weapon's hint before returning its
		/// transform.
		/// </summary>
		public RectTransform HintGO
		{
			get
			{
				var hint = Controller.Current.StandartHints.textHint;
				hint.UpdateHint(weapon.template.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}
		public void Init(ref PlayerController.WeaponRec inventoryItem, Entity.MinMaxWeaponData minMaxWeaponData)
		{
			// A copy of the record, kept for Weapon and the hint.
			weapon = inventoryItem;
			var weaponTemplate = weapon.template;

			weaponNameText.text = weaponTemplate.Name.ToUpper();
			weaponImage.sprite = weaponTemplate.weaponImage;
			inStockCountText.text = inventoryItem.StockCountText;
			// Stock rows price a weapon at its sell price; shop rows use its buy price.
			costValueText.text = inventoryItem.SellPrice.ToString();

			// The reload bar is inverted: a reload equal to the kind's maximum leaves it empty.
			reloadingProgress.fillAmount = 1 - weaponTemplate.baseReload / minMaxWeaponData.baseReload.max;
            rangeProgress.fillAmount = weaponTemplate.effeciveRangeHint / minMaxWeaponData.effectiveRangeHint.max;

            // The third bar shows damage for artillery and melee damage for every other kind.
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
			// Other buttons are ignored; the sound plays only if a CampSound instance exists.
			if (eventData.button == PointerEventData.InputButton.Left)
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
				// Skips redundant changes, so the action panel is filled only on a real select.
				if (selectGO.activeSelf == value)
					return;

				selectGO.SetActive(value);
				if (value)
					MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.actioPanel.Init(this);
			}
		}

	}
}
