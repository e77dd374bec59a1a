/*
 * Drives the save-game screen: Init scans the save folder for the current start mode, fills a
 * reusable pool of slot rows from each file's summary and write time, orders them newest first,
 * and shows the panel with the new-slot entry selected. The current selection lives in
 * SelectedElement, which both slot rows and the new-slot entry set. The save, overwrite and delete
 * actions all act on whatever is selected. Slot rows call back into Save once the player confirms
 * an overwrite.
 */
using I2.Loc;
using Save;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.SaveGame
{
	public class RootController : MonoBehaviour
	{
		[SerializeField]
		private RectTransform	slotPrefab;

		[SerializeField]
		private ScrollRect		scroll;

		public Button			saveButton;

		[SerializeField]
		private Button			deleteButton;

		[SerializeField]
		private NewElement		newElement;

		[SerializeField]
		private Notification	notification;

		[SerializeField]
		private UnityEngine.Events.UnityEvent	OnBack;

		private ISelectableElement				selectedElement;
		private List<SlotElement>				elements = new List<SlotElement>();

		/// <summary>
		/// The old element's highlight is cleared before the new one is marked. Delete is enabled
		/// only when an existing slot row is selected, so a null or any other selection disables
		/// it.
		/// </summary>
		public ISelectableElement SelectedElement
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
					this.selectedElement.Selected = true;

				this.deleteButton.interactable = this.selectedElement != null && (this.selectedElement is SlotElement);
			}
		}

		public void Init()
		{
			this.scroll.verticalNormalizedPosition = 1.0f;
			this.SelectedElement = null;
			this.newElement.Init();

			// Saves are kept in one subfolder per start mode, named by joining the base folder and
			// the mode's name.
			string	dir = RuntimeVars.savedGameFolder + RuntimeVars.startMode.ToString();
			int		count = 0;

			try
			{
				if (Directory.Exists(dir))
				{
					foreach (string file in Directory.GetFiles(dir))
					{
						// A file whose summary fails to load comes back null and is skipped
						// without taking a row.
						Save.SummaryInfo	summary = global::Save.Game.LoadSummary(file);	
						if (summary == null)
							continue;

						DateTime	date;
						try
						{
							date = File.GetLastWriteTime(file);
						}
						catch (Exception e)
						{
							Debug.LogWarning(file + ": " + e.Message);
							continue ;
						}

						SlotElement	element;
						// Rows from earlier calls are reused in order, and new ones are
						// instantiated only when the pool runs out. count is the number of rows
						// filled.
						if (count < this.elements.Count)
							element = this.elements[count];
						else
							element = this.AddElement();

						element.Init(file, date, summary);
						element.gameObject.SetActive(true);
						count++;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
			}

			// Pooled rows beyond count are hidden; for example, 6 pooled rows and 4 files leave
			// rows 4 and 5 inactive.
			for (int i = this.elements.Count - 1; i >= count; i--)
				this.elements[i].gameObject.SetActive(false);

			// Selection sort on write time, newest first. Each position, once settled, is also
			// applied as the row's sibling index so the layout matches the order.
			for (int i = 0; i < count - 1; i++)
			{
				for (int j = i + 1; j < count; j++)
				{
					if (this.elements[i].Date < this.elements[j].Date)
					{
						SlotElement	tmp = this.elements[i];
						this.elements[i] = this.elements[j];
						this.elements[j] = tmp;
					}
				}
				this.elements[i].transform.SetSiblingIndex(i);
			}

			this.transform.parent.gameObject.SetActive(true);
			this.newElement.Select();
		}

		public void Hide()
		{
			this.notification.Hide();
			this.transform.parent.gameObject.SetActive(false);
		}

		private SlotElement AddElement()
		{
			RectTransform	rt = GameObject.Instantiate(this.slotPrefab);
			rt.SetParent(this.slotPrefab.parent, false);
			SlotElement		se = rt.GetComponent<SlotElement>();
			this.elements.Add(se);
			return se;
		}

		public void OnSaveClick()
		{
			this.selectedElement.SaveConfirm();
		}

		public void Save()
		{
			Save.Game	game = new Save.Game(false);

			game.summaryInfo.slotName = this.selectedElement.SlotName;

			try
			{
				game.Save(this.selectedElement.FileName);
				this.notification.Show(ScriptLocalization.Get("Shared/SaveGame/MessageGameSaved"), 1.5f, true);
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
				// The exception message goes through the localization lookup, so it is treated as
				// a term key.
				this.notification.Show(ScriptLocalization.Get(e.Message), 2.0f, false);
			}
		}

		public void OnDeleteClick()
		{
			Controller.Current.ShowConfirmation(ScriptLocalization.Get("Shared/SaveGame/MessageDeleteConfirmation").Replace("{[VALUE]}", ((SlotElement)this.SelectedElement).Summary.slotName), EButton.Cancel | EButton.Ok, this.OnDeleteConfirm);
		}

		private void OnDeleteConfirm(EButton button)
		{
			if (button == EButton.Ok)
			{
				SlotElement		se = (SlotElement)this.SelectedElement;
				string			path = se.FileName;

				// DeleteFile reports failure by returning the exception rather than throwing it.
				Exception	exception = IOUtil.DeleteFile(path);
				if (exception != null)
				{
					Debug.LogWarning(exception.Message);
					Controller.Current.ShowConfirmation(exception.Message, EButton.Ok, null);
				}
				else
				{
					// On success the row is hidden but stays in the pool, so the next Init can
					// reuse it.
					this.SelectedElement = null;
					se.gameObject.SetActive(false);
				}
			}
		}

		public void OnBackClick()
		{
			this.OnBack.Invoke();
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
				this.OnBackClick();
		}
	}
}
