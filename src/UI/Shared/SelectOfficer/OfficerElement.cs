/*
 * Base row for the officer picker: Init copies an officer's portrait, rank, name and progress into
 * the row. Clicks report to the enclosing picker controller, which holds the single selection and
 * applies it.
 */
using GOAP;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.SelectOfficer
{
	abstract class OfficerElement : MonoBehaviour, iSelectable, IPointerClickHandler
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
		private Image			progressImage;

		[SerializeField]
		private GameObject		selectGO;

		private UnitOfficer		officer;
		private RootController	root;

		private void Awake()
		{
			// The controller is looked up among the row's parents, so rows must be instantiated
			// under it before they are clicked.
			this.root = this.GetComponentInParent<RootController>();
		}

		public virtual void Init(UnitOfficer officer)
		{
			this.officer = officer;
			this.officerImage.Init(officer, RuntimeVars.playerSide);
			this.rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
			this.rankText.text = officer.RankName.ToUpper();
			StringUtil.FillWithOfficerName(this.officerName, officer.OfficerName.ToUpper());
			this.progressImage.fillAmount = officer.Progress;
		}

		public UnitOfficer Officer
		{
			get { return this.officer; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				// A left click selects this row; a double click also applies its officer at once.
				this.root.SelectedElement = this;
				if (eventData.clickCount > 1)
					this.root.OnApplyClick();
			}
		}

		public bool Selected
		{
			get { return this.selectGO.activeSelf; }
			// Only toggles the highlight; the controller manages the apply button.
			set { this.selectGO.SetActive(value); }
		}
	}
}
