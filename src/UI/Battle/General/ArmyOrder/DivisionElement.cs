/*
 * A list entry for one division in the army order panel. Assigning Division sets the label,
 * refreshes the AI marker when the entry is active, and hides the entry if no valid unit belongs
 * to the division. A left click replaces the selection with the division's valid, unlocked units
 * and shows that division's AI actions. A double click also pans the camera to their average
 * position.
 */
using System.Collections.Generic;
using GOAP;
using GOAP.AI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.General.ArmyOrder {
	public class DivisionElement : MonoBehaviour, IPointerClickHandler {
		public Text numberText;
		public GameObject selectGO;

		public Image aiMarker;

		private DivisionController division;

		public DivisionController Division {
			get {
				return division;
			}
			set {
				division = value;

				numberText.text = division.NumberText;

				// While the entry is inactive, the marker refresh is left to OnEnable, which runs
				// it when the entry is shown.
				if (isActiveAndEnabled) {
					UpdateAiMarker();
				}
				UpdateVisibility();
			}
		}

		void OnEnable() {
			UpdateAiMarker();
		}

		public void UpdateAiMarker() {
			// The marker appears only when a commander is registered for this division's id, and
			// it uses that commander's player indication sprite.
			Commander commander = CommanderManager.instance.GetCommander(division.id);
			if (commander == null) {
				aiMarker.gameObject.SetActive(false);
				return;
			}
			aiMarker.sprite = commander.Settings.sprites.playerIndication;
			aiMarker.gameObject.SetActive(true);
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				UnitModel[] models = UnitManager.instance.units;
				int modelsCount = UnitManager.instance.unitsCount;
				// selectedUnitsTemp is a shared scratch list. It is cleared and filled here, then
				// handed over through ApplySelectionArray.
				List<UnitModel> models2 = GameInputController.instance.selectedUnitsTemp;
				models2.Clear();
				for (int i = 0; i < modelsCount; i++) {
					UnitModel model = models[i];
					if (model.Division != division ||
					    !model.IsValid ||
					    model.Locked) {
						continue;
					}
					models2.Add(model);
				}
				GameInputController.instance.ApplySelectionArray();
				BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.ShowAI(division.id);

				if (eventData.clickCount > 1) {
					Vector2 center = Vector2.zero;
					int count = models2.Count;
					if (count > 0) {
						for (int i = count - 1; i >= 0; i--) {
							center += models2[i].PositionV2;
                        }
						// This is the average of the positions. For example, units at (0,0) and
						// (4,2) give a focus point of (2,1).
						center /= models2.Count;
						CameraController.instance.FocusAnimate(center, 0.7f);
                    }
				}
			}
		}

		public void UpdateVisibility() {
			UnitModel[] models = UnitManager.instance.units;
			for (int j = UnitManager.instance.unitsCount, i = 0; i < j; i++) {
				UnitModel model = models[i];
				if (!model.IsValid) {
					continue;
				}
				if (model.Division == division) {
					gameObject.SetActive(true);
					return;
				}
			}
			gameObject.SetActive(false);
		}
	}
}
