/*
 * Shows a corps name and, on left click, replaces the selection with the corps unit and every
 * valid, unlocked unit in the corps' divisions. The new selection is built in
 * GameInputController's temporary list and then applied. A double click also moves the camera to
 * those units' average position.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.General.ArmyOrder
{
	public class CorpsHeader : MonoBehaviour, IPointerClickHandler, iSelectable
	{
		[SerializeField] private Text corpsName;
		[SerializeField] private GameObject selectGO;

		private CorpsController corps;

		public CorpsController Corps
		{
			get { return corps; }
			set {
				corps = value;
				corpsName.text = corps.CorpsName;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				// A corps unit that exists but is invalid or locked cancels the whole click. If no
				// corps unit exists, it is simply left out of the selection.
				UnitModel unit = UnitManager.instance.GetUnit(corps.id);
				if (unit != null)
				{
					if (!unit.IsValid || unit.Locked)
						return;
				}

				List<UnitModel> newSelection = GameInputController.instance.selectedUnitsTemp;
				newSelection.Clear();
				if (unit != null)
					newSelection.Add(unit);

				UnitModel[] units = UnitManager.instance.units;
				int unitsCount = UnitManager.instance.unitsCount;

				int divisionsCount = corps.divisions.Count;
				Vector2 focusPoint = Vector2.zero;
				int focusPointListSize = 0;
				// Every unit is scanned once per division, so the cost grows with the number of
				// divisions times the number of units.
				for (int j = 0; j < divisionsCount; j++)
				{
					for (int i = 0; i < unitsCount; i++)
					{
						UnitModel u = units[i];
						if (!u.IsValid || u.Locked || !corps.divisions[j].Contains(u.DivisionId))
							continue;

						newSelection.Add(u);
						focusPointListSize++;
						focusPoint += u.PositionV2;
					}
				}

				GameInputController.instance.ApplySelectionArray();

				// The camera focuses on the mean position: units at (0,0) and (4,2) give (2,1).
				if (eventData.clickCount > 1 && focusPointListSize > 0)
					CameraController.instance.FocusAnimate(focusPoint / focusPointListSize, 0.7f);
			}
		}

		public bool Selected
		{
			get { return selectGO.activeSelf; }
			set {
				// SetActive is skipped when the value does not change.
				if (selectGO.activeSelf == value)
					return;

				selectGO.SetActive(value);
			}
		}
	}
}
