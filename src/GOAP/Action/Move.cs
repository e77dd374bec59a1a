/*
 * Drives a pooled unit move along an ITarget path each frame. Create sets up the action and marks
 * the unit as moving. Process picks run or walk, chooses a formation, computes speed, advances the
 * path, charges stamina and turns the unit. OnCompleteInternal restores Idle, limbering and Line
 * formation and releases the path. Process returns leftover time only when the path ends while the
 * unit faces that way and continuesMove is off; otherwise it spends the whole frame.
 */
using GOAP.Target;
using GOAP.Precondition;
using GOAP.Condition;
using UnityEngine;
using GOAP;

namespace GOAP.Action {
	public class Move : BaseAction<Move> {
		ITarget path;

		EMovementMode startMovementMode;
		EMovementMode movementMode;
		bool movementModeChangedByUser;

		bool limberingState;
		bool limberingStateChanged;

		/// <summary>
		/// Cosine of the flip threshold angle, precomputed in Create. A turn whose cosine is below
		/// this counts as sharp enough to flip.
		/// </summary>
		float flippingThresholdCos;

		bool continuesMove = false;
		EFormation formation;

		/// <summary>
		/// Time of the last flip. Create sets it one timeout in the past, so the first flip can
		/// happen right away.
		/// </summary>
		float flippingTime = 0.0f;

		bool restoreIdle;

		public static Move Create(
			UnitModel u,
			ITarget p,
			OnActionCompleteDelegate d = null,
			ICondition c = null,
			IPrecondition pc = null,
			bool continuesMove = false,
			EMovementMode movementMode = EMovementMode.Default,
			EFormation formation = EFormation.Default
		) {
			Move action = ObjectsPool<Move>.Allocate();
			action.InitAction (pc, c, u, true);
			// flags[(int)EUnitState.Idle] is taken over by this action and cleared. The unit goes back to Idle on
			// completion only if it was set.
			action.restoreIdle = u.flags [0];
			u.flags [0] = false;
			action.onActionComplete += d;
			action.path = p;
			// Stored so Process can tell when the unit's movement mode changes while the action
			// runs. The first difference marks the mode as chosen by the user.
			action.startMovementMode = u.movementMode;
			action.movementMode = movementMode;
			action.movementModeChangedByUser = false;
			action.limberingState = u.enableLimbering;
			action.limberingStateChanged = false;
			action.flippingThresholdCos = Mathf.Cos (MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.flippingThreshold * Mathf.Deg2Rad);
			action.continuesMove = continuesMove;
			action.formation = formation;
			action.flippingTime = RuntimeVars.time - MonoBehaviourSingleton<UnitPreference>.instance.flipTimeoutThreshold;
			u.isInMove = true;
			u.passedDist = 0.0f;
			// The melee start direction is set to the reverse of the path's start direction only
			// outside melee, retreat, shutter, wavering fallback and fallback. It is also set only
			// when the path gives a nonzero start direction.
			if ( u.flags[(int)EUnitState.MeleeCombat] || u.flags[(int)EUnitState.Retreating] || u.flags[(int)EUnitState.Shutter] || u.flags[(int)EUnitState.WaveringFallback] || u.flags[(int)EUnitState.Fallback] ) { 
			} else if (p.StartDirection.sqrMagnitude > 0) {
				u.meleeStartDirection = -p.StartDirection;
			}
			return action;
		}

		/// <summary>
		/// Base rotation speed in degrees per second plus the skill bonus, scaled by the road
		/// column modifier when the unit is in RoadColumn.
		/// </summary>
		float RotationSpeed {
			get {
				float maxDegreesToSecond = unit.entProps.rotationSpeedDegrees + unit.skillData.rotationSpeed;
				switch (unit.formation ) {
				case EFormation.RoadColumn:
					maxDegreesToSecond *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.roadColumnRotationSpeedModifier;
					break;
				}
				return maxDegreesToSecond;
			}
		}

