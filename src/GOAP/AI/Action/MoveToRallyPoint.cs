/*
 * Each tick, moves the goal's allies as a line toward the goal object. Units with an open move
 * order are skipped. Units that cannot advance are tried for a fallback. The rest get
 * MoveToTargetWithFire orders carrying a sideways offset that keeps their spacing across the line
 * of advance. The stop condition depends on moveToAttackRange, on unit kind and on whether the
 * goal is a unit. moveProgress and unitsToMoveCount track open orders, OnMoveComplete closes them,
 * and Process returns 0 while any are open.
 */
using System.Collections.Generic;
using GOAP.Condition;
using GOAP.Precondition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.AI.Action
{
	/// <summary>
	/// Move formation line to rally point with rotation
	/// </summary>
	public class MoveToRallyPoint : GOAP.Action.BaseAction<MoveToRallyPoint>
	{
		private Goal goal;

		private int unitsToMoveCount;

		/// <summary>
		/// When moveToAttackRange is false, non-artillery units are moved to leave the safe area
		/// and may fall back first. Create does not use dist or tryToUseFormationLine.
		/// </summary>
		private bool moveToAttackRange;

		private readonly Dictionary<UnitModel, bool> moveProgress = new Dictionary<UnitModel, bool>();

		public static MoveToRallyPoint Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c, float dist, bool inAttackRange, bool tryToUseFormationLine = false)
		{
			MoveToRallyPoint obj = ObjectsPool<MoveToRallyPoint>.Allocate();
			obj.InitAction(p, c);
			obj.goal = g;
			obj.moveToAttackRange = inAttackRange;
			obj.unitsToMoveCount = 0;
			return obj;
		}

		/// <summary>
		/// Returns false for a unit that is locked, falling back, charging or already in the
		/// response area. For a unit goal it also requires the goal unit to be valid, visible to
		/// the enemy and on the other side, and the mover to be outside its attack response area.
		/// </summary>
		public static bool IsUnitCanMove(UnitModel unit, IObjectAI aiObject)
		{
            UnitModel unitModel = aiObject as UnitModel;
            if (unit.Locked || unit.State(EUnitState.Fallback) || unit.State(EUnitState.Charging) ||
                aiObject.IsUnitInAIResponseArea(unit))
            {
                return false;
            }

            if (unitModel != null)
            {
                return unitModel.IsValid && unitModel.flags[(int) EUnitState.VisibleToEnemy] &&
                       unit.side != unitModel.side && !unit.InArea(unitModel, ERange.InAttackResponseArea);
            }

            return true;
        }

		private void OnMoveComplete(UnitModel u, bool isCanceled)
		{
			moveProgress[u] = false;
			unitsToMoveCount--;
		}

		private void RunCommand()
		{
            var obj = goal.goalObject;
			UnitModel[] allies = goal.allies;
			int alliesCount = goal.alliesCount;
			Vector3 vector = Vector3.zero;
            for (int i = 0; i < alliesCount; i++)
			{
				vector += allies[i].Position;
			}

			vector /= goal.alliesCount;
			Vector3 position = obj.Position;
			// vector2 is the unit direction on the ground from the allies' centroid to the goal.
			// vector3 is that direction turned 90 degrees, the lateral axis of the line. b is the
			// centroid on the ground.
			Vector2 vector2 = new Vector2(position.x - vector.x, position.z - vector.z).normalized;
			Vector2 vector3 = new Vector2(0f - vector2.y, vector2.x);
			Vector2 b = new Vector2(vector.x, vector.z);
            float enemiesDistanceThreshold = goal.aiCommander.Settings.enemiesDistanceThreshold;
            for (int j = 0; j < alliesCount; j++)
			{
				UnitModel unitModel = allies[j];
				bool value;
				if (moveProgress.TryGetValue(unitModel, out value) && value)
				{
					continue;
				}

                if (!IsUnitCanMove(unitModel, obj))
                {
                    TryToFallback(unitModel);
                    continue;
                }

                Vector3 position2 = unitModel.Position;
				// The lateral offset is the unit's position relative to the centroid, projected
				// onto vector3. For example, advancing along +x makes vector3 (0,1), so a unit at
				// centroid + (3,4) gets the offset (0,4).
				Vector2 vector4 = vector3 * Vector2.Dot(vector3, new Vector2(position2.x, position2.z) - b);
				Vector2 vector5 = new Vector2(position.x - position2.x, position.z - position2.z);
				// The offset is kept only when the unit's own heading to the goal is within about
				// 45.6 degrees of the group direction (dot product of at least 0.7); otherwise the
				// unit moves with no offset.
				float num = Vector2.Dot(vector5.normalized, vector2);
				Vector2 vector6 = ((!(num < 0.7f)) ? vector4 : Vector2.zero);
                UnitModel unitModel2 = obj as UnitModel;
				// A manualFallbackTime still in the future means TryToFallback fired recently.
				// Until then the unit gets no move order and only retries the fallback when not
				// moving to attack range.
				if (unitModel.aiData.manualFallbackTime >= RuntimeVars.time)
				{
					if (!moveToAttackRange && unitModel.kind != EUnitKind.Artillery)
					{
						TryToFallback(unitModel);
					}
				}
				else
				{
					ICondition condition;
					// Conditions: a non-attack move ends on leaving the safe area; cavalry moving
					// to attack range stays within the safe area; others stop when the goal unit
					// is dead, blocked or surrendered, or on entering an attack area or sector.
					if (!moveToAttackRange && unitModel.kind != EUnitKind.Artillery)
					{
						if (TryToFallback(unitModel))
						{
							continue;
						}

                        condition = ExitSafeArea.Create(unitModel, unitModel2);
					}
					else if (unitModel.kind == EUnitKind.Cavalry)
					{
						condition = StayInSafeArea.Create(unitModel, enemiesDistanceThreshold);
					}
					else if (unitModel2 != null)
					{
                        condition = EnemyIsDeadOrBlockedOrSurrendered.Create(unitModel, unitModel2);
					}
					else
					{
						condition = EnterAttackAreaOrSector.Create(unitModel);
					}

					if (!condition.IsComplete())
					{
						ITarget target;
						if (unitModel2 != null)
						{
                            // The arrival tolerance is three quarters of the unit's effective
                            // range, so a range of 200 gives 150.
                            var alliesAccuracy = unitModel.effectiveRange * 0.75f;
                            target = Unit.Create(unitModel, unitModel2, alliesAccuracy, vector6);
						}
						else
						{
							target = Unit.Create(unitModel, obj.Position.ConvertPos(), Vector2.zero, 0f, vector6);
						}
						
						// The unit is marked before the order is issued, so later ticks skip it
						// until OnMoveComplete clears the mark.
						moveProgress[unitModel] = true;
						unitsToMoveCount++;
                        Planner.instance.MoveToTargetWithFire(unitModel, target, OnMoveComplete, condition, UnitsCollisionWithFire.Create(unitModel));
					}
					else
					{
						// A condition that is already met is released and no order is issued.
						condition.Release();
					}
				}
			}
		}

		protected override float Process(float dt)
		{
			RunCommand();
			if (unitsToMoveCount == 0)
			{
				return dt;
			}

			return 0f;
		}

		/// <summary>
		/// Only non-artillery units can fall back. When the relative enemy-to-ally strength at the
		/// unit exceeds the commander's threshold, the unit is ordered to fall back,
		/// manualFallbackTime is pushed ahead by delayAfterManualFallback, and the method returns
		/// true.
		/// </summary>
		private bool TryToFallback(UnitModel u)
		{
			if (u.kind != EUnitKind.Artillery)
			{
                var relativeEnemyToAllyStrength = u.aiData.commander.RelativeEnemyToAllyStrength(u, u.Position);
				if (relativeEnemyToAllyStrength > u.aiData.commander.Settings.enemiesStrengthFactorForFallBackMovement)
				{
					u.aiData.manualFallbackTime = RuntimeVars.time + u.aiData.commander.Settings.delayAfterManualFallback;
                    Planner.instance.Fallback(u, false);
                    return true;
                }
			}

			return false;
		}
	}
}
