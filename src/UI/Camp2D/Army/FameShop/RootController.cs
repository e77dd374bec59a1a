/*
 * Shows the reputation shop for the current campaign stage. Each time the panel is enabled, it
 * fills four row pools (officer, weapon, gold and recruits) with the stage's items, in list order.
 * Rows from earlier openings are reused, a new row is copied from the prefab only when a pool runs
 * short, and leftover rows are hidden. One row can be selected at a time, and the order button is
 * usable only while a row is selected. Start subscribes the free-reputation label to reputation
 * changes, and Destroy removes that subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.FameShop {
	public class RootController : MonoBehaviour {
		[SerializeField] GameObject emptyGo = null;
		[SerializeField] RectTransform officerElementPrefab = null;
		[SerializeField] RectTransform weaponElementPrefab = null;
		[SerializeField] RectTransform goldElementPrefab = null;
		[SerializeField] RectTransform recruitsElementPrefab = null;
		[SerializeField] ScrollRect scroll = null;
		[SerializeField] Button orderButton = null;
		[SerializeField] Text shopFreeReputation = null;

		/// <summary>
		/// Number of rows of each pool used by the current fill. Reset on every enable. Rows below
		/// this index are shown and the rest are hidden.
		/// </summary>
		int officerElementsCount = 0;
		int weaponElementsCount = 0;
		int goldElementsCount = 0;
		int recruitsElementsCount = 0;
		List<OfficerElement> officerElements = new List<OfficerElement>();
		List<WeaponElement> weaponElements = new List<WeaponElement>();
		List<GoldElement> goldElements = new List<GoldElement>();
		List<RecruitsElement> recruitsElements = new List<RecruitsElement>();
		Element selectedElement = null;

		void Start() {
			PlayerController.instance.OnReputationChanged += OnReputationChanged;
			OnReputationChanged(PlayerController.instance.Reputation);
		}

		void OnEnable() {
			scroll.verticalNormalizedPosition = 1f;

			officerElementsCount = 0;
			weaponElementsCount = 0;
			goldElementsCount = 0;
			recruitsElementsCount = 0;
			selectedElement = null;
			orderButton.interactable = false;

			var items = CampaignController.instance.CurrentStage.reputationShopItems;
			// Rows are taken from each pool in item order. For example, items Officer, Gold,
			// Officer use officerElements[0], goldElements[0] and officerElements[1].
			for (int i = 0, iMax = items.Count; i < iMax; i++) {
				var item = items[i];
				Element element;
				switch (item.type) {
					case Campaign.EReputationShopItemType.Officer:
						// The pool grows only when every existing row is already in use during
						// this fill, so rows are created just for the items beyond the largest
						// count seen before.
						if (officerElementsCount == officerElements.Count) {
							AddOfficerElement();
						}
						element = officerElements[officerElementsCount++];
						break;
					case Campaign.EReputationShopItemType.Weapon:
						if (weaponElementsCount == weaponElements.Count) {
							AddWeaponElement();
						}
						element = weaponElements[weaponElementsCount++];
						break;
					case Campaign.EReputationShopItemType.Gold:
						if (goldElementsCount == goldElements.Count) {
							AddGoldElement();
						}
						element = goldElements[goldElementsCount++];
						break;
					case Campaign.EReputationShopItemType.Recruits:
						if (recruitsElementsCount == recruitsElements.Count) {
							AddRecruitsElement();
						}
						element = recruitsElements[recruitsElementsCount++];
						break;
					default:
						// Throwing aborts the fill partway through: rows already filled stay
						// active, and the empty marker and hide loops below are not reached.
						throw new Exception("Unknown item type: " + item.type);
				}

				element.Init(item);
				element.gameObject.SetActive(true);
			}

			// The empty marker shows only when the stage has no items at all.
			emptyGo.SetActive(officerElementsCount == 0 && weaponElementsCount == 0 && goldElementsCount == 0 && recruitsElementsCount == 0);

			// Rows left over from an earlier, longer list would otherwise stay visible with stale
			// data.
			for (int i = officerElements.Count - 1; i >= officerElementsCount; i--) {
				officerElements[i].gameObject.SetActive(false);
			}
			for (int i = weaponElements.Count - 1; i >= weaponElementsCount; i--) {
				weaponElements[i].gameObject.SetActive(false);
			}
			for (int i = goldElements.Count - 1; i >= goldElementsCount; i--) {
				goldElements[i].gameObject.SetActive(false);
			}
			for (int i = recruitsElements.Count - 1; i >= recruitsElementsCount; i--) {
				recruitsElements[i].gameObject.SetActive(false);
			}
		}

		void OnReputationChanged(int reputation) {
			// Shows reputation above the configured minimum, clamped at zero. For example,
			// reputation 120 with a limit of 100 shows 20, and reputation 80 shows 0.
			shopFreeReputation.text = Mathf.Max(reputation - Config.gameSettings.other.reputationShopMinLimit, 0).ToString();
		}

		public Element SelectedElement {
			get {
				return selectedElement;
			}
			set {
				// Assigning the current row again changes nothing, so selection is never toggled
				// off by reselecting.
				if (selectedElement == value) {
					return;
				}

				if (selectedElement != null) {
					selectedElement.Selected = false;
				}

				selectedElement = value;

				if (selectedElement != null) {
					selectedElement.Selected = true;
				}

				// The button is only usable while a row is selected, which is what lets
				// OnOrderClick dereference the selection.
				orderButton.interactable = (selectedElement != null);
			}
		}

		void AddOfficerElement() {
			// Each copy is placed under the prefab's own parent. Passing false keeps the prefab's
			// local layout values.
			var rt = Instantiate(officerElementPrefab);
			rt.SetParent(officerElementPrefab.parent, false);
			var element = rt.GetComponent<OfficerElement>();
			officerElements.Add(element);
		}

		void AddWeaponElement() {
			var rt = Instantiate(weaponElementPrefab);
			rt.SetParent(weaponElementPrefab.parent, false);
			var element = rt.GetComponent<WeaponElement>();
			weaponElements.Add(element);
		}

		void AddGoldElement() {
			var rt = Instantiate(goldElementPrefab);
			rt.SetParent(goldElementPrefab.parent, false);
			var element = rt.GetComponent<GoldElement>();
			goldElements.Add(element);
		}

		void AddRecruitsElement() {
			var rt = Instantiate(recruitsElementPrefab);
			rt.SetParent(recruitsElementPrefab.parent, false);
			var element = rt.GetComponent<RecruitsElement>();
			recruitsElements.Add(element);
		}

		public void OnOrderClick() {
			selectedElement.OnOrderClick();
		}

		public void OnCloseClick() {
			gameObject.SetActive(false);
		}

		void Update() {
			// When UIUtil.CheckOutsideAction reports an action outside this panel's transform, the
			// panel closes the same way the close button does.
			if (UIUtil.CheckOutsideAction(transform)) {
				OnCloseClick();
			}
		}

		public void Destroy() {
			// Undoes the subscription made in Start. The army page calls this from its own
			// Destroy.
			PlayerController.instance.OnReputationChanged -= OnReputationChanged;
		}
	}
}