		/// <summary>
		/// Only one mode modifier applies, in the order flags[(int)EUnitState.Retreating], flags[(int)EUnitState.Charging], flags[(int)EUnitState.Skirmish], flags[(int)EUnitState.Fallback],
		/// running. The group cap is applied before slope, terrain and fatigue, so those can still
		/// push speed below the cap.
		/// </summary>
		float UpdateSpeed(float dt, bool isRunning) {
			float slopeSpeedModifier = SlopeSpeedModifier(dt);
			float terrainModifier = unit.currentTerrainModifier.speed;

			// A zero modifier from either source is read as no effect, so a zero from slope or
			// terrain does not by itself stop the unit.
			if (slopeSpeedModifier == 0) {
				slopeSpeedModifier = 1;
			}
			if (terrainModifier == 0) {
				terrainModifier = 1;
			}

			float speed = unit.BaseSpeed;

			if ( unit.formation == EFormation.RoadColumn ) {
				speed *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.roadColumnSpeedModifier;
			}

			if ( unit.flags[(int)EUnitState.Retreating]) {
				speed *= unit.kind != EUnitKind.Artillery || unit.State(EUnitState.Shutter) ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.retreatSpeedModifier : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.retreatSpeedArtilleryModifier;
			} else if (unit.flags[(int)EUnitState.Charging]) {
				speed *= unit.entProps.chargeSpeedModifier;
			} else if (unit.flags[(int)EUnitState.Skirmish]) {
				speed *= unit.kind != EUnitKind.Artillery ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.skirmishSpeedModifier : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.skirmishSpeedArtilleryModifier;
			} else if (unit.flags[(int)EUnitState.Fallback]) {
				speed *= unit.kind != EUnitKind.Artillery ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fallBackSpeedModifier : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fallBackSpeedArtilleryModifier;
			} else if (isRunning) {
				speed *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.runSpeedModifier;
			}

			// Example: base 10 with a running modifier of 1.5 gives 15. A group cap of 12 lowers
			// it to 12, and a slope modifier of 0.5 then gives 6.
			if (unit.maxGroupSpeed > 0 && speed > unit.maxGroupSpeed) {
				speed = unit.maxGroupSpeed;
			}

			speed *= slopeSpeedModifier * terrainModifier * unit.fatigueModifier.Modifiers.speed;

			if (unit.HasUnitsInArea(ERange.InMeleeAttackArea, false, true)) {
				speed*=MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeSpeedPenaltyFriend;
			}
			// The enemy melee penalty is skipped under flags[(int)EUnitState.Fallback] or flags[(int)EUnitState.Retreating]. The friendly one
			// always applies.
			if (unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true) && !unit.flags[(int)EUnitState.Fallback] && !unit.flags[(int)EUnitState.Retreating] ) {
				speed*=MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeSpeedPenaltyEnemy;
			}

			return speed;
		}

		/// <summary>
		/// Looks ahead along the unit's facing by one step of unit.maxSpeed, which Process assigns
		/// only after UpdateSpeed returns, so it is last frame's speed. The terrain heights at both
		/// points are compared. Example: a 0.5 rise over a 5 step gives slopeK 0.1. A height change
		/// of 0.001 or less, or a zero step, leaves the modifier at 1.
		/// </summary>
		float SlopeSpeedModifier(float dt) {
			float slopeSpeedModifier=1.0f;
			var curPos=unit.position;
			float offsetLen=unit.maxSpeed*dt;
			if ( offsetLen < 0 ) {
				offsetLen = -offsetLen;
			}
			float distLen = offsetLen;
			var curYOnTerrain=TerrainController.instance.GetHeight(curPos.x,curPos.z);
			var dir=unit.dir;
			var testX=unit.position.x+offsetLen*dir.x;
			var testZ=unit.position.z+offsetLen*dir.z;
			var testYOnTerrain=TerrainController.instance.GetHeight(testX,testZ);
			var yDiffOnTerrain=testYOnTerrain-curYOnTerrain;
			if ( distLen > 0.0f && yDiffOnTerrain*yDiffOnTerrain > 1e-6 ) {
				float slopeK = yDiffOnTerrain / distLen;
				slopeSpeedModifier= MonoBehaviourSingleton<TerrainModifiersManager>.instance.SlopeSpeedModifier(slopeK);
			}
			return slopeSpeedModifier;
		}

