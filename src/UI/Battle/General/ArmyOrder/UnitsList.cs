/*
 * Builds the scrolling list of unit icons for the army order panel. UpdateContent gathers every
 * unit flagged for display and places them in command order: for each player corps, first the
 * corps' own unit, then each division's unit followed by that division's units. Any units not
 * reached through the hierarchy come last. Icon objects are pooled and reused by index, surplus
 * ones are hidden, and the whole list hides when empty. Finally it scrolls so the mean position of
 * the selected icons sits near the viewport centre.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.ArmyOrder {
	internal class UnitsList : MonoBehaviour {
		[SerializeField]
		private RectTransform unitElementPrefab;

		[SerializeField]
		private ScrollRect scroll;

		private readonly List<UnitElement> unitElements = new List<UnitElement>();

		/// <summary>
		/// Scratch list of units still waiting for an icon. Entries are removed as they are placed,
		/// and the list is cleared after each rebuild.
		/// </summary>
		private readonly List<UnitModel> units = new List<UnitModel>(60);

		
		/// <summary>
		/// Sum of the indices of selected icons; together with selectedElementsCount it gives their
		/// mean index for scrolling.
		/// </summary>
		private int selectedElementsIndexSum;
		private int selectedElementsCount;
		private int unitElementsCount;

		private void FillUnitsList() {
			UnitModel[] models = UnitManager.instance.units;
			for (int j = UnitManager.instance.unitsCount, i = 0; i < j; i++) {
				UnitModel model = models[i];
				if (!model.DisplayInUnitsList) {
					continue;
				}
				units.Add(model);
			}
		}

		private void TryAddUnit(uint id) {
			// The unit is looked up by id. An id that is absent, or whose unit was already placed,
			// is skipped.
			int index = units.IndexOf(id);
			if (index < 0) {
				return;
			}
			AddUnit(units[index]);
			// Removing the placed unit keeps it out of the leftover pass.
			units.RemoveAt(index);
		}

		private void AddUnit(UnitModel unit) {
			UnitElement unitElement;
			if (unitElementsCount < unitElements.Count) {
				unitElement = unitElements[unitElementsCount];
			} else {
				unitElement = AddUnitElement();
			}
			unitElement.Unit = unit;
			unitElement.gameObject.SetActive(true);
			if (unit.Selected) {
				// The index is recorded before the count advances, so it is the slot this unit
				// just took.
				selectedElementsIndexSum += unitElementsCount;
				selectedElementsCount++;
			}
			unitElementsCount++;
		}

		internal void UpdateContent() {
			FillUnitsList();

			selectedElementsIndexSum = 0;
			selectedElementsCount = 0;
			unitElementsCount = 0;
			List<CorpsController> corpsList = ArmyOrderController.instance.PlayerCorps;
			for (int i = corpsList.Count, j = 0; j < i; j++) {
				CorpsController corps = corpsList[j];
				TryAddUnit(corps.id);
				List<DivisionController> divisions = corps.divisions;
				for (int k = divisions.Count, l = 0; l < k; l++) {
					DivisionController division = divisions[l];
					TryAddUnit(division.id);
					List<uint> divisionUnits = division.units;
					for (int m = division.units.Count, n = 0; n < m; n++) {
						TryAddUnit(divisionUnits[n]);
					}
				}
			}
			for (int i = units.Count, j = 0; j < i; j++) {
				AddUnit(units[j]);
			}
			units.Clear();

			// The whole list hides when no unit was placed.
			gameObject.SetActive(unitElementsCount > 0);
			for (int i = unitElementsCount; i < unitElements.Count; i++) {
				unitElements[i].gameObject.SetActive(false);
			}

			Scroll();
		}

		private void Scroll() {
			if (selectedElementsCount <= 0) {
				return;
			}

			RectTransform content = scroll.content;
			float width = content.rect.width;
			RectTransform viewport = scroll.viewport;
			float boundsWidth = viewport.rect.width;
			float diff = width - boundsWidth;
			// Content that fits inside the viewport needs no scrolling.
			if (diff <= 0f) {
				return;
			}
			float centerOffset = boundsWidth * 0.5f;
			// Example: with content 1000 wide, viewport 400 and 10 icons, one selected at index 5
			// gives offset 500, centre 200 and diff 600, so the position is (500-200)/600 = 0.5.
			float offset = width * selectedElementsIndexSum / selectedElementsCount / unitElementsCount;
			scroll.horizontalNormalizedPosition = Mathf.Clamp01((offset - centerOffset) / diff);
		}

		public void UpdateAiMarker() {
			for (int i = 0; i < unitElementsCount; i++) {
				unitElements[i].UpdateAiMarker();
			}
		}

		private UnitElement AddUnitElement() {
			RectTransform prefab = Instantiate(unitElementPrefab);
			prefab.SetParent(unitElementPrefab.parent, false);
			UnitElement element = prefab.GetComponent<UnitElement>();
			unitElements.Add(element);
			return element;
		}

		public void Destroy() {
			// This destroys every pooled icon, hidden ones included.
			for (int i = unitElements.Count - 1; i >= 0; i--) {
				unitElements[i].Destroy();
			}
			unitElements.Clear();
		}
	}
}
