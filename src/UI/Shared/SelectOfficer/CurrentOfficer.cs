/*
 * Fills the panel for the officer currently assigned, or shows an empty state when there is none.
 */
using GOAP;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.SelectOfficer
{
	class CurrentOfficer : MonoBehaviour
	{
		[SerializeField]
		private OfficerPortret	officerImage;

		[SerializeField]
		private Image			rankImage;

		[SerializeField]
		private Text			rankText;

		[SerializeField]
		private Text			officerName;

		[SerializeField]
		private Image			officerProgress;

		internal void Init(UnitOfficer officer)
		{
			// With no officer, the portrait and rank widgets are hidden, the name shows the
			// empty-officer text and the progress bar is emptied. The other branch turns the rank
			// widgets back on, since a previous call may have hidden them.
			if (officer == null)
			{
				this.officerImage.Hide();
				this.rankImage.gameObject.SetActive(false);
				this.rankText.gameObject.SetActive(false);
				this.officerName.text = I2.Loc.StaticKey.Shared.EmptyOfficerName;
				this.officerProgress.fillAmount = 0.0f;
			}
			else
			{
				this.officerImage.Init(officer, RuntimeVars.playerSide);
				this.rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
				this.rankImage.gameObject.SetActive(true);
				this.rankText.text = officer.RankName.ToUpper();
				this.rankText.gameObject.SetActive(true);
				StringUtil.FillWithOfficerName(this.officerName, officer.OfficerName.ToUpper());
				this.officerProgress.fillAmount = officer.Progress;
			}
		}
	}
}
