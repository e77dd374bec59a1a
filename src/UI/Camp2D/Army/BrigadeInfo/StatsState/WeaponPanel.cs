/*
 * Shows the weapon of the brigade being edited: its name, picture and stock counts, plus fill bars
 * scaled against the highest values among that unit entity's weapons, and a weapon hint on hover.
 * A left click opens the weapon state of the brigade info page. On enable, the panel turns its
 * MouseOver off whenever a MultiDayController instance exists, and clicks are then ignored.
 * UpgradePanel sets Available to grey out the name when weapons are short.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState
{
	public class WeaponPanel : MonoBehaviour, IPointerClickHandler, iMouseHint
	{
		[SerializeField] private Image weaponImage;
		[SerializeField] private Text weaponNameText;
		[SerializeField] private Image reloadingProgress;
		[SerializeField] private Image rangeProgress;
		[SerializeField] private Image meleeProgress;
		[SerializeField] private Text meleeText;
		[SerializeField] private Color normalTextColor;
		[SerializeField] private Color disabledTextColor;
		[SerializeField] private Text shopCount;
		[SerializeField] private Text armoryCount;

		private WeaponTemplate weapon;

		public RectTransform HintGO
		{
			get
			{
				var hint = Camp2DUIController.instance.mouseHint.textHint;
				hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
				return hint.rectTransform;
			}
		}

		void OnEnable()
		{
			var brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
			weapon = brigade.weaponTemplate;
			var minmax = brigade.entity.GetMinMaxWeaponData();
			weaponImage.sprite = weapon.weaponImage;
			weaponNameText.text = weapon.Name.ToUpper();
			// Reload is inverted so that faster weapons fill more: a baseReload of 20 against a
			// maximum of 40 gives 0.5.
			reloadingProgress.fillAmount = 1f - weapon.baseReload/minmax.baseReload.max;
			rangeProgress.fillAmount = weapon.effeciveRangeHint / minmax.effectiveRangeHint.max;

			string meleeStr;
			float meleeFill;
			// Artillery is compared by damage and other kinds by melee damage, and the label
			// changes to match.
			if (brigade.kind == EUnitKind.Artillery)
			{
				meleeStr = I2.Loc.StaticKey.Shared.Weapon.Damage;
				meleeFill = weapon.damage / minmax.damage.max;
			}
			else
			{
				meleeStr = I2.Loc.StaticKey.Shared.Weapon.Melee;
				meleeFill = weapon.meleeDamage / minmax.meleeDamage.max;
			}

			meleeText.text = meleeStr.ToUpper();
			meleeProgress.fillAmount = meleeFill;

			var stock = PlayerController.instance.GetWeapon(brigade.weaponTemplate);

			shopCount.text = stock.ShopCountText;
			armoryCount.text = stock.StockCountText;

			Interactable = MultiDayController.instance == null;
		}

		public bool Available
		{
			set { weaponNameText.color = value ? normalTextColor : disabledTextColor; }
		}

		public bool Interactable
		{
			// The interactable flag is kept as the enabled state of the attached MouseOver
			// component.
			get{ return GetComponent<MouseOver>().enabled; }
			set{ GetComponent<MouseOver>().enabled = value; }
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				if(!Interactable)
					return;
				
				Camp2DUIController.instance.pages.army.brigadeInfo.State = BrigadeInfo.RootController.EState.Weapon;

				if (CampSound.instance != null)
					CampSound.instance.Click();
			}
		}
	}
}
