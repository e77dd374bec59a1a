/*
 * Barracks action bar for the selected officer, working in one of three states. Buy is set by an
 * academy row, Sell (dismiss) by a reserve row, and Disabled by Awake or by the page when the
 * selection is cleared. Hiring moves the officer from the academy to the reserve, charges the
 * price and refreshes the page. Dismissing first asks for confirmation.
 */
using System;
using GOAP;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Barracks {
	public class ActionPanel : MonoBehaviour {
		[SerializeField] Text costText = null;
		[SerializeField] Color normalTextColor;
		[SerializeField] Color disabledTextColor;
		[SerializeField] Button sellBuyButton = null;
		[SerializeField] Text sellBuyText = null;

		enum EState {
			Sell,
			Buy,
			Disabled
		}

		EState state;
		UnitOfficer officer;

		void Awake() {
			// The panel starts disabled until a row selects itself.
			Disable();
		}

		public void Init(AcademyOfficerElement element) {
			state = EState.Buy;
			officer = element.Officer;
			// The price comes from the officer's experience. It is computed again, the same way,
			// when the gold is charged.
			var price = Config.gameSettings.officer.GetBuyPrice(officer.Experience);
			bool canBuy = PlayerController.instance.Gold >= price;
			costText.text = price.ToString();
			costText.color = canBuy ? normalTextColor : disabledTextColor;
			sellBuyButton.interactable = canBuy;
			sellBuyText.text = StaticKey.Shared.Button.Hire.ToUpper();
		}

		public void Init(ReserveOfficerElement element) {
			state = EState.Sell;
			officer = element.Officer;
			// Dismissing pays nothing, so the cost label shows zero.
			costText.text = "0";
			costText.color = normalTextColor;
			sellBuyButton.interactable = true;
			sellBuyText.text = StaticKey.Shared.Button.Dismiss.ToUpper();
		}

		public void Disable() {
			state = EState.Disabled;
			costText.text = "0";
			costText.color = normalTextColor;
			sellBuyButton.interactable = false;
			sellBuyText.text = StaticKey.Shared.Button.Hire.ToUpper();
		}

		public void OnSellBuyClick() {
			switch (state) {
				case EState.Buy:
					Debug.Log("Buy academy officer id=<color=yellow>" + officer.id + "</color>");
					PlayerController.instance.RemoveAcademyOfficer(officer.id);
					PlayerController.instance.AddReserveOfficer(officer);
					// Gold is charged using a price recomputed from experience, not read from the
					// label.
					PlayerController.instance.Gold -= Config.gameSettings.officer.GetBuyPrice(officer.Experience);
					GAUtil.SendBuyOfficer(officer.Experience);
					// The page refresh clears the selection, which disables this panel, and then
					// rebuilds both lists.
					Camp2DUIController.instance.pages.barracks.UpdateContent();
					break;
				case EState.Sell:
					// Removal happens only in the confirmation callback.
					Controller.Current.ShowConfirmation(ScriptLocalization.Get("Camp/Barracks/MessageDismissConfirmation"), EButton.Ok | EButton.Cancel, OnDismissConfirm);
					break;
				default:
					throw new Exception("Unknown state " + state);
			}
		}

		void OnDismissConfirm(EButton button) {
			// Any button other than Ok leaves the officer in the reserve.
			if (button == EButton.Ok) {
				Debug.Log("Selling officer id=<color=yellow>" + officer.id + "</color>");
				PlayerController.instance.RemoveReserveOfficer(officer.id);
				Camp2DUIController.instance.pages.barracks.UpdateContent();
			}
		}
	}
}