		protected override float Process(float dt) {
			// While limbering or dismounting the unit does not move, and the whole frame is spent.
			if ( unit.IsLimbering || unit.IsDismounting ) {
				return 0.0f;
			}

			// Any change of enableLimbering made outside this action is latched. The flag stays
			// set for the rest of the action.
			if (limberingState != unit.enableLimbering) {
				limberingStateChanged = true;
				limberingState = unit.enableLimbering;
			}

			float distance=path.Distance;
			float startDist=path.StartDistance;

			var isRunning = false;

			if (unit is ArtilleryModel) {
				// For artillery, a latched limbering change blocks auto-limbering when the player
				// controls the unit or it is in melee or fallback. Otherwise, a path longer than
				// the attack distance by more than limberingSwitchDistance makes the gun run. A
				// gun not yet limbered starts limbering and spends this frame.
				if(limberingStateChanged && ( !unit.IsUnderAIControl || unit.flags[(int)EUnitState.MeleeCombat] || unit.flags[(int)EUnitState.Fallback]) ) {
				} else if (!unit.flags[(int)EUnitState.Retreating] && !unit.flags[(int)EUnitState.Shutter] && !unit.flags[(int)EUnitState.Fallback] && distance - unit.moveDistToAttack > MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.limberingSwitchDistance) {
					isRunning = true;
					if ( !unit.flags[(int)EUnitState.Limbered] && !unit.flags[(int)EUnitState.Limbering] ) {
						limberingState=unit.IsLimbering=true;
						return 0.0f;
					}
				}
				if ( unit.flags[(int)EUnitState.Limbered] ) {
					isRunning=true;
				}
			} else switch (movementMode) {
				case EMovementMode.Run:
					isRunning = true;
					break;
				case EMovementMode.Walk:
					break;
				// In Default mode, fallback walks. Once the unit's mode has changed during the
				// move, that mode is followed. Otherwise units that can run do so on long paths
				// until the remaining distance falls to runStateRestoreThreshold.
				default:
					/* Default */
					if ( unit.flags[(int)EUnitState.Fallback] ) {
					} else if (movementModeChangedByUser) {
						isRunning = unit.movementMode == EMovementMode.Run;
					} else if (startMovementMode != unit.movementMode) {
						movementModeChangedByUser = true;
						isRunning = unit.movementMode == EMovementMode.Run;
					} else if (
						unit.abilProps.run
						&& unit.entProps.runDistanceThreshold > 0
						&& startDist > unit.entProps.runDistanceThreshold
						&& distance > unit.entProps.runStateRestoreThreshold
					) {
						isRunning = true;
					} else {
						isRunning = unit.movementMode == EMovementMode.Run;
					}
					break;
			}

			if (!unit.flags[(int)EUnitState.Unmerging]) {
				// Surrendered units are always put in road column; otherwise the path may force a
				// formation.
				var formationState = unit.flags[(int)EUnitState.Surrendered] ? EFormation.RoadColumn : path.ForcedFormation;

				if (formationState == EFormation.Default) {
					if (formation == EFormation.Default) {
						if (!unit.flags[(int)EUnitState.Fallback] && !unit.flags[(int)EUnitState.Charging] && unit.abilProps.roadColumn) {
							var threshold = 1.0f;
							if (unit.IsUnderAIControl) {
								if (unit.kind != EUnitKind.Artillery) {
									threshold = unit.aiData.commander.Settings.autoColumnToLineCommonThreshold;
								} else {
									threshold = unit.aiData.commander.Settings.autoColumnToLineArtilleryThreshold;
								}
							}
							// On AI units these distances are scaled by commander thresholds.
							// Example: auto switch 100, restore 30 and threshold 1, with a start
							// of 150 and 50 left, give road column unless enemies are within
							// effective range plus 30. With 30 or less left, the unit switches to
							// Line.
							if (startDist > unit.entProps.roadColumnAutoSwitchDistance * threshold && distance > unit.entProps.formationRestoreDistance * threshold) {
								formationState = (!MonoBehaviourSingleton<UnitManager>.instance.HasEnemiesInRadius(unit, unit.effectiveRange + unit.entProps.formationRestoreDistance * threshold)
									? EFormation.RoadColumn
									: EFormation.Line);
							}
							else {
								formationState = EFormation.Line;
							}
						}
					} else {
						formationState = formation;
					}
				}

				if (formationState != EFormation.Default) {
					unit.Formation = formationState;
				}
			}

			unit.maxSpeed=UpdateSpeed(dt, isRunning);
			float offsetLen=unit.maxSpeed*dt;

			float distLen=offsetLen;
			Vector3 dir=unit.dir;

			float nextDt=0.0f;
			bool pathDirty=true;

			// Advance moves along the path by up to distLen and updates dir. On return, distLen
			// holds the part of the step the path could not use, which becomes distToFly.
			var testPos=path.Advance(ref distLen,ref dir);
			if ( dir.y*dir.y > 0.0f ) {
				Debug.LogError(unit+" Y direction from target: "+path);
			}
			if ( dir.magnitude <= 0.0f ) {
				Debug.LogError(unit+" Zero direction: "+path);
			}
			var willBeInBounds=TerrainController.instance.InGameFieldBounds(testPos);
			var inBounds=unit.InBounds;
			if ( !unit.State(EUnitState.CanCrossBorder) && willBeInBounds != inBounds ) {
				Debug.LogError("Unit is going to cross the border. Target="+path);
			}

			unit.passedDist = startDist-path.Distance;

			var distToFly=distLen; // ref parameter
			var cosToTargetDir=dir.x*unit.dir.x+dir.z*unit.dir.z;
			if ( distToFly > 0.0f ) {
				// 0.9999 is about 0.8°. Leftover time is returned only when the unit already faces
				// the final direction, or when flags[(int)EUnitState.Oblique] is set. Example: step 2, leftover 0.5 and
				// dt 0.1 give 0.025.
				if ( cosToTargetDir > 0.9999f || unit.flags[(int)EUnitState.Oblique] ) {
					if (!continuesMove) {
						nextDt = dt * (distToFly / offsetLen);
						pathDirty = false;
					}
				} else {
					unit.flags[(int)EUnitState.TurnOnPlace] = true;
				}
				// Stamina grows only by the distance actually travelled, scaled by the penalty, by
				// the progress curve at the current stamina and by experience.
				unit.currentData.stamina += (offsetLen - distToFly) / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.movePerStamina * unit.entProps.staminaPenalty * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(unit.currentData.stamina) * (1 + unit.SkillData.experience);
			} else {
				unit.currentData.stamina += offsetLen / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.movePerStamina * unit.entProps.staminaPenalty * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(unit.currentData.stamina) * (1 + unit.SkillData.experience);
			}

			unit.Position = testPos.ConvertPos(13.0f);

			if (!unit.flags[(int)EUnitState.Oblique]) {
				if (pathDirty) {
					// A sharp turn flips the unit instead of rotating it, at most once per
					// flipTimeoutThreshold seconds. Artillery is excluded from flipping.
					if ( cosToTargetDir < flippingThresholdCos && RuntimeVars.time - flippingTime >= MonoBehaviourSingleton<UnitPreference>.instance.flipTimeoutThreshold && unit.kind != EUnitKind.Artillery ) {
						flippingTime = RuntimeVars.time;
						unit.FlipDirection();
					}

					Quaternion targetRotation=Quaternion.LookRotation(dir);
					float rotationSpeed = RotationSpeed;

					if (isRunning) {
						rotationSpeed *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.runRotationSpeedModifier;
					}

					// Rotation is limited to dt times the rotation speed in degrees, so large
					// turns take several frames. Direction is then synced from the transform.
					unit.transform.rotation = Quaternion.RotateTowards(unit.transform.rotation, targetRotation, dt * rotationSpeed);
					unit.Direction = unit.transform.forward;
				}
			}

			// Running takes precedence, so flags[(int)EUnitState.Walking] is set only when walking on a path that is not
			// finished.
			if (isRunning) {
				unit.flags[(int)EUnitState.Running] = true;
			} else if (pathDirty) {
				unit.flags[(int)EUnitState.Walking] = true;
			}

			return nextDt;
		}

