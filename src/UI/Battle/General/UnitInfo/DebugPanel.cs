/*
 * Debug actions that act on the first unit in the input controller's selection: shutter,
 * surrender, killing its officer or its division officer, and dealing a hit. Every handler expects
 * at least one selected unit. Awake destroys the panel's own game object as soon as the object
 * wakes.
 */
using System.Diagnostics.CodeAnalysis;
using GOAP;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.General.UnitInfo {
	[UsedImplicitly]
	public class DebugPanel : MonoBehaviour {
		private void Awake() {
			Destroy(gameObject);
		}
		[UsedImplicitly]
		public void Shutter() {
			MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0].Shutter();
		}

		public void Surrender() {
			MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0].Surrender();
		}

		public void KillOfficer() {
			UnitModel unit = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0];
			UnitOfficer officer = unit.officer;
			// Does nothing when the unit has no officer or the officer is already dead or wounded.
			if (officer == null || officer.dead || officer.wounded) {
				return;
			}
			unit.KillOfficer();
		}

		public void KillDivisionOfficer() {
			UnitModel unit = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0];
			if (unit.Division != null) {
				unit.Division.KillOfficer(unit);
			}
		}
		public void TakeDamage() {
			UnitModel unit = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0];
			// Swaps the frame's damage for max(10% of MaxHP, 10), applies it, then restores the
			// saved value. For example, MaxHP 200 gives a hit of 20, and MaxHP 50 gives 10.
			float savedDamage = unit.currentFrameData.damage;
			unit.currentFrameData.damage = Mathf.Max(unit.MaxHP * 0.1f, 10);
			unit.ApplyDamage();
			unit.currentFrameData.damage = savedDamage;
		}
	}
}
