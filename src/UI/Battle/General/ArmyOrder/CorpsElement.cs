/*
 * Shows one corps and its divisions in the army order list, reusing a pool of DivisionElement rows
 * cloned from a prefab. Assigning Corps fills the first divisionElementsCount rows, deactivates
 * the rest, and hides the whole element when no row is active. UpdateAiMarker and UpdateSelection
 * work only on that in-use prefix.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

namespace UI.Battle.General.ArmyOrder
{
	public class CorpsElement : MonoBehaviour
	{
		[SerializeField] private CorpsHeader header;
		[SerializeField] private RectTransform divisionElementPrefab;

		/// <summary>
		/// Rows beyond divisionElementsCount stay allocated but deactivated, ready for reuse.
		/// </summary>
		private List<DivisionElement> divisionElements = new List<DivisionElement>();
		private int divisionElementsCount;

		private CorpsController corps;

		public CorpsController Corps
		{
			get { return corps; }
			set {
				corps = value;
				header.Corps = corps;

				divisionElementsCount = 0;
				int count = corps.divisions.Count;
				// With a pool of 5 and a corps of 3, rows 0 to 2 are reused and rows 3 and 4 are
				// deactivated. A corps of 7 adds two new rows.
				while (divisionElementsCount < count)
				{
					DivisionElement element;
					if (divisionElementsCount < divisionElements.Count)
						element = divisionElements[divisionElementsCount];
					else
						element = AddDivisionElement();
					element.Division = corps.divisions[divisionElementsCount];
					divisionElementsCount++;
				}
				for (int i = divisionElementsCount; i < divisionElements.Count; i++)
					divisionElements[i].gameObject.SetActive(false);

				UpdateVisibility();
			}
		}

		private DivisionElement AddDivisionElement()
		{
			// The clone is parented beside the prefab with worldPositionStays false, so it sits in
			// the prefab's container.
			RectTransform newElement = Instantiate(divisionElementPrefab);
			newElement.SetParent(divisionElementPrefab.parent, false);
			DivisionElement element = newElement.GetComponent<DivisionElement>();
			divisionElements.Add(element);
			return element;
		}

		/// <summary>
		/// The corps element stays visible only while at least one of its rows is active.
		/// </summary>
		private void UpdateVisibility()
		{
			for (int i = divisionElements.Count - 1; i >= 0; i--)
			{
				if (divisionElements[i].gameObject.activeSelf)
				{
					gameObject.SetActive(true);
					return;
				}
			}
			gameObject.SetActive(false);
		}

		public void UpdateAiMarker()
		{
			for (int i = divisionElementsCount - 1; i >= 0; i--)
				divisionElements[i].UpdateAiMarker();
		}

		/// <summary>
		/// Inactive rows are skipped. The header is marked selected when any shown division's id
		/// appears in the list.
		/// </summary>
		public void UpdateSelection(List<uint> selectedDivisions)
		{
			bool anyDivisionSelected = false;
			for (int i = divisionElementsCount - 1; i >= 0; i--)
			{
				DivisionElement element = divisionElements[i];
				if (!element.gameObject.activeSelf)
					continue;
				bool isSelected = selectedDivisions.Contains(element.Division.id);
				anyDivisionSelected |= isSelected;
				element.selectGO.SetActive(isSelected);
			}
			header.Selected = anyDivisionSelected;
		}
	}
}
