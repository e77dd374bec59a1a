/*
 * Row for an officer who can be hired from the academy. Setting Officer fills the portrait, rank,
 * name, experience progress and hire price. A left click on an unselected row selects it through
 * the barracks page, and becoming selected makes the action panel show its hire offer. A double
 * click on the already-selected row hires the officer through the action panel, if the player has
 * enough gold.
 */
using GOAP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Barracks {
	public class AcademyOfficerElement : MonoBehaviour, IPointerClickHandler, iSelectable {
		[SerializeField] OfficerPortret officerImage = null;
		[SerializeField] Image rankImage = null;
		[SerializeField] Text rankText = null;
		[SerializeField] Text officerName = null;
		[SerializeField] Image progressImage = null;
		[SerializeField] Text costText = null;
		[SerializeField] GameObject selectGO = null;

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
				progressImage.fillAmount = Config.gameSettings.officer.GetProgress(officer.Experience);
				costText.text = Config.gameSettings.officer.GetBuyPrice(officer.Experience).ToString();
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				// The first click only selects the row; buying needs a later click while this row
				// is the page's selection.
				if (Equals(Camp2DUIController.instance.pages.barracks.SelectedElement)) {
					// A clickCount above one means a double click. The gold check matches the
					// action panel's own, so a double click without enough gold does nothing.
					if (eventData.clickCount > 1 && PlayerController.instance.Gold >= Config.gameSettings.officer.GetBuyPrice(officer.Experience)) {
						Camp2DUIController.instance.pages.barracks.actioPanel.OnSellBuyClick();
						if (CampSound.instance != null) {
							CampSound.instance.Money();
						}
					}
				} else {
					Camp2DUIController.instance.pages.barracks.SelectedElement = this;
					if (CampSound.instance != null) {
						CampSound.instance.Click();
					}
				}
			}
		}

		public bool Selected {
			get {
				return selectGO.activeSelf;
			}
			set {
				// The early return means the action panel is set up again only when the row
				// actually becomes selected.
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
