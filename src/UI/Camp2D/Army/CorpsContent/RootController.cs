/*
 * Root of the corps content page. Setting Corps builds a pooled list of division blocks, plus an
 * optional empty slot for a new division, and hides the page when given null. The page also holds
 * the single selected element. Rows, headers and slots all select by assigning SelectedElement,
 * which deselects the previous element first. SelectBrigade and SelectDivision search the blocks
 * that are in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	public class RootController : MonoBehaviour
	{
		[SerializeField]
		private CorpsHeader header;
		[SerializeField]
		private RectTransform divisionPrefab;
		[SerializeField]
		private ScrollRect scroll;
		private int divisionElementsCount;
		private iSelectableElement selectedElement;
		private CorpsController corps;
		private List<DivisionElement> divisionElements = new List<DivisionElement>();
		private void OnEnable()
		{
			this.scroll.verticalNormalizedPosition = 1f;
		}
		private void OnDisable()
		{
			// Clearing the selection on disable lets the selected element close its info panel.
			this.SelectedElement = null;
		}
		public CorpsController Corps
		{
			get
			{
				return this.corps;
			}
			set
			{
				// The selection is cleared before the corps changes, so no element stays selected
				// for an old corps.
				this.SelectedElement = null;
				this.corps = value;
				if (this.corps == null)
				{
					base.gameObject.SetActive(false);
				}
				else
				{
					this.divisionElementsCount = 0;
					int count = this.corps.divisions.Count;
					for (int i = 0; i < count; i++)
					{
						DivisionElement divisionElement;
						if (this.divisionElementsCount < this.divisionElements.Count)
						{
							divisionElement = this.divisionElements[this.divisionElementsCount];
						}
						else
						{
							divisionElement = this.AddDivisionElement();
						}
						this.divisionElementsCount++;
						divisionElement.Division = this.corps.divisions[i];
						divisionElement.gameObject.SetActive(true);
					}
					// The empty slot is added only when the corps has fewer divisions than its
					// capacity, has no divisions or its last division holds a unit, and no
					// multi-day controller exists. Example: capacity 3 and two divisions, the last
					// with 4 units, gives three blocks, the third with a null Division.
					if (count < PlayerController.instance.ArmyCapacity.divisions && (count == 0 || this.corps.divisions[count - 1].units.Count > 0) && MultiDayController.instance == null)
					{
						DivisionElement divisionElement2;
						if (this.divisionElementsCount < this.divisionElements.Count)
						{
							divisionElement2 = this.divisionElements[this.divisionElementsCount];
						}
						else
						{
							divisionElement2 = this.AddDivisionElement();
						}
						divisionElement2.Division = null;
						divisionElement2.gameObject.SetActive(true);
						this.divisionElementsCount++;
					}
					for (int j = this.divisionElementsCount; j < this.divisionElements.Count; j++)
					{
						this.divisionElements[j].gameObject.SetActive(false);
					}
					base.gameObject.SetActive(true);
				}
			}
		}
		private DivisionElement AddDivisionElement()
		{
			RectTransform component = UnityEngine.Object.Instantiate<RectTransform>(this.divisionPrefab);
			component.SetParent(this.divisionPrefab.parent, false);
			DivisionElement component2 = component.GetComponent<DivisionElement>();
			this.divisionElements.Add(component2);
			return component2;
		}
		public iSelectableElement SelectedElement
		{
			get
			{
				return this.selectedElement;
			}
			set
			{
				// Assigning the current element again does nothing, so its panel is not filled
				// again.
				if (this.selectedElement == value)
				{
					return;
				}
				if (this.selectedElement != null)
				{
					this.selectedElement.Selected = false;
				}
				this.selectedElement = value;
				if (this.selectedElement != null)
				{
					this.selectedElement.Selected = true;
				}
			}
		}
		public void SelectCorps()
		{
			this.SelectedElement = this.header;
		}
		/// <summary>
		/// Expects an element to be selected; it refreshes only that element.
		/// </summary>
		public void UpdateSelectedElement()
		{
			this.selectedElement.UpdateContent();
		}
		/// <summary>
		/// Stops at the first division block that finds and selects the brigade.
		/// </summary>
		public bool SelectBrigade(uint id)
		{
			for (int i = 0; i < this.divisionElementsCount; i++)
			{
				if (this.divisionElements[i].SelectBrigade(id))
				{
					return true;
				}
			}
			return false;
		}
		public bool SelectDivision(uint id)
		{
			for (int i = 0; i < this.divisionElementsCount; i++)
			{
				DivisionElement divisionElement = this.divisionElements[i];
				DivisionController division = divisionElement.Division;
				if (division != null && division.id == id)
				{
					MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = divisionElement;
					return true;
				}
			}
			return false;
		}
	}
}
