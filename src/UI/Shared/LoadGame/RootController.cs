/*
 * Load-game page that lists saved games for one start mode at a time. Setting GameType disables
 * that mode's button and rebuilds the list from the mode's save folder. Slot objects are reused
 * from a pool, sorted newest first, and any extras are hidden. SelectedElement tracks a single
 * highlighted slot and enables load and delete. Delete asks for confirmation, and the dialog flag
 * stops OnEnable from resetting the page while that confirmation is open.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Shared.LoadGame
{
	public class RootController : UIPage_Base
	{
		[SerializeField]
		private RectTransform slotPrefab;
		[SerializeField]
		private ScrollRect scroll;
		[SerializeField]
		private Button campaignButton;
		[SerializeField]
		private Button historicalButton;
		[SerializeField]
		private Button customButton;
		[SerializeField]
		private Button loadButton;
		[SerializeField]
		private Button deleteButton;
		[SerializeField]
		private UnityEvent OnBack;
		/// <summary>
		/// Pool of slot instances. It persists across refreshes, grows when more saves are found
		/// and is never shrunk.
		/// </summary>
		private List<SlotElement> elements = new List<SlotElement>();
		private SlotElement selectedElement;
		private EStartMode gameType;
		/// <summary>
		/// True while the delete confirmation is open, so re-enabling the page during that time
		/// keeps the current mode and list.
		/// </summary>
		private bool dialog;

		private void OnEnable()
		{
			if (!dialog)
			{
				// First forces gameType to a different value so the setter's change check passes,
				// which rebuilds the list even when campaign was already the mode.
				gameType = EStartMode.DebugStart;
				GameType = EStartMode.CampaignBattle;
			}
		}

		public EStartMode GameType
		{
			get
			{
				return gameType;
			}
			set
			{
				if (gameType != value)
				{
					gameType = value;
					// Each mode button is interactable only when it is not the current mode.
					campaignButton.gameObject.SetActive(false);
					campaignButton.interactable = (gameType != EStartMode.CampaignBattle);
					campaignButton.gameObject.SetActive(true);
					historicalButton.gameObject.SetActive(false);
					historicalButton.interactable = (gameType != EStartMode.HistoricalBattle);
					historicalButton.gameObject.SetActive(true);
					customButton.gameObject.SetActive(false);
					customButton.interactable = (gameType != EStartMode.OwnBattle);
					customButton.gameObject.SetActive(true);
					UpdateList();
				}
			}
		}

		public void OnCampaignClick()
		{
			GlobalSoundManager.instance.PlayClickEffect();
			GameType = EStartMode.CampaignBattle;
		}

		public void OnHistoricalClick()
		{
			GlobalSoundManager.instance.PlayClickEffect();
			GameType = EStartMode.HistoricalBattle;
		}

		public void OnCustomClick()
		{
			GlobalSoundManager.instance.PlayClickEffect();
			GameType = EStartMode.OwnBattle;
		}

		public void UpdateList()
		{
			scroll.verticalNormalizedPosition = 1f;
			SelectedElement = null;
			// The folder is the save root plus the mode's enum name, e.g. savedGameFolder +
			// "CampaignBattle".
			string path = RuntimeVars.savedGameFolder + gameType;
			int num = 0;
			try
			{
				if (Directory.Exists(path))
				{
					string[] files = Directory.GetFiles(path);
					foreach (string text in files)
					{
						// Files without a readable summary are skipped and use no slot.
						Save.SummaryInfo summaryInfo = Save.Game.LoadSummary(text);
						if (summaryInfo == null)
						{
							continue;
						}
						DateTime lastWriteTime;
						try
						{
							lastWriteTime = File.GetLastWriteTime(text);
						}
						catch (Exception ex)
						{
							Debug.LogWarning(text + ": " + ex.Message);
							continue;
						}
						SlotElement slotElement;
						// Reuses the pooled slot at position num, or clones a new one once the
						// pool is used up.
						if (num < elements.Count)
						{
							slotElement = elements[num];
						}
						else
						{
							slotElement = AddElement();
						}
						slotElement.Init(text, lastWriteTime, summaryInfo);
						slotElement.gameObject.SetActive(true);
						num++;
					}
				}
			}
			catch (Exception ex2)
			{
				// Any failure while listing the folder is logged, and the slots filled before it
				// stay shown.
				Debug.LogError(ex2.Message);
			}
			int num2 = num;
			// Hides pooled slots beyond the number filled in this pass.
			for (int num3 = elements.Count - 1; num3 >= num2; num3--)
			{
				elements[num3].gameObject.SetActive(false);
			}
			// Selection sort by Date, newest first, over the filled slots. After each pass the
			// slot at j is moved to sibling index j so screen order matches. For example, dates
			// Mon, Wed, Tue end up as Wed, Tue, Mon.
			for (int j = 0; j < num2 - 1; j++)
			{
				for (int k = j + 1; k < num2; k++)
				{
					if (elements[j].Date < elements[k].Date)
					{
						SlotElement value = elements[j];
						elements[j] = elements[k];
						elements[k] = value;
					}
				}
				elements[j].transform.SetSiblingIndex(j);
			}
		}

		private SlotElement AddElement()
		{
			RectTransform rectTransform = UnityEngine.Object.Instantiate(slotPrefab);
			rectTransform.SetParent(slotPrefab.parent, false);
			SlotElement component = rectTransform.GetComponent<SlotElement>();
			elements.Add(component);
			return component;
		}

		public SlotElement SelectedElement
		{
			get
			{
				return selectedElement;
			}
			set
			{
				// Assigning the slot that is already selected does nothing, so the select sound
				// plays only on a real change.
				if (!(selectedElement == value))
				{
					if (selectedElement != null)
					{
						selectedElement.Selected = false;
					}
					selectedElement = value;
					if (selectedElement != null)
					{
						selectedElement.Selected = true;
						loadButton.interactable = true;
						deleteButton.interactable = true;
						GlobalSoundManager.instance.PlaySelectBattleEffect();
					}
					else
					{
						loadButton.interactable = false;
						deleteButton.interactable = false;
					}
				}
			}
		}

		public void OnLoadClick()
		{
			// Relies on a selection existing. The load button is interactable only while a slot is
			// selected.
			selectedElement.Load();
		}

		public void OnDeleteClick()
		{
			dialog = true;
			// OnDeleteConfirm receives the button pressed when the dialog closes.
			Controller.Current.ShowConfirmation(ScriptLocalization.Get("Shared/LoadGame/MessageDeleteConfirmation"), EButton.Ok | EButton.Cancel, OnDeleteConfirm);
		}

		private void OnDeleteConfirm(EButton button)
		{
			dialog = false;
			if (button == EButton.Ok)
			{
				// Keeps the slot before clearing the selection so it can still be hidden
				// afterwards.
				SlotElement slotElement = SelectedElement;
				string fileName = slotElement.FileName;
				// A non-null result is treated as a failure: it is logged and shown to the user,
				// and the slot stays listed and selected.
				Exception ex = IOUtil.DeleteFile(fileName);
				if (ex != null)
				{
					Debug.LogWarning(ex.Message);
					Controller.Current.ShowConfirmation(ex.Message, EButton.Ok, null);
				}
				else
				{
					SelectedElement = null;
					// The deleted slot is hidden without a rescan. It stays in the pool for the
					// next UpdateList.
					slotElement.gameObject.SetActive(false);
				}
			}
		}

		public void OnBackClick()
		{
			OnBack.Invoke();
		}

		private void Update()
		{
			// Escape acts as the back button.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnBackClick();
			}
		}
	}
}
