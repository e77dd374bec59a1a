/*
 * One save-slot row: Init shows a save summary's name, the file's time, a side icon and the
 * in-game date, and keeps the file path for saving and deleting. Pressing the left button makes
 * this row the root's selection. A double click, or the root's save button, asks for overwrite
 * confirmation before the root writes the game.
 */
using Save;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.SaveGame
{
	public class SlotElement : MouseOver, iSelectable, ISelectableElement, IPointerClickHandler
	{
		[SerializeField]
		private GameObject		selectGO;

		[SerializeField]
		private Text			slotNameText;

		[SerializeField]
		private Text			timeText;

		[SerializeField]
		private Text			inGameTime;

		[SerializeField]
		private Image			sideImage;

		[SerializeField]
		private Sprite[]		side;

		[SerializeField]
		private RootController	root;

		private string			fileName;
		private DateTime		date;
		private SummaryInfo		summary;

		public bool Selected
		{
			get { return this.selectGO.activeSelf; }
			// The highlight state also drives the root's save button, so selecting a row enables
			// saving.
			set
			{
				if (this.selectGO.activeSelf == value)
					return ;
				this.selectGO.SetActive(value);
				this.root.saveButton.interactable = value;
			}
		}

		public void Init(string fileName, DateTime date, Save.SummaryInfo summary)
		{
			this.fileName = fileName;
			this.date = date;
			this.summary = summary;

			this.slotNameText.text = summary.slotName;
			// Shows day/month/two-digit year followed by 24-hour time.
			this.timeText.text = date.ToString("dd/MM/yy HH:mm");

			// The side sprite is replaced only when the side value indexes into the array;
			// otherwise the previous sprite stays.
			int	index = (int)summary.side;
			if (index >= 0 && index < this.side.Length)
				this.sideImage.overrideSprite = this.side[(int)summary.side];

			this.inGameTime.text = summary.inGameTime.ToString("d MMM yyyy");
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			// Selection happens on pointer down, before the click handler runs, so a double click
			// saves to this row's file through the root's selection.
			if (eventData.button == PointerEventData.InputButton.Left)
				this.root.SelectedElement = this;
		}

		public string SlotName
		{
			get { return this.summary.slotName; }
		}

		public void SaveConfirm()
		{
			Controller.Current.ShowConfirmation(I2.Loc.ScriptLocalization.Get("Shared/SaveGame/MessageOverwriteConfirmation").Replace("{[VALUE]}", this.summary.slotName), EButton.Ok | EButton.Cancel, this.OnOverwriteConfirm);
		}

		private void OnOverwriteConfirm(EButton button)
		{
			if (button == EButton.Ok)
				this.root.Save();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && eventData.clickCount > 1)
				this.SaveConfirm();
		}

		public string FileName
		{
			get { return this.fileName; }
		}

		public DateTime Date
		{
			get { return this.date; }
		}

		public SummaryInfo Summary
		{
			get { return this.summary; }
		}
	}
}
