/*
 * Builds and maintains the army corps list: a pooled CorpsElement for each listed player corps,
 * the new-corps entry kept last, and the single selected entry. It rebuilds on
 * ArmyOrderController's corps added and removed events. It selects the first corps when enabled
 * and clears the selection when disabled. The new-corps entry is shown only while another corps
 * can be formed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Camp2D.Army.CorpsList
{
	public class RootController : MonoBehaviour
	{
		[SerializeField] private RectTransform generalPrefab;
		[SerializeField] private NewElement newElement;
		/// <summary>
		/// Number of elements in use; pooled elements past it are hidden.
		/// </summary>
		private int corpsElementCount;

		private iSelectable selectedElement;

		private List<CorpsElement> corpsElements = new List<CorpsElement>();

		#region Unity

		private void Awake()
		{
			ArmyOrderController.instance.OnCorpsAdded += OnCorpsAdded;
			ArmyOrderController.instance.OnCorpsRemoved += OnCorpsRemoved;
			UpdateContent();
		}

		private void OnEnable()
		{
			// Selects the first listed corps, or nothing when the list is empty, and loads it into
			// the content page.
			SelectedElement = corpsElementCount <= 0 ? null : corpsElements[0];
			if (selectedElement != null)
				Camp2DUIController.instance.pages.army.corpsContent.SelectCorps();
			UpdateNewElement();
		}

		private void OnDisable()
		{
			SelectedElement = null;
		}

		private CorpsElement AddCorpsElement()
		{
			RectTransform general = Instantiate(generalPrefab);
			general.SetParent(generalPrefab.parent, false);
			CorpsElement corpsElement = general.GetComponent<CorpsElement>();
			corpsElements.Add(corpsElement);
			// Keeps the new-corps entry after every corps entry.
			newElement.transform.SetAsLastSibling();

			return corpsElement;
		}

		private void UpdateNewElement()
		{
			// Hidden once the shown entries reach the corps capacity.
			if (PlayerController.instance.ArmyCapacity.corps <= corpsElementCount)
			{
				newElement.gameObject.SetActive(false);
				return;
			}

			List<CorpsController> corpuses = ArmyOrderController.instance.PlayerCorps;
			if (corpuses.Count <= 0)
			{
				newElement.gameObject.SetActive(true);
				return;
			}
			
			// Otherwise shown only when the last corps in PlayerCorps has at least one brigade, so
			// a brigade-less corps at the end blocks forming another.
			newElement.gameObject.SetActive(corpuses[corpuses.Count - 1].TotalBrigadesCount > 0);
		}

		private void OnCorpsAdded(CorpsController corps)
		{
			UpdateContent();
			UpdateNewElement();

			// After the rebuild, selects the entry showing the added corps if that corps was
			// listed.
			for (int i = corpsElementCount - 1; i >= 0; i--)
			{
				CorpsElement element = corpsElements[i];
				if (element.Corps == corps)
				{
					SelectedElement = element;
					break;
				}
			}
		}

		private void OnCorpsRemoved(CorpsController corps)
		{
			UpdateContent();
			UpdateNewElement();
		}

#endregion

		public iSelectable SelectedElement
		{
			get { return selectedElement; }
			set
			{
				// The old entry is deselected before the new one is selected. For CorpsElement
				// this order leaves the content page on the new corps, because deselecting clears
				// it.
				if (selectedElement == value)
					return;

				if (selectedElement != null)
					selectedElement.Selected = false;

				selectedElement = value;

				if (selectedElement != null)
					selectedElement.Selected = true;
			}
		}

		public void UpdateContent()
		{
			corpsElementCount = 0;
			List<CorpsController> corpses = ArmyOrderController.instance.PlayerCorps;
			int corpsCount = corpses.Count;
			for (int i = 0; i < corpsCount; i++)
			{
				CorpsController corps = corpses[i];

				// A corps for which PlayerController.GetBrigade finds nothing by the corps id gets
				// no entry.
				if(PlayerController.instance.GetBrigade(corps.id) == null)
					continue;

				CorpsElement element;
				// Pooled entries are reused first, and a new one is cloned only when the list
				// needs more than it has.
				if (corpsElementCount < corpsElements.Count)
					element = corpsElements[corpsElementCount];
				else
					element = AddCorpsElement();
				corpsElementCount++;

				element.Corps = corps;
				element.gameObject.SetActive(true);
			}

			for (int i = corpsElementCount; i < corpsElements.Count; i++)
				corpsElements[i].gameObject.SetActive(false);

			UpdateNewElement();
		}

		public void UpdateSelectedElement()
		{
			// Expects a CorpsElement to be selected; with the new-corps entry or nothing selected,
			// the cast yields null.
			CorpsElement selectedElementTemplate = selectedElement as CorpsElement;
			selectedElementTemplate.UpdateContent();
		}

		public void Destroy()
		{
			// Undoes the Awake subscriptions. It is not a Unity message, so it runs only when
			// called.
			ArmyOrderController.instance.OnCorpsAdded -= OnCorpsAdded;
			ArmyOrderController.instance.OnCorpsRemoved -= OnCorpsRemoved;
		}
	}
}
