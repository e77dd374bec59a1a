/*
 * Fills the commander summary on the corps stats view each time the panel is enabled: portrait,
 * rank badge, rank name, officer name and rank progress, all taken from the selected corps's
 * commander officer. A left click switches the corps info page to its officer view and plays the
 * camp click sound when one exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class OfficerPanel : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private OfficerPortret officerImage;
		[SerializeField] private Image rankImage;
		[SerializeField] private Text rankText;
		[SerializeField] private Text officerName;
		[SerializeField] private Image officerProgress;

		#region Unity

		private void OnEnable()
		{
			GOAP.UnitOfficer officer = Camp2DUIController.instance.pages.army.corpsInfo.corps.Commander.officer;

			// A corps without an officer shows the empty-officer name, hides the portrait and
			// rank, and empties the progress bar.
			if (officer == null)
			{
				officerImage.Hide();
				rankImage.gameObject.SetActive(false);
				rankText.gameObject.SetActive(false);
				officerName.text = I2.Loc.StaticKey.Shared.EmptyOfficerName;
				officerProgress.fillAmount = 0;
				return;
			}

			officerImage.Init(officer, RuntimeVars.playerSide);
			rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
			rankImage.gameObject.SetActive(true);
			rankText.text = officer.RankName.ToUpper();
			rankText.gameObject.SetActive(true);
			StringUtil.FillWithOfficerName(officerName, officer.OfficerName.ToUpper());
			officerProgress.fillAmount = officer.Progress;
		}

#endregion

		#region IPointerClickHandler

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Camp2DUIController.instance.pages.army.corpsInfo.State = CorpsInfo.RootController.EState.Officer;

				if (CampSound.instance != null)
					CampSound.instance.Click();
			}
		}

#endregion
	}
}
