/*
 * Keeps the army order panel in step with the player's corps and the current selection. Changes
 * only set dirty flags: selection events from GameInputController set one, and MarkDirty from
 * callers sets the other. LateUpdate then rebuilds at most once per frame, and a content rebuild
 * also recomputes the selection, so it clears both flags. Corps elements are pooled and reused by
 * index, surplus ones are hidden, and the units list is refreshed after either kind of update.
 * Destroy unsubscribes the selection handler.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

namespace UI.Battle.General.ArmyOrder {
	public class RootController : MonoBehaviour {
		[SerializeField]
		private RectTransform corpsElementPrefab;

		[SerializeField]
		private UnitsList unitsList;

		private int corpsCount;

		private readonly List<CorpsElement> corpsElements = new List<CorpsElement>();


		private readonly List<uint> selectedDivisions = new List<uint>();

		/// <summary>
		/// Both flags start true, so the first LateUpdate builds the full content.
		/// </summary>
		private bool isContentDirty = true;

		private bool isSelectionDirty = true;

		private void Start() {
			GameInputController.instance.OnSelectionChanged += OnSelectionChanged;
		}

		private void LateUpdate() {
			if (isContentDirty) {
				UpdateContent();
				unitsList.UpdateContent();
				isContentDirty = false;
				isSelectionDirty = false;
			} else if (isSelectionDirty) {
				UpdateSelection();
				unitsList.UpdateContent();
				isSelectionDirty = false;
			}
		}

		private void OnSelectionChanged(List<UnitModel> selectedUnits) {
			isSelectionDirty = true;
		}
		
		public void MarkDirty() {
			isContentDirty = true;
		}

		public void UpdateAiMarker() {
			// Only the first corpsCount elements are live; the rest are hidden pool entries.
			for (int i = corpsCount - 1; i >= 0; i--) {
				corpsElements[i].UpdateAiMarker();
			}
			unitsList.UpdateAiMarker();
		}

		private void UpdateContent() {
			List<CorpsController> corpsList = ArmyOrderController.instance.PlayerCorps;
			corpsCount = 0;
			// For example, with 5 pooled elements and 3 corps, elements 0–2 get the corps and
			// elements 3–4 are deactivated by the loop below.
			while (corpsCount < corpsList.Count) {
				CorpsElement element;
				if (corpsCount < corpsElements.Count) {
					element = corpsElements[corpsCount];
				} else {
					element = AddCorpsElement();
				}
				element.Corps = corpsList[corpsCount];
				corpsCount++;
			}
			for (int i = corpsCount; i < corpsElements.Count; i++) {
				corpsElements[i].gameObject.SetActive(false);
			}
			UpdateSelection();
		}

		private void UpdateSelection() {
			selectedDivisions.Clear();
			List<UnitModel> selectedUnits = GameInputController.instance.selectedUnits;
			for (int i = selectedUnits.Count - 1; i >= 0; i--) {
				UnitModel unit = selectedUnits[i];
				// Selecting a general marks every division of its corps. Any other unit marks only
				// its own division, and uint.MaxValue means the unit has no division.
				if (unit.kind == EUnitKind.General) {
					CorpsController corps = ArmyOrderController.instance.GetCorps(unit.side, unit.id);
					if (corps == null) {
						continue;
					}
					for (int j = corps.divisions.Count, k = 0; k < j; k++) {
						DivisionController division = corps.divisions[k];
						// This check keeps the list free of duplicates when several selected units
						// share a division.
						if (selectedDivisions.Contains(division.id)) {
							continue;
						}
						selectedDivisions.Add(division.id);
					}
					continue;
				}
				uint divisionId = unit.DivisionId;
				if (divisionId == uint.MaxValue ||
				    selectedDivisions.Contains(divisionId)) {
					continue;
				}
				selectedDivisions.Add(divisionId);
			}
			for (int i = corpsCount - 1; i >= 0; i--) {
				corpsElements[i].UpdateSelection(selectedDivisions);
			}
		}

		private CorpsElement AddCorpsElement() {
			RectTransform prefab = Instantiate(corpsElementPrefab);
			// Clones go under the prefab's own parent and keep their local layout values, because
			// worldPositionStays is false.
			prefab.SetParent(corpsElementPrefab.parent, false);
			CorpsElement element = prefab.GetComponent<CorpsElement>();
			corpsElements.Add(element);
			return element;
		}

		public void Destroy() {
			GameInputController.instance.OnSelectionChanged -= OnSelectionChanged;
			unitsList.Destroy();
		}
	}
}
