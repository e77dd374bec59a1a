/*
 * One icon in the horizontal units list. It shows a unit's kind, stars, selection and AI marker,
 * health and moraleProgress bars, and an animated marker while the unit has the Retreating or
 * Shutter flag or took damage. The Unit setter fills the static parts, Update refreshes the bars
 * every frame, and the hint text is built from the unit on demand. Clicking selects the unit
 * through the shared selection buffer, with Control toggling it within the current selection, and
 * a double click pans the camera to it.
 */
using System.Collections.Generic;
using GOAP;
using GOAP.AI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.General.ArmyOrder {
	public class UnitElement : MonoBehaviour, IPointerClickHandler, iMouseHint {
		private UnitModel unit;

		public Image kindImage;

		public Image hpProgress;

		public GameObject[] stars;

		public GameObject selectedObject;

		public Image moraleProgress;

		public Image underAttackImage;
		public Animator underAttack;

		public Image aiMarker;

		private int underAttackID;
		

		private void Awake() {
			// The parameter hash is cached once, so Update avoids a string lookup every frame.
			underAttackID = Animator.StringToHash("UnderAttack");
		}

		#region iMouseHint impl

		public RectTransform HintGO {
			get {
				MouseHint.TextHint textHint = BattleUIController.instance.mouseHint.textHint;
				textHint.UpdateHint(unit.GetHint(), unit.Side);
				return textHint.rectTransform;
			}
		}

		#endregion

		public UnitModel Unit {
			set {
				unit = value;
				// Surrendered units get the surrender sprite first. Next, cavalry whose melee
				// damage is below the shock threshold gets the carbine sprite. Every other unit
				// gets the normal one.
				kindImage.sprite = unit.State(EUnitState.Surrendered) ? unit.Sprites.surrenderContrl :
					unit is CavalryModel && unit.Weapon.meleeDamage < Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold ? unit.Sprites.carbineCavalry :
					unit.Sprites.normalContrl;

				int starsCount = unit.Stars;
				// Star i is shown when the unit has more than i stars. For example, with 2 stars
				// and 3 objects, indices 0 and 1 show and index 2 hides.
				for (int i = stars.Length - 1; i >= 0; i--) {
					stars[i].gameObject.SetActive(starsCount > i);
				}
				selectedObject.SetActive(GameInputController.instance.selectedUnits.Contains(unit.id));
				UpdateAiMarker();
			}
		}


		protected void Update() {
			// Each fill is the current value over the maximum; for example, 30 of 60 HP fills half
			// the bar. The moraleProgress bar is fed from ammunition cost values.
			hpProgress.fillAmount = unit.HP / unit.MaxHP;
			moraleProgress.fillAmount = unit.ammunitionCurrentCost / unit.ammunitionTotalCost;
			// Retreating or Shutter gives a white marker. Damage taken last frame gives a red one.
			if (unit.flags[(int)EUnitState.Retreating] || unit.flags[(int)EUnitState.Shutter]) {
				underAttackImage.color = Color.white;
				underAttack.SetBool(underAttackID, true);
			} else if (unit.lastFrameData.damage > 0) {
				underAttackImage.color = Color.red;
				underAttack.SetBool(underAttackID, true);
			} else {
				underAttack.SetBool(underAttackID, false);
			}
		}


		public void UpdateAiMarker() {
			// uint.MaxValue means the unit has no division, so no commander lookup is made.
			if (unit.DivisionId == uint.MaxValue) {
				aiMarker.gameObject.SetActive(false);
				return;
			}
			Commander commander = CommanderManager.instance.GetCommander(unit.DivisionId);
			if (commander == null) {
				aiMarker.gameObject.SetActive(false);
				return;
			}
			aiMarker.sprite = commander.Settings.sprites.playerIndication;
			aiMarker.gameObject.SetActive(true);
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				// Locked units can't be picked from the list.
				if (unit.Locked) {
					return;
				}
				List<UnitModel> models = GameInputController.instance.selectedUnitsTemp;
				models.Clear();
				// With Control held, the current selection is copied and this unit is toggled in
				// or out of it. Otherwise the selection becomes just this unit.
				if (IOUtil.IsControlDown) {
					models.AddRange(GameInputController.instance.selectedUnits);
					if (models.Contains(unit.id)) {
						models.Remove(unit);
					} else {
						models.Add(unit);
					}
				} else {
					models.Add(unit);
				}
				GameInputController.instance.ApplySelectionArray();
				if (eventData.clickCount > 1) {
					CameraController.instance.FocusAnimate(unit.PositionV2, 0.7f);
				}
			}
		}

		public void Destroy() {
			GameObject.Destroy(gameObject);
		}
	}
}