		public override void Cancel() {
			// Passes true so an artillery unit keeps its limbering state when the move is
			// cancelled.
			OnCompleteInternal(true);
		}

		protected override void OnComplete(bool isCanceled) {
			OnCompleteInternal(false);
		}

		/// <summary>
		/// Clears isInMove, resets the formation to Line unless the unit surrendered, and releases
		/// the path. The null check makes a second call skip the release.
		/// </summary>
		void OnCompleteInternal(bool isCanceled)
		{
			// Only restores Idle if flags[(int)EUnitState.Idle] was set when the action was created.
			if (restoreIdle) {
				unit.SetState (EUnitState.Idle, true);
			}

			bool cancelStateChange = isCanceled;
			unit.isInMove = false;

			if (unit.kind == EUnitKind.Artillery) {
				if (unit.flags[(int)EUnitState.Limbered] || unit.flags[(int)EUnitState.Limbering]) {
					if (!cancelStateChange) {
						unit.IsLimbering = false;
					}
				}
			}

			if (!unit.flags[(int)EUnitState.Surrendered]) {
				unit.Formation = EFormation.Line;
			}

			if (path != null) {
				path.Release();
				path = null;
			}

			base.OnComplete (isCanceled);
		}

		public override void Release() {
			// Cancels the unit's point move before the action returns to the pool.
			BattleController.instance.Actions.PointMoveCancel(unit);
			base.Release ();
		}
	}
}
