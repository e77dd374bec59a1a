/*
 * Row for an officer in the player's reserve. Setting Officer fills the portrait, rank, name,
 * progress and a wounded marker. A left click selects the row through the barracks page, and
 * becoming selected makes the action panel offer dismissal. There is no price and no double-click
 * action.
 */
using GOAP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Barracks {
	public class ReserveOfficerElement : MouseOver, IPointerClickHandler, iSelectable {
		[SerializeField] OfficerPortret officerImage = null;
		[SerializeField] Image rankImage = null;
		[SerializeField] Text rankText = null;
		[SerializeField] Text officerName = null;
		[SerializeField] Image progressImage = null;
		[SerializeField] GameObject selectGO = null;
		[SerializeField] GameObject woundedGO = null;

		UnitOfficer officer;

		public UnitOfficer Officer {
			get {
				return officer;
			}

			set {
				officer = value;
				officerImage.Init(officer, RuntimeVars.playerSide);
				rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
				rankText.text = officer.RankName.ToUpper();
				StringUtil.FillWithOfficerName(officerName, officer.OfficerName.ToUpper());
				// Progress is read from the officer itself, not worked out from experience through
				// the settings.
				progressImage.fillAmount = officer.Progress;
				woundedGO.SetActive(officer.wounded);
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				Camp2DUIController.instance.pages.barracks.SelectedElement = this;
				if (CampSound.instance != null) {
					CampSound.instance.Click();
				}
			}
		}

		public bool Selected {
			get {
				return selectGO.activeSelf;
			}
			set {
				// The action panel is set up again only when the row actually becomes selected.
				if (selectGO.activeSelf == value) {
					return;
				}

				selectGO.SetActive(value);
				if (value) {
					Camp2DUIController.instance.pages.barracks.actioPanel.Init(this);
				}
			}
		}
	}
}
