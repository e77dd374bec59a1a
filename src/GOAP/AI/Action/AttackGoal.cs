/*
 * Sends a goal's allies against its enemies: each tick it pairs allies with enemies they can reach
 * and chase, orders charges or chases for those pairs, and makes the remaining allies advance,
 * idle or fall back. Instances come from an object pool through Create. chaseProgress marks units
 * with an order from this action still pending, and the completion callbacks clear it.
 * moveProgress marks units sent toward the goal. Process returns 0 when a chase was possible or
 * any non-wavering ally without a pending order was handled. Otherwise it hands dt back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.AI.Action
{
	public class AttackGoal : GOAP.Action.BaseAction<AttackGoal>
	{
		private Goal goal;

		/// <summary>
		/// enemiesCounters is static and shared by every AttackGoal. IsPossibleToChase adds one
		/// zero entry per enemy and clears the map before returning. Because Dictionary.Add throws
		/// on a key that is already present, the map must be empty on entry and goal.enemies must
		/// not list an enemy twice.
		/// </summary>
		private static readonly Dictionary<UnitModel, int> enemiesCounters = new Dictionary<UnitModel, int>();

		/// <summary>
		/// The flag is true while a chase, charge or move-with-fire order from this action is
		/// pending for the unit.
		/// </summary>
		private readonly Dictionary<UnitModel, bool> chaseProgress = new Dictionary<UnitModel, bool>();

		/// <summary>
		/// The flag is set true when a unit is sent toward the goal and false when it is idled.
		/// IsPossibleToChase reads it to keep a chase flag alive for units still moving.
		/// </summary>
		private readonly Dictionary<UnitModel, bool> moveProgress = new Dictionary<UnitModel, bool>();

		/// <summary>
		/// Maps each ally to the enemy chosen for it. Process clears the map and IsPossibleToChase
		/// refills it every tick.
		/// </summary>
		private readonly Dictionary<UnitModel, UnitModel> targets = new Dictionary<UnitModel, UnitModel>();

		/// <summary>
		/// A pooled instance may still hold entries from earlier use, so all three per-unit maps
		/// are cleared before it is handed out.
		/// </summary>
		public static AttackGoal Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c)
		{
			AttackGoal attackGoal = ObjectsPool<AttackGoal>.Allocate();
			attackGoal.InitAction(p, c);
			attackGoal.goal = g;
			attackGoal.chaseProgress.Clear();
			attackGoal.moveProgress.Clear();
			attackGoal.targets.Clear();
			return attackGoal;
		}

		/// <summary>
		/// The five callbacks below are identical: each clears the unit's chase flag when its order
		/// finishes or is canceled, so the next Process can reassign that unit.
		/// </summary>
		private void OnRangeAttackCompleteDelegate1(UnitModel u, bool isCanceled)
		{
			chaseProgress[u] = false;
		}

		private void OnRangeAttackCompleteDelegate2(UnitModel u, bool isCanceled)
		{
			chaseProgress[u] = false;
		}

		private void OnRangeAttackCompleteDelegate3(UnitModel u, bool isCanceled)
		{
			chaseProgress[u] = false;
		}

		private void OnRangeAttackCompleteDelegate4(UnitModel u, bool isCanceled)
		{
			chaseProgress[u] = false;
		}

		private void OnRangeAttackCompleteDelegate5(UnitModel u, bool isCanceled)
		{
			chaseProgress[u] = false;
		}

        /// <summary>
        /// Fills targets with one enemy per ally and returns false only when there are no allies,
        /// or when no pair was made and no ally had a chase flag on entry. moveProgress is read
        /// only when chaseProgress is given.
        /// </summary>
        public static bool IsPossibleToChase(Goal goal, Dictionary<UnitModel, UnitModel> targets,
                    Dictionary<UnitModel, bool> chaseProgress = null, Dictionary<UnitModel, bool> moveProgress = null)
        {
            UnitModel[] allies = goal.allies;
            UnitModel[] enemies = goal.enemies;
            int alliesCount = goal.alliesCount;
            if (alliesCount == 0) return false;
            // The cap on allies per enemy is the ceiling of enemies divided by allies. For
            // example, 2 enemies and 5 allies give ceil(0.4) = 1, so each enemy can be picked once
            // and three allies stay unpaired.
            int num = Mathf.CeilToInt(goal.enemiesCount / (float)((alliesCount)));
            int num2 = goal.enemiesCount;
            for (int m = 0; m < num2; m++)
            {
                UnitModel key = enemies[m];
                enemiesCounters.Add(key, 0);
            }

            // num3 records whether any ally entered with a chase flag set, which keeps the result
            // true even when no new pair is made.
            bool num3 = false;
            alliesCount = goal.alliesCount;
            for (int j = 0; j < alliesCount; j++)
            {
                UnitModel unitModel = allies[j];
                if (chaseProgress != null)
                {
                    chaseProgress.TryGetValue(unitModel, out var value);
                    num3 |= value;
                    // An ally already chasing one of the goal's enemies counts toward that enemy's
                    // cap and keeps its order. Otherwise its flag is dropped unless it is in a
                    // move order, and it falls through to pick a new target.
                    if (value)
                    {
                        if (unitModel.Target != null && enemiesCounters.ContainsKey(unitModel.Target))
                        {
                            enemiesCounters[unitModel.Target]++;
                            continue;
                        }

                        if (!moveProgress.TryGetValue(unitModel, out var value2) || !value2)
                        {
                            chaseProgress[unitModel] = false;
                        }
                    }
                }

                float num4 = float.MaxValue;
                UnitModel unitModel2 = null;
                int num5 = 0;
                // Enemies that are invalid or not seen are skipped. A melee-only ally needs
                // UnitManager to approve the target. A ranged ally with units already in its melee
                // area rejects every enemy, since that test does not depend on the enemy.
                while (num5 < goal.enemiesCount)
                {
                    UnitModel unitModel3 = enemies[num5];
                    if (!unitModel3.IsValid)
                    {
                        ++num5;
                        continue;
                    }

                    if (!unitModel.CanSee(unitModel3))
                    {
                        ++num5;
                        continue;
                    }

                    if (unitModel.isMeleeOnly)
                    {
                        if (!UnitManager.instance.IsGoodAsMeleeTargetFor(unitModel, unitModel3))
                        {
                            ++num5;
                            continue;
                        }
                    }
                    else if (unitModel.HasUnitsInArea(ERange.InMeleeAttackArea, skipCaptive: true))
                    {
                        ++num5;
                        continue;
                    }

                    // The flag goes in as true and must come back false from TimeValue. A
                    // candidate also needs a lower time than the best so far, room under the cap,
                    // and no enemies on the path within a width of both units' rect heights added
                    // together.
                    bool isFarBeyondThreat = true;
                    float num6 = goal.aiCommander.TimeValue(unitModel, unitModel3.Position, ref isFarBeyondThreat);
                    bool num7 = num4 > num6;
                    bool num8 = enemiesCounters[unitModel3] < num;
                    bool flag = !isFarBeyondThreat;
                    bool flag2 = !UnitUtil.HasEnemiesOnPathToTarget(unitModel, unitModel3, false, unitModel.rect.size.y + unitModel3.rect.size.y);
                    bool flag3 = num7 && num8 && flag && flag2;
                    if (flag3)
                    {
                        // vector2 is the point on the line to the enemy that lies effectiveRange
                        // short of it. For example, an enemy 100 away with a range of 60 gives the
                        // point 40 along the line. The strength measured there must exceed
                        // chaseStrengthFactor for the enemy to be chosen.
                        Vector3 vector = unitModel3.Position - unitModel.Position;
                        Vector3 vector2 = unitModel.Position + vector.normalized * (vector.magnitude - unitModel.effectiveRange);
                        bool flag4 = UnitManager.instance.UnitToEnemiesStrength(unitModel, vector2) >
                                     goal.aiCommander.Settings.chaseStrengthFactor;
                        if (flag4)
                        {
                            num4 = num6;
                            unitModel2 = unitModel3;
                        }
                    }

                    ++num5;
                }

                if (unitModel2 != null)
                {
                    // Process clears targets before this call, so an existing key means the ally
                    // is listed more than once or the caller passed a filled map. The pair is
                    // overwritten, and the count of occurrences picks which error is logged.
                    if (targets.ContainsKey(unitModel))
                    {
                        targets[unitModel] = unitModel2;
                        int num9 = 0;
                        for (int k = 0; k < alliesCount; k++)
                        {
                            UnitModel unitModel4 = allies[k];
                            if (unitModel4 == unitModel)
                            {
                                num9++;
                            }
                        }

                        if (num9 > 1)
                        {
                            Debug.LogError("Huston we have a problem: " + unitModel + " was added to goal " + goal +
                                           " more then one time");
                        }
                        else
                        {
                            Debug.LogError(
                                "Huston we have a problem: " + unitModel + " wasn't added to goal " + goal +
                                " more then one time. But it is already in targets dictionary");
                        }
                    }
                    else
                    {
                        targets.Add(unitModel, unitModel2);
                    }

                    // Counting the pick keeps allies checked later under the per-enemy cap.
                    enemiesCounters[unitModel2]++;
                }
            }

            // The shared counters must be emptied here, or the next call's Add would throw on keys
            // already present.
            enemiesCounters.Clear();
            if (targets.Count == 0 && !num3)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// For each pair, skips an ally that is locked, below the commander's fight morale, at or
		/// below wavering, or under fire while its target is outside its response area. It also
		/// skips an ally with a pending order. Otherwise it charges when it can charge, or chases.
		/// A failed chase leaves the flag unset.
		/// </summary>
		private void ChaseEnemies()
		{
			foreach (KeyValuePair<UnitModel, UnitModel> target in targets)
			{
				UnitModel value = target.Value;
				UnitModel key = target.Key;
                if (key.Locked ||
                    key.morale < goal.aiCommander.Settings.alliesMoraleThresholdToFight ||
                    key.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering ||
                    key.HasUnitsInArea(ERange.InRangeAttackArea) && !key.InArea(value, ERange.InAttackResponseArea))
                {
                    continue;
                }

                chaseProgress.TryGetValue(key, out var value2);
				if (value2)
				{
					continue;
				}

                if (key.CanCharge(value))
                {
                    var chargeFinish = GOAP.Condition.ChargeFinish.Create(key, value);
                    // A charge whose finish condition already holds is released and skipped, so no
                    // order is issued for that pair.
                    if (chargeFinish.IsComplete())
                    {
                        chargeFinish.Release();
                        continue;
                    }

                    Planner.instance.AiCharge(key, value, OnRangeAttackCompleteDelegate1);
                }
                else if (!Planner.instance.AiChaseTarget(key, value, OnRangeAttackCompleteDelegate2))
                {
                    continue;
                }

                chaseProgress[key] = true;
            }
		}

		protected override float Process(float dt)
		{
			// Pairs are rebuilt from scratch each tick, so a target that has become unreachable is
			// dropped.
			targets.Clear();
			// While the goal unit is invalid or hidden from the enemy, no orders are given and dt
			// is returned unchanged.
			if (goal.goalObject is UnitModel unitModel)
			{
				if (!unitModel.IsValid || !unitModel.flags[(int)EUnitState.VisibleToEnemy])
				{
					return dt;
				}
			}

			if (IsPossibleToChase(goal, targets, chaseProgress, moveProgress))
			{
				ChaseEnemies();
				dt = 0f;
			}

			// Second pass: every non-wavering ally without a pending chase flag gets an order
			// here.
			UnitModel[] array = goal.allies;
			int num = goal.alliesCount;
			for (int i = 0; i < num; i++)
			{
				UnitModel unitModel2 = array[i];
				if (unitModel2.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering)
				{
					continue;
				}

				bool value;
				if (!chaseProgress.TryGetValue(unitModel2, out value) || !value)
				{
					bool value2;
					moveProgress.TryGetValue(unitModel2, out value2);
					// The vector to the goal is flattened to the ground. An ally standing exactly
					// on the goal is skipped without resetting dt.
					Vector3 vector = (goal.goalObject.Position - unitModel2.Position).SnapYToZero();
					float magnitude = vector.magnitude;
					if (magnitude <= 0f)
					{
						continue;
					}

                    // Enemies block the straight path within a corridor of half the unit's width.
                    // A blocked melee-only unit under threat falls back. Any other blocked unit is
                    // released from the goal for immediate re-planning and is either idled or
                    // advanced with fire.
                    if (UnitManager.instance.HasEnemiesOnPath(unitModel2, vector.normalized, magnitude,
						    unitModel2.rect.size.x * 0.5f, goal.goalObject as UnitModel))
					{
                        if (unitModel2.isMeleeOnly && unitModel2.HasUnitsInArea(ERange.InThreatArea))
                        {
                            Planner.instance.Fallback(unitModel2);
						}
						else
						{
							UnitAIData aiData = unitModel2.aiData;
							aiData.isUnitFreeFromGoal = true;
							aiData.timeToNextGoal = 0f;
							// With enemies already in range, only units that are neither Idle nor
							// in MeleeCombat are idled. Otherwise the unit advances with fire until
							// an enemy enters its range.
							if (unitModel2.HasUnitsInArea(ERange.InRangeAttackArea, skipCaptive: true))
							{
                                if (!unitModel2.flags[(int)EUnitState.Idle] && !unitModel2.flags[(int)EUnitState.MeleeCombat])
                                {
                                    moveProgress[unitModel2] = false;
									unitModel2.Idle();
								}
							}
							else
							{
								GOAP.Condition.EnemyEnterArea condition = GOAP.Condition.EnemyEnterArea.Create(unitModel2, ERange.InRangeAttackArea);
								Target.NavMeshPath navMeshPath = Target.NavMeshPath.Create(unitModel2, goal.goalObject.Position);
								Planner.instance.MoveToTargetWithFire(unitModel2, navMeshPath, OnRangeAttackCompleteDelegate3, condition);
								chaseProgress[unitModel2] = true;
								moveProgress[unitModel2] = true;
							}
						}
					}
					else if (unitModel2.isMeleeOnly)
					{
						unitModel2.Target = null;
                        UnitModel unitModel3 = UnitManager.instance.BestCandidateForMelee(unitModel2);
                        if (unitModel3 != null)
						{
							if (unitModel2.InArea(unitModel3, ERange.InChargeArea))
							{
								GOAP.Condition.ChargeFinish chargeFinish = GOAP.Condition.ChargeFinish.Create(unitModel2, unitModel3);
								if (!chargeFinish.IsComplete())
								{
									Planner.instance.AiCharge(unitModel2, unitModel3);
								}
								else
								{
									chargeFinish.Release();
									Target.Unit wherePrecondition = Target.Unit.Create(unitModel2, unitModel3);
									unitModel2.Target = unitModel3;
									GOAP.Condition.EnterAreaOrDeadOrBlocked enterAreaOrDeadOrBlocked = GOAP.Condition.EnterAreaOrDeadOrBlocked.Create(unitModel2, unitModel3, ERange.InMeleeAttackArea);
									Planner.instance.MoveToTarget(unitModel2, wherePrecondition, enterAreaOrDeadOrBlocked);
								}
							}
							else
							{
								GOAP.Condition.EnterAreaOrDeadOrBlocked condition = GOAP.Condition.EnterAreaOrDeadOrBlocked.Create(unitModel2, unitModel3, ERange.InChargeArea);
								Target.Unit wherePrecondition = Target.Unit.Create(unitModel2, unitModel3);
								unitModel2.Target = unitModel3;
								Planner.instance.MoveToTarget(unitModel2, wherePrecondition, condition);
							}
						}
						else if (!unitModel2.HasUnitsInRadius(unitModel2.threatRange * 1.1f, skipCaptive: true))
						{
							Target.NavMeshPath navMeshPath2 = Target.NavMeshPath.Create(unitModel2, goal.goalObject.Position);
							Planner.instance.MeleeMoveToTarget(unitModel2, navMeshPath2, OnRangeAttackCompleteDelegate4);
							chaseProgress[unitModel2] = true;
							moveProgress[unitModel2] = true;
						}
						else if (unitModel2.HasUnitsInArea(ERange.InThreatArea))
						{
							Planner.instance.Fallback(unitModel2);
						}
						else if (!unitModel2.flags[(int)EUnitState.Idle])
						{
							moveProgress[unitModel2] = false;
							unitModel2.Idle();
						}
					}
					else if (!unitModel2.flags[(int)EUnitState.Charging])
					{
						if (unitModel2.HasUnitsInArea(ERange.InRangeAttackArea, skipCaptive: true))
						{
							if (!unitModel2.flags[(int)EUnitState.Idle])
							{
								moveProgress[unitModel2] = false;
								unitModel2.Idle();
							}
						}
						else if (goal.goalObject.IsUnitInAIResponseArea(unitModel2))
						{
							if (!unitModel2.flags[(int)EUnitState.Idle])
							{
								moveProgress[unitModel2] = false;
								unitModel2.Idle();
							}
						}
						else
						{
							GOAP.Condition.EnemyEnterArea condition2 = GOAP.Condition.EnemyEnterArea.Create(unitModel2, ERange.InRangeAttackArea);
							Target.NavMeshPath navMeshPath3 = Target.NavMeshPath.Create(unitModel2, goal.goalObject.Position);
							Planner.instance.MoveToTargetWithFire(unitModel2, navMeshPath3, OnRangeAttackCompleteDelegate5, condition2);
							chaseProgress[unitModel2] = true;
							moveProgress[unitModel2] = true;
						}
					}

					// dt is reset for every ally handled here, even when no new order was issued.
					dt = 0f;
				}
			}

			return dt;
		}

		/// <summary>
		/// Allies that are not locked, falling back or charging and that still have a chase flag
		/// lose the flag, are marked as moving, and are idled before the base completion runs.
		/// </summary>
		protected override void OnComplete(bool isCanceled)
		{
			UnitModel[] array = goal.allies;
			int num = goal.alliesCount;
			if (num <= 0)
			{
				base.OnComplete(isCanceled);
				return;
			}

			for (int i = 0; i < num; i++)
			{
				UnitModel unitModel = array[i];
				if (unitModel.Locked || unitModel.State(EUnitState.Fallback) || unitModel.State(EUnitState.Charging))
				{
					continue;
				}

				bool value;
				if (!chaseProgress.TryGetValue(unitModel, out value) || !value)
				{
					continue;
				}

				chaseProgress[unitModel] = false;
				moveProgress[unitModel] = true;
				unitModel.Idle();
			}

			base.OnComplete(isCanceled);
		}
	}
}
