/*
 * Runs the weapon-change screen of the brigade info page. It lists the other weapons the brigade's
 * unit type can carry and the player can get, lets one be selected, prices the swap and applies
 * it. OnEnable rebuilds the list from a reused pool of StockWeaponElement rows. Selecting a row
 * refreshes the current weapon panel and the cost. OnApplyClick takes weapons from stock first,
 * buys the rest from the shop with the gold figure UpdateCost last computed, and then switches
 * both brigade copies to the new weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.WeaponState
{
	public class RootController : MonoBehaviour
	{
		[SerializeField] private ScrollRect scroll;
		[SerializeField] private RectTransform weaponPrefab;
		[SerializeField] private Button applyButton;
		[SerializeField] private CurrentWeaponPanel currentWeaponPanel;
		[SerializeField] private Text weaponCount;
		[SerializeField] private Color normalTextColor;
		[SerializeField] private Color disabledTextColor;
		[SerializeField] private Text weaponCost;
		[SerializeField] private GameObject emptyGo;
		/// <summary>
		/// The chosen row, or null when nothing is chosen; set it through SelectedElement so the
		/// highlight, comparison bars and cost stay in step.
		/// </summary>
		StockWeaponElement selectedElement;
		/// <summary>
		/// Pool of created rows that is reused each time the screen opens; rows beyond the current
		/// list are hidden, not destroyed.
		/// </summary>
		List<StockWeaponElement> weaponElements = new List<StockWeaponElement>();
		List<WeaponTemplate> availableWeapons = new List<WeaponTemplate>();
		int gold;

		#region MonoBehaviour

		void Start()
		{
			PlayerController.instance.OnGoldChanged += OnGoldChanged;
		}

		void OnGoldChanged(int gold)
		{
			if (gameObject.activeInHierarchy) UpdateCost();
		}

		public void Destroy()
		{
			PlayerController.instance.OnGoldChanged -= OnGoldChanged;
		}

		void OnEnable()
		{
			// Scrolls back to the top each time the screen opens.
			scroll.verticalNormalizedPosition = 1f;
			availableWeapons.Clear ();

			var brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
			var entity = brigade.entity;
			var weapons = entity.availableWeapons;
			var minmax = entity.GetMinMaxWeaponData ();

			for (var i = weapons.Length - 1; i >= 0; i--)
			{
				var weapon = weapons[i];

				if (weapon == brigade.Weapon)
					continue;

				var stockInfo = PlayerController.instance.GetWeapon(weapon);

				// Skips weapons with nothing in the shop and nothing in stock, except when the
				// stock count is -1, which is treated as unlimited.
				if (stockInfo.shopCount <= 0 && stockInfo.stockCount <= 0 && stockInfo.stockCount != -1)
					continue;

				availableWeapons.Add(weapon);
			}

			var count = availableWeapons.Count;
			// Sorts the list by ascending price, swapping any earlier entry that costs more than a
			// later one.
			for (int i = 0; i < count - 1; i++)
				for (int j = i + 1; j < count; j++)
				{
					if (availableWeapons[i].price > availableWeapons[j].price)
					{
						var thw = availableWeapons[j];
						availableWeapons[j] = availableWeapons[i];
						availableWeapons[i] = thw;
					}
				}

			var i0 = 0;
			var availableWeaponsCount = availableWeapons.Count;
			// Existing rows take the first entries; with 5 rows and 3 weapons, rows 0 to 2 are
			// filled and rows 3 and 4 are hidden.
			for (; i0 < weaponElements.Count; i0++)
			{
				var element = weaponElements[i0];
				if (i0 < availableWeaponsCount)
				{
					element.Init(availableWeapons[i0], minmax, entity.properties.kind);
					element.gameObject.SetActive(true);
				}
				else
				{
					element.gameObject.SetActive(false);
				}
			}
			
			// New rows are created only for entries the pool could not cover.
			for (; i0 < availableWeaponsCount; i0++)
			{
				var element = AddWeaponElement();
				element.Init(availableWeapons[i0], minmax, entity.properties.kind);
			}

			emptyGo.SetActive(availableWeaponsCount == 0);
			
			UpdateCost();
		}

		void OnDisable()
		{
			SelectedElement = null;
		}

		private StockWeaponElement AddWeaponElement()
		{
			var itemRT = Instantiate(weaponPrefab);
			// Places the copy under the template's parent and keeps the template's local layout
			// rather than its world position.
			itemRT.SetParent(weaponPrefab.parent, false);
			var element = itemRT.GetComponent<StockWeaponElement>();

			element.gameObject.SetActive(true);
			weaponElements.Add(element);
			return element;
		}

		#endregion

		#region Methods

		public StockWeaponElement SelectedElement
		{
			get { return selectedElement; }
			set
			{
				// Setting the same element again does nothing, so no refresh runs.
				if (selectedElement == value) return;

				if (selectedElement != null)
					selectedElement.Selected = false;

				selectedElement = value;

				if (selectedElement != null)
					selectedElement.Selected = true;

				currentWeaponPanel.UpdateProgress();
				UpdateCost();
			}
		}

		private void UpdateCost()
		{
			var root = Camp2DUIController.instance.pages.army.brigadeInfo;
			var currentBrigade = root.brigade;

			// With no selection, the cost is shown for the brigade's current weapon.
			var currentWeapon = selectedElement != null ? selectedElement.Weapon : currentBrigade.Weapon;

			var weapon = PlayerController.instance.GetWeapon(currentWeapon);

			// Number of weapons needed for the saved brigade's HP; when stock is limited each
			// missing weapon is bought, e.g. 30 needed with 20 in stock costs 10 × BuyPrice.
			var count = currentWeapon.CountForHP(root.savedBrigade.HP);

			gold = 0;

			if (weapon.stockCount != -1)
			{
				var weaponCount = count - weapon.stockCount;

				if (weaponCount > 0)
					gold += weapon.BuyPrice * weaponCount;
			}

			var goldEnabled = gold <= PlayerController.instance.Gold;
			var weaponEnabled = weapon.HasCount(count);

			weaponCost.text = gold.ToString();
			weaponCost.color = goldEnabled ? normalTextColor : disabledTextColor;
			this.weaponCount.text = count.ToString();
			this.weaponCount.color = weaponEnabled ? normalTextColor : disabledTextColor;

			// Applying needs a selection even when the current weapon is affordable.
			if (selectedElement == null)
				applyButton.interactable = false;
			else
				applyButton.interactable = goldEnabled && weaponEnabled ? true : false;
		}

		public void OnCancelClick()
		{
			Camp2DUIController.instance.pages.army.brigadeInfo.State = BrigadeInfo.RootController.EState.Stats;
		}

		public void OnApplyClick()
		{
			// This check also covers the double-click path from a row, which calls this method
			// directly.
			if(!applyButton.interactable)
				return;

			var root = Camp2DUIController.instance.pages.army.brigadeInfo;
			var savedBrigade = root.savedBrigade;

			// Adds the old weapon's count back to stock before the new weapon is taken.
			PlayerController.instance.AddWeapon(savedBrigade.weaponTemplate, 0, savedBrigade.WeaponCount);
			var newWeapon = selectedElement.Weapon;
			var weaponInfo = PlayerController.instance.GetWeapon(newWeapon);
			if (weaponInfo.stockCount != -1)
			{
				int shopLost, stockLost;
				var savedCount = newWeapon.CountForHP(savedBrigade.HP);
				// Stock is used first and the shop covers the rest: 30 needed with 20 in stock
				// takes 20 from stock and 10 from the shop.
				if (weaponInfo.stockCount >= savedCount)
				{
					stockLost = savedCount;
					shopLost = 0;
				}
				else
				{
					stockLost = weaponInfo.stockCount;
					shopLost = savedCount - stockLost;
				}

				PlayerController.instance.AddWeapon(newWeapon, -shopLost, -stockLost);

				// Gold is charged, using the amount UpdateCost last worked out, only when
				// something came from the shop.
				if (shopLost > 0)
				{
					PlayerController.instance.Gold -= gold;
					GAUtil.SendBuyWeapon(weaponInfo, shopLost);
				}
			}

			// The saved and the edited brigade both take the new weapon, so the two stay equal.
			savedBrigade.weaponTemplate = newWeapon;
			root.brigade.weaponTemplate = newWeapon;
			root.State = BrigadeInfo.RootController.EState.Stats;
		}

		#endregion
	}
}
