/*
 * Buy/sell panel of the camp armory for one weapon record. Init with a shop element enters Buy
 * mode with the slider running up to the shop count. Init with a stock element enters Sell mode up
 * to the stock count. Disable locks all controls. UpdateCount shows the chosen count and total
 * price, and in Buy mode greys the price and blocks the button when gold is short. OnSellBuyClick
 * trades the rounded slider count, then asks the armory page to refresh.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Armory {
	public class ActionPanel : MonoBehaviour {
		[SerializeField] private Slider countSlider;
		[SerializeField] private Text countText;
		[SerializeField] private Text costText;
		[SerializeField] private Text weaponNameText;
		public Text weaponTypeText;

		[SerializeField] private Color normalTextColor;
		[SerializeField] private Color disabledTextColor;

		[SerializeField] private Button incButton;
		[SerializeField] private Button decButton;
		[SerializeField] private Button sellBuyButton;
		[SerializeField] private Text sellBuyText;

		private PlayerController.WeaponRec weapon;
		private EState state;

		private void Awake() {
			// The panel stays locked until an Init call. This also replaces the enum's default
			// value, which is Sell.
			Disable();
		}

		public void Init(ShopWeaponElement element) {
			state = EState.Buy;
			weapon = element.Weapon;

			sellBuyText.text = I2.Loc.StaticKey.Shared.Button.Buy.ToUpper();
			// Init does not touch the action button; UpdateCount decides whether it is
			// interactable.
			countSlider.value = 0;
			countSlider.interactable = true;
			incButton.interactable = true;
			decButton.interactable = true;
			countSlider.maxValue = weapon.shopCount;
			weaponNameText.text = weapon.template.Name.ToUpper();
		}

		public void Init(StockWeaponElement element) {
			state = EState.Sell;
			weapon = element.Weapon;

			sellBuyText.text = I2.Loc.StaticKey.Shared.Button.Sell.ToUpper();
			countSlider.value = 0;
			countSlider.interactable = true;
			incButton.interactable = true;
			decButton.interactable = true;
			countSlider.maxValue = weapon.stockCount;
			costText.color = normalTextColor;
			weaponNameText.text = weapon.template.Name.ToUpper();
		}

		public void Disable() {
			state = EState.Disabled;
			sellBuyButton.interactable = false;
			sellBuyText.text = I2.Loc.StaticKey.Shared.Button.Sell.ToUpper();
			countSlider.value = 0;
			countSlider.interactable = false;
			incButton.interactable = false;
			decButton.interactable = false;
			costText.color = normalTextColor;
			weaponNameText.text = "";
		}

		[UsedImplicitly]
		public void UpdateCount() {
			// The count is the slider value rounded to the nearest integer, which is the same
			// rounding OnSellBuyClick uses. That keeps the traded count equal to the shown one.
			int count = Mathf.RoundToInt(countSlider.value);
			countText.text = count.ToString();

			switch (state) {
				case EState.Disabled:
					costText.text = "0";
					sellBuyButton.interactable = false;
					break;
				case EState.Buy:
					// For example, 3 × 25 costs 75. With 60 gold, the price turns the disabled
					// colour and the button is off. Buying also needs a count above zero.
					int cost = count * weapon.BuyPrice;
					costText.text = cost.ToString();
					bool canBuy = PlayerController.instance.Gold >= cost;
					costText.color = canBuy ? normalTextColor : disabledTextColor;
					sellBuyButton.interactable = canBuy && count > 0;
					break;
				case EState.Sell:
					costText.text = (count * weapon.SellPrice).ToString();
					// In Sell mode the button stays interactable even at a count of 0.
					sellBuyButton.interactable = true;
					break;
				default:
					throw new Exception("Unknown state " + state);
			}
		}
		
		[UsedImplicitly]
		public void OnSellBuyClick() {
			// Disabled has no branch here and throws, so the click is expected only in Buy or Sell
			// mode.
			int count = Mathf.RoundToInt(countSlider.value);
			switch (state) {
				case EState.Buy:
					PlayerController.instance.BuyWeapon(weapon.template, count);
					break;
				case EState.Sell:
					PlayerController.instance.SellWeapon(weapon.template, count);
					break;
				default:
					throw new Exception("Unknown state " + state);
			}
			// After the trade the armory page refreshes its content.
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.UpdateContent();
		}

		/// <summary>
		/// Sell is the first member, so it is the default value of the state field before Awake
		/// runs Disable.
		/// </summary>
		private enum EState {
			Sell,
			Buy,
			Disabled
		}
	}
}
