/*
 * Drives the armory page: four buttons pick a unit kind, and every kind change refreshes the shop
 * and stock panels and the action panel's weapon-type label. It also holds the single selected
 * list element, so selecting a row in either panel deselects the previous one. Enabling the page
 * resets it to infantry, and disabling it clears the selection. The panels read CurrentKind back
 * through the Camp2DUIController singleton, so the kind must be stored before they refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

//
//
// Root of Armory panel on the camp.
//
//

namespace UI.Camp2D.Armory
{
	public class RootController : UIPage_Base
	{
		public Button infantryButton;
		public Button cavalryButton;
		public Button artilleryButton;
        public Button skirmishersButton;

		public ShopPanel shopPanel;
		public ArmoryPanel armoryPanel;
		public ActionPanel actioPanel;

		/// <summary>
		/// The one row currently selected across both lists; null when nothing is.
		/// </summary>
		private iSelectable selectedElement;

		public iSelectable SelectedElement
		{
			set
			{
				// Assigning the current element again does nothing, so its Selected setter is not
				// rerun.
				if (selectedElement == value)
					return;

				if (selectedElement != null)
					selectedElement.Selected = false;

				selectedElement = value;

				// A newly selected row fills the action panel through its own Selected setter;
				// clearing the selection disables the action panel instead.
				if (selectedElement != null)
					selectedElement.Selected = true;
				else
					actioPanel.Disable();
			}

			get { return selectedElement; }
		}

        private void OnEnable()
        {
            // Runs the CurrentKind setter, which also fills both lists.
            CurrentKind = EUnitKind.Infantry;
        }

        private void OnDisable()
        {
            SelectedElement = null;
        }

        public void OnInfantryClick()
        {
            CurrentKind = EUnitKind.Infantry;
        }

		public void OnCavalryClick()
		{
			CurrentKind = EUnitKind.Cavalry;
		}

		public void OnArtilleryClick()
		{
			CurrentKind = EUnitKind.Artillery;
		}

        public void OnSkirmishersClick()
        {
            CurrentKind = EUnitKind.Skirmish;
        }
		

		private EUnitKind currentKind;
		public EUnitKind CurrentKind
		{
			set
			{
				// Stored first because UpdateContent and the panels read it back.
				currentKind = value;

				infantryButton.gameObject.SetActive(false);
				// Only the chosen kind's button becomes non-interactable; the other three stay
				// clickable.
				infantryButton.interactable = currentKind != EUnitKind.Infantry;
				infantryButton.gameObject.SetActive(true);

                skirmishersButton.gameObject.SetActive(false);
                skirmishersButton.interactable = currentKind != EUnitKind.Skirmish;
                skirmishersButton.gameObject.SetActive(true);

                artilleryButton.gameObject.SetActive(false);
				artilleryButton.interactable = currentKind != EUnitKind.Artillery;
				artilleryButton.gameObject.SetActive(true);

				cavalryButton.gameObject.SetActive(false);
				cavalryButton.interactable = currentKind != EUnitKind.Cavalry;
				cavalryButton.gameObject.SetActive(true);
				
                // Clears the selection and rebuilds both lists for the new kind before the label
                // is set.
                UpdateContent();
                switch (currentKind)
                {
                    case EUnitKind.Infantry:
                    // Infantry and skirmishers share the rifles label.
                    case EUnitKind.Skirmish:
                        actioPanel.weaponTypeText.text = I2.Loc.StaticKey.Shared.Weapon.Rifles.ToUpper();
                        break;
                    case EUnitKind.Artillery:
                        actioPanel.weaponTypeText.text = I2.Loc.StaticKey.Shared.Weapon.Guns.ToUpper();
                        break;
                    case EUnitKind.Cavalry:
                        actioPanel.weaponTypeText.text = I2.Loc.StaticKey.Shared.Weapon.Carbines.ToUpper();
                        break;

                    // An unlisted kind logs an error and falls back to its upper-cased enum name.
                    default:
                        Debug.LogError("Unknown kind " + currentKind);
                        actioPanel.weaponTypeText.text = currentKind.ToString().ToUpper();
                        break;
                }
			}
			get { return currentKind; }
		}

        public void UpdateContent()
        {
            // Dropping the selection first disables the action panel, since the selected row may
            // not survive the rebuilt lists.
            this.SelectedElement = null;

            this.shopPanel.UpdateContent();
            this.armoryPanel.UpdateContent();
        }

        public void Destroy()
        {
            
        }

	}
}
