/*
 * One division block in the corps content list. Setting Division rebuilds a pooled set of brigade
 * rows, sorts them by unit kind and updates the "new brigade" slot and the division header.
 * Brigades can be moved into the division by drag and drop. Drops that are not handled here bubble
 * up to the parent object. Selection of the division itself goes through its header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Camp2D.Army.CorpsContent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	public class DivisionElement : MonoBehaviour, IDropHandler, IEventSystemHandler, iSelectable, iSelectableElement
	{
		[SerializeField]
		private RectTransform brigadePrefab;
		[SerializeField]
		private UI.Camp2D.Army.CorpsContent.NewBrigade.RootController createBrigade;
		[SerializeField]
		private DivisionHeader header;
		/// <summary>
		/// Counts the leading entries of brigadeElements that are in use. Entries past it are
		/// pooled and hidden.
		/// </summary>
		private int brigadeElementsCount;
		private DivisionController division;
		private List<BrigadeElement> brigadeElements = new List<BrigadeElement>();
		public DivisionController Division
		{
			get
			{
				return this.division;
			}
			set
			{
				this.division = value;
				this.UpdateContent();
			}
		}
		public void OnDrop(PointerEventData eventData)
		{
			// A brigade is moved only when all four hold: this division exists, it has an officer,
			// it is below brigade capacity, and the brigade comes from another division. The moved
			// brigade has its skills reset, both divisions are redrawn and it is selected.
			if (this.division != null && this.division.officer != null)
			{
				BrigadeElement component = eventData.pointerDrag.GetComponent<BrigadeElement>();
				if (component != null)
				{
					int count = this.division.units.Count;
					ArmyCapacity armyCapacity = PlayerController.instance.ArmyCapacity;
					if (count < armyCapacity.brigades)
					{
						DivisionElement componentInParent = component.GetComponentInParent<DivisionElement>();
						BrigadeModelInitData brigade = component.Brigade;
						uint iD = brigade.ID;
						DivisionController division = componentInParent.Division;
						if (division.id != this.division.id)
						{
							UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
							MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = null;
							division.units.Remove(iD);
							this.division.units.Add(iD);
							brigade.UpdateSkills(null);
							componentInParent.UpdateContent();
							this.UpdateContent();
							this.SelectBrigade(iD);
							return;
						}
					}
				}
			}
			// Unhandled drops go to the parent object's drop handler.
			ExecuteEvents.Execute<IDropHandler>(base.transform.parent.gameObject, eventData, ExecuteEvents.dropHandler);
		}
		private BrigadeElement AddBrigadeElement()
		{
			RectTransform component = UnityEngine.Object.Instantiate<RectTransform>(this.brigadePrefab);
			component.SetParent(this.brigadePrefab.parent, false);
			BrigadeElement component2 = component.GetComponent<BrigadeElement>();
			this.brigadeElements.Add(component2);
			// The "new brigade" slot is moved to the end again, so it stays after every added row.
			this.createBrigade.transform.SetAsLastSibling();
			return component2;
		}
		public bool SelectBrigade(uint id)
		{
			// Only the rows in use are searched, so hidden pooled rows never match.
			for (int i = 0; i < this.brigadeElementsCount; i++)
			{
				BrigadeElement brigadeElement = this.brigadeElements[i];
				if (brigadeElement.Brigade.ID == id)
				{
					MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = brigadeElement;
					return true;
				}
			}
			return false;
		}
		public bool Selected
		{
			get
			{
				return this.header.Selected;
			}
			set
			{
				this.header.Selected = value;
			}
		}
		/// <summary>
		/// Rows are reused in order and new ones are instantiated only when the pool runs out. IDs
		/// that PlayerController cannot resolve get no row.
		/// </summary>
		public void UpdateContent()
		{
			int num;
			if (this.division != null)
			{
				num = this.division.units.Count;
			}
			else
			{
				num = 0;
			}
			this.brigadeElementsCount = 0;
			for (int i = 0; i < num; i++)
			{
				uint id = this.division.units[i];
				if (PlayerController.instance.GetBrigade(id) != null)
				{
					BrigadeElement brigadeElement;
					if (this.brigadeElementsCount < this.brigadeElements.Count)
					{
						brigadeElement = this.brigadeElements[this.brigadeElementsCount];
					}
					else
					{
						brigadeElement = this.AddBrigadeElement();
					}
					brigadeElement.Init(id);
					this.brigadeElementsCount++;
				}
			}
			// Leftover pooled rows are hidden, not destroyed.
			for (int j = this.brigadeElementsCount; j < this.brigadeElements.Count; j++)
			{
				this.brigadeElements[j].gameObject.SetActive(false);
			}
			int siblingIndex = 0;
			// Rows are ordered by kind, from Infantry up to just before MaxSize, keeping list
			// order within a kind. Example: infantry A, cavalry B, infantry C gives sibling order
			// A, C, B.
			for (EUnitKind eUnitKind = EUnitKind.Infantry; eUnitKind != EUnitKind.MaxSize; eUnitKind++)
			{
				for (int k = 0; k < this.brigadeElementsCount; k++)
				{
					BrigadeElement brigadeElement2 = this.brigadeElements[k];
					if (brigadeElement2.Brigade.Kind == eUnitKind)
					{
						brigadeElement2.transform.SetSiblingIndex(siblingIndex++);
					}
				}
			}
			// The slot is shown only for an existing division, with no multi-day controller and
			// below the maximum brigade capacity. It is locked when the current capacity is
			// reached or there is no officer. num counts every unit ID, including those that got
			// no row.
			bool flag = this.division != null && MultiDayController.instance == null && num < PlayerController.instance.MaxArmyCapacity.brigades;
			if (flag)
			{
				this.createBrigade.Locked = (num >= PlayerController.instance.ArmyCapacity.brigades || this.division.officer == null);
			}
			this.createBrigade.gameObject.SetActive(flag);
			// A selected slot that is now hidden or locked is deselected, so its panel closes.
			if (this.createBrigade.Selected && (!flag || this.createBrigade.Locked))
			{
				MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = null;
			}
			this.header.Division = this.division;
		}
	}
}
