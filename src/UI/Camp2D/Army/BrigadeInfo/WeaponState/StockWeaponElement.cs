/*
 * One row in the weapon-change list. Init fills it with a weapon's name, picture, stock and shop
 * counts, price, and fill bars scaled to the entity's highest weapon values. The row keeps the
 * weapon for its hint and for the controller. A left click makes the row the controller's
 * selection, and a double click also tries to apply it at once. Selected only toggles the
 * highlight object and is driven by the controller's SelectedElement setter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeInfo.WeaponState
{
	public class StockWeaponElement : MonoBehaviour, IPointerClickHandler, iMouseHint, iSelectable
	{
		[SerializeField] private Text weaponNameText;
		[SerializeField] private Image weaponImage;
		[SerializeField] private Text inStockCountText;
		[SerializeField] private Text inShopCountText;
		[SerializeField] private Text costValueText;
		[SerializeField] private GameObject selectGO;
		[SerializeField] private Image reloadingProgress;
		[SerializeField] private Image rangeProgress;
		[SerializeField] private Image meleeProgress;
		[SerializeField] private Text meleeText;

		WeaponTemplate weapon;
		public RectTransform HintGO
		{
			get
			{
				var hint = Camp2DUIController.instance.mouseHint.textHint;
				hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}

		public void Init(WeaponTemplate weapon, Entity.MinMaxWeaponData minMaxWeaponData, EUnitKind kind)
		{
			this.weapon = weapon;
			var weaponInfo = PlayerController.instance.GetWeapon(weapon);

			weaponNameText.text = weapon.Name.ToUpper();
			weaponImage.sprite = weapon.weaponImage;
			inStockCountText.text = weaponInfo.StockCountText;
			inShopCountText.text = weaponInfo.ShopCountText;
			costValueText.text = weaponInfo.BuyPrice.ToString();
			// Reload is inverted so that quicker weapons fill more; a baseReload of 30 against a
			// maximum of 40 gives 0.25.
			reloadingProgress.fillAmount = 1f - weapon.baseReload/minMaxWeaponData.baseReload.max;
			rangeProgress.fillAmount = weapon.effeciveRangeHint / minMaxWeaponData.effectiveRangeHint.max;

			string meleeStr;
			float meleeFill;
			// Artillery rows show damage; rows for all other kinds show melee damage.
			if (kind == EUnitKind.Artillery)
			{
				meleeStr = I2.Loc.StaticKey.Shared.Weapon.Damage.ToUpper();
				meleeFill = weapon.damage / minMaxWeaponData.damage.max;
			}
			else
			{
				meleeStr = I2.Loc.StaticKey.Shared.Weapon.Melee.ToUpper();
				meleeFill = weapon.meleeDamage / minMaxWeaponData.meleeDamage.max;
			}

			meleeText.text = meleeStr;
			meleeProgress.fillAmount = meleeFill;
		}

		public WeaponTemplate Weapon
		{
			get { return weapon; }
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Camp2DUIController.instance.pages.army.brigadeInfo.weaponState.SelectedElement = this;
				// A double click applies right after selecting and plays the money sound after the
				// apply call; a single click plays the selection sound.
				if (eventData.clickCount > 1)
				{
					Camp2DUIController.instance.pages.army.brigadeInfo.weaponState.OnApplyClick();

					if (CampSound.instance != null)
						CampSound.instance.Money();
				}
				else
				{
					if (CampSound.instance != null)
						CampSound.instance.SelectBattle();
				}
			}
		}

		public bool Selected
		{
			get { return selectGO.activeSelf; }
			set
			{
				// Skips SetActive when the highlight already matches the requested state.
				if (selectGO.activeSelf == value)
					return;

				selectGO.SetActive(value);
			}
		}
	}
}
