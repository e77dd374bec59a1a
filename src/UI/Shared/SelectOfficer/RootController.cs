/*
 * Officer picker: Init shows the current officer, then fills a reserve list and an academy list
 * from the player's officers. Officers below the minimum rank are skipped, and wounded ones are
 * also skipped for the reserve. Rows come from two pools that grow on demand and are reused across
 * calls; surplus rows are hidden, and a placeholder is shown for an empty list. A row click sets
 * SelectedElement, which enables Apply. Apply and Cancel hand the chosen officer, or null, to the
 * callback given to Init.
 */
using GOAP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.SelectOfficer
{
	public class RootController : MonoBehaviour
	{
		[SerializeField]
		private ScrollRect			scroll;

		[SerializeField]
		private CurrentOfficer		currentOfficerPanel;

		[SerializeField]
		private RectTransform		reserveOfficerPrefab;

		[SerializeField]
		private GameObject			emptyReserve;

		[SerializeField]
		private RectTransform		academyOfficerPrefab;

		[SerializeField]
		private GameObject			emptyAcademy;

		[SerializeField]
		private Button				applyButton;

		private List<ReserveElement>	reserveElements = new List<ReserveElement>();
		private List<AcademyElement>	academyElements = new List<AcademyElement>();
		private OfficerElement			selectedElement;
		private int						reserveElementsCount = 0;
		private int						academyElementsCount = 0;
		private Action<UnitOfficer>		callback;
		private EOfficerRank			minRank;

		public void Init(EOfficerRank minRank, UnitOfficer currentOfficer, Action<UnitOfficer> callback)
		{
			// Callback and minRank are stored before filling, because the fill methods read
			// minRank.
			this.callback = callback;
			this.minRank = minRank;
			this.scroll.verticalNormalizedPosition = 1.0f;
			this.currentOfficerPanel.Init(currentOfficer);
			this.FillReserve();
			this.FillAcademy();
		}

		private void FillReserve()
		{
			List<UnitOfficer>	reserveOfficers = PlayerController.instance.ReserveOfficers;
			this.reserveElementsCount = 0;
			// Walks the list from the end, so the last officer in the player's list appears first.
			for (int i = reserveOfficers.Count - 1; i >= 0; i--)
			{
				UnitOfficer	officer = reserveOfficers[i];
				if (officer.wounded || officer.Rank < this.minRank)
					continue ;
				// The pool grows by one only when every existing row is already in use.
				if (this.reserveElementsCount == this.reserveElements.Count)
					this.AddReserveElement();
				ReserveElement	re = this.reserveElements[this.reserveElementsCount];
				re.Init(officer);
				re.gameObject.SetActive(true);
				this.reserveElementsCount++;
			}
			this.emptyReserve.SetActive(this.reserveElementsCount == 0);
			// Hides rows left over from earlier, longer fills; for example, 5 pooled rows and 2
			// filled hides rows 2 to 4.
			for (int i = this.reserveElements.Count - 1; i >= this.reserveElementsCount; i--)
				this.reserveElements[i].gameObject.SetActive(false);
		}

		private void FillAcademy()
		{
			List<UnitOfficer>	academyOfficers = PlayerController.instance.AcademyOfficers;
			this.academyElementsCount = 0;
			for (int i = academyOfficers.Count - 1; i >= 0; i--)
			{
				UnitOfficer	officer = academyOfficers[i];
				if (officer.Rank < this.minRank)
					continue;
				if (this.academyElementsCount == this.academyElements.Count)
					this.AddAcademyElement();
				AcademyElement	ae = this.academyElements[this.academyElementsCount];
				ae.Init(officer);
				ae.gameObject.SetActive(true);
				this.academyElementsCount++;
			}
			this.emptyAcademy.SetActive(this.academyElementsCount == 0);
			for (int i = this.academyElements.Count - 1; i >= this.academyElementsCount; i--)
				this.academyElements[i].gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// Dropping the selection when the picker is disabled turns off Apply and clears the
			// highlight for the next opening.
			this.SelectedElement = null;
		}

		private void AddReserveElement()
		{
			RectTransform	rt = GameObject.Instantiate(this.reserveOfficerPrefab);
			// Parented beside the prefab with its local layout kept, so the copy sits in the same
			// list.
			rt.SetParent(this.reserveOfficerPrefab.parent, false);
			ReserveElement	re = rt.GetComponent<ReserveElement>();
			this.reserveElements.Add(re);
		}

		private void AddAcademyElement()
		{
			RectTransform	rt = GameObject.Instantiate(this.academyOfficerPrefab);
			rt.SetParent(this.academyOfficerPrefab.parent, false);
			AcademyElement	ae = rt.GetComponent<AcademyElement>();
			this.academyElements.Add(ae);
		}

		internal OfficerElement SelectedElement
		{
			get { return this.selectedElement; }
			set
			{
				if (this.selectedElement == value)
					return;

				if (this.selectedElement != null)
					this.selectedElement.Selected = false;
				this.selectedElement = value;
				if (this.selectedElement != null)
				{
					this.selectedElement.Selected = true;
					this.applyButton.interactable = true;
				}
				else
					this.applyButton.interactable = false;
			}
		}

		public void OnCancelClick()
		{
			// Plays the acknowledgement sound about 15% of the time.
			if (UnityEngine.Random.value < 0.15f)
				GlobalSoundManager.instance.PlayYesSirEffect();
			if (this.callback != null)
				this.callback(null);
		}

		public void OnApplyClick()
		{
			if (UnityEngine.Random.value < 0.15f)
				GlobalSoundManager.instance.PlayYesSirEffect();
			// Relies on a row being selected: Apply is interactable only then, and a double click
			// selects its row before applying.
			if (this.callback != null)
				this.callback(this.selectedElement.Officer);
		}
	}
}
