/*
 * Shows the selected unit's officer portrait, rank badge and status, set once in OnEnable. With no
 * officer, everything is hidden and the hint text is cleared, so HintGO returns null and no
 * tooltip appears. A wounded or dead officer gets a curtain over the portrait and a localized
 * status, with the rank hidden. Otherwise the rank image matching the officer's rank and the
 * unit's side is shown.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo.ShortInfo {
	public class Officer : MonoBehaviour, iMouseHint {
		[SerializeField] private OfficerPortret image;
		[SerializeField] private Image rank;
		[SerializeField] private Image curtain;
		[SerializeField] private Text txtStatus;
		
		private string hintText;

		protected void OnEnable() {
			IUnitDataProvider unitDataProvider = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;

			GOAP.UnitOfficer officer = unitDataProvider.Officer;
			if (officer == null) {
				txtStatus.text = string.Empty;
				image.Hide();

				curtain.gameObject.SetActive(false);
				rank.gameObject.SetActive(false);

				hintText = string.Empty;
				return;
			}

			image.Init(officer, unitDataProvider.Entity.properties.side);

			hintText = officer.RankName+" "+officer.OfficerName;

			// Wounded is checked before dead, so an officer flagged as both shows the wounded
			// text.
			if (officer.wounded) {
				txtStatus.text = ScriptLocalization.Get("Battle/General/UnitInfo/Short/WoundedOfficer");
				curtain.gameObject.SetActive(true);
				rank.gameObject.SetActive(false);
			} else if (officer.dead) {
				txtStatus.text = ScriptLocalization.Get("Battle/General/UnitInfo/Short/DeadOfficer");
				curtain.gameObject.SetActive(true);
				rank.gameObject.SetActive(false);
			} else {
				txtStatus.text = string.Empty;
				curtain.gameObject.SetActive(false);
				rank.gameObject.SetActive(true);
				rank.sprite = OfficerTemplate.GetRankImage(officer.Rank, unitDataProvider.Side);
			}
		}

		public RectTransform HintGO
		{
			get
			{
				// Returning null means there is no tooltip for this element.
				if (string.IsNullOrEmpty(hintText))
				{
					return null;
				}

				MouseHint.TextHint tooltip = Controller.Current.StandartHints.textHint;
				tooltip.UpdateHint(hintText, ESide.Any);
				return tooltip.rectTransform;
			}
		}
	}
}
