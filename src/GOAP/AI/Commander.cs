/*
 * Runs one side's AI. It keeps fixed-capacity lists of allied units, enemy units, objectives and
 * boost points, builds one Goal per targeted object, scores each goal from enemy strength, ally
 * travel time and altitude, and hands the chosen goals to CommanderPlanner. Update drives each
 * step: it refreshes the objective-point multipliers, recomputes priorities on a timer with
 * UpdatePriority, which fills goalsToHandle, then calls RunGoals to assign allies, pick a
 * resolution per goal and manage stalled units and placeholders. Allies and goals are linked both
 * ways, through goal.allies and unit.aiData.assignedGoal, and the removal and cancel methods keep
 * both links and the swap-removed arrays consistent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GOAP.Target;
using MapPoint;
using UnityEngine;

namespace GOAP.AI
{
	public class Commander
	{
		/// <summary>
		/// Fixed capacity of the unit, objective, boost point, scratch and goalsToHandle arrays;
		/// only goals is ever resized, in CreateGoalForObjective.
		/// </summary>
		private const int ContainerSize = 256;
		private const float DefaultPriority = 0f;
		/// <summary>
		/// UpdatePriority redraws the fog-of-war strength error only when the hidden enemy strength
		/// has moved by more than this since the last draw; otherwise it reuses the stored error
		/// unchanged.
		/// </summary>
		private const float StrengthDifferenceToRegenerateValues = 1000f;
		private readonly UnitModel[] allies = new UnitModel[ContainerSize];
		/// <summary>
		/// Scratch list for FillGoalWithBestFitAllies: it holds a goal's previous allies so that
		/// those not chosen again can have their assignedGoal cleared.
		/// </summary>
		private readonly UnitModel[] alliesToCleanUp = new UnitModel[ContainerSize];
		private int alliesCount;
		private int alliesToCleanUpCount;
		private readonly UnitModel[] enemies = new UnitModel[ContainerSize];
		private int enemiesCount;
		private readonly IObjectAI[] objectives = new IObjectAI[ContainerSize];
		private int objectivesCount;
		private readonly BoostPoint[] boostPoints = new BoostPoint[ContainerSize];
		private int boostPointsCount;
		/// <summary>
		/// Multipliers applied to several settings in UpdatePriority; UpdateOPData refreshes them
		/// on every Update and sets them all to 1 unless this side holds a low share of victory
		/// points.
		/// </summary>
		private ObjectivePointsData opData;
		/// <summary>
		/// One goal per target object, found by a linear search on goalObject; removals swap the
		/// last entry into the gap, so the order is not stable.
		/// </summary>
		private Goal[] goals = new Goal[ContainerSize];
		private int goalsCount;
		/// <summary>
		/// Goals whose priority was positive in the last priority pass; Update rebuilds it on each
		/// pass and RunGoals sorts it by priority, highest first.
		/// </summary>
		private readonly Goal[] goalsToHandle = new Goal[ContainerSize];
		private int goalsToHandleCount;
		/// <summary>
		/// uint.MaxValue means no restriction; any other value makes AddUnit accept only own-side
		/// units whose DivisionId or CorpsId equals it.
		/// </summary>
		public readonly uint rootId;
		public readonly ESide side;
		/// <summary>
		/// Game time of the next priority recomputation; Update advances it by
		/// settings.priorityUpdatePeriod.
		/// </summary>
		private float nextUpdateTime;
		private readonly GoalsByPriorityComparerDesc goalsByPriorityComparerDesc = new GoalsByPriorityComparerDesc();
		private AISettings settings;
		/// <summary>
		/// Static scratch for the four corners of the swept path in RayCast, so every commander
		/// overwrites the same points on each call.
		/// </summary>
		private static readonly Vector2[] raycastPoints = new Vector2[4];

		/// <summary>
		/// Registers with the objects tracker and starts from the default AI settings; the rootId
		/// default of uint.MaxValue leaves the scope unrestricted.
		/// </summary>
		internal Commander(ESide side, uint rootId = uint.MaxValue)
		{
			LevelManager.objectsTracker.AddTrackedObject(this);
			this.side = side;
			this.rootId = rootId;
			this.settings = Config.gameSettings.ai.defaultAI;
		}
		/// <summary>
		/// Each loop always removes index 0, because the removal methods move the last element into
		/// the freed slot; a loop ends only if each call lowers its count.
		/// </summary>
		internal void Destroy()
		{
			while (this.alliesCount > 0)
			{
				this.RemoveUnit(this.allies[0]);
			}
			while (this.enemiesCount > 0)
			{
				this.RemoveUnit(this.enemies[0]);
			}
			while (this.objectivesCount > 0)
			{
				this.RemoveObjective(this.objectives[0]);
			}
			// Goals are cancelled only after every unit and objective has been removed.
			this.CleanupGoals();
		}


		/// <summary>
		/// Assigning the same instance does nothing. On the player's side, a division-scoped
		/// commander refreshes the AI marker of every unit in that division, scanning all units in
		/// UnitManager and not just allies; on other sides every ally recomputes its unmerge rect
		/// scale.
		/// </summary>
		public AISettings Settings
		{
			get { return this.settings; }
			set
			{
				if (this.settings == value)
				{
					return;
				}

				this.settings = value;

				if (this.side == RuntimeVars.playerSide && this.rootId != UInt32.MaxValue)
				{
					var units = UnitManager.instance.units;

					for (Int32 i = 0, j = UnitManager.instance.unitsCount; i < j; i++)
					{
						UnitModel unit = units[i];
						if (unit.DivisionId == this.rootId)
							unit.UpdateAiMarker();
					}
				}

				if (this.side != RuntimeVars.playerSide)
				{
					for (Int32 i = 0; i < this.alliesCount; i++)
					{
						this.allies[i].UpdateUnmergeRectScale();
					}
				}
			}
		}

		/// <summary>
		/// Own-side units join allies only if the AI can control them and they fall within the
		/// rootId scope; a unit of any other side is appended to enemies. Generals, supply units
		/// and surrendered units still get aiData and a marker but are not placed in allies, so
		/// this commander never gives them goals.
		/// </summary>
		internal void AddUnit(UnitModel unit)
		{
			if (unit.side == this.side)
			{
				if (!unit.CanBeControlledByAi)
				{
					return;
				}
				if (this.rootId != UInt32.MaxValue && this.rootId != unit.DivisionId && this.rootId != unit.CorpsId)
				{
					return;
				}
				// A unit that already has aiData gets its marker refreshed if it holds a frontline
				// or attack objective. A player-side unit stops here and keeps its current data,
				// while any other unit logs an error and is taken over.
				if (unit.aiData != null)
				{
					if (unit.aiData.defenseFrontline != null || unit.aiData.attackObjective != null)
					{
						unit.UpdateAiMarker();
					}
					if (unit.side == RuntimeVars.playerSide)
						return;
					UnityEngine.Debug.LogError("Unit already have commander: " + unit + " / mission: " + BattleLogic.instance.missionManager.CurrentMission.gameObject.name);
				}
				// The new UnitAIData replaces any earlier one, along with its cached goal times
				// and assigned goal.
				unit.aiData = new UnitAIData(this, unit.ToString());

				if( unit.kind != EUnitKind.General && unit.kind != EUnitKind.Supply && !unit.State(EUnitState.Surrendered) ) {
					// Duplicates are found by id; a repeated add logs and returns before
					// appending, after aiData has already been replaced above.
					for (int i = 0; i < this.alliesCount; i++)
					{
						if( this.allies[i].id == unit.id ) {
							UnityEngine.Debug.LogError(unit+" is Added more than once(1) / mission: "+BattleLogic.instance.missionManager.CurrentMission.gameObject.name);
							return;
						}
					}
					this.allies[this.alliesCount++] = unit;
				}
				unit.UpdateAiMarker();
				return;

			}


			// For enemies the duplicate check only logs, and the append below runs in every case.
			for (int i = 0; i < this.enemiesCount; i++)
			{
				if( this.enemies[i] == unit ) {
					UnityEngine.Debug.LogError(unit+" is Added more than once(2) / mission: "+BattleLogic.instance.missionManager.CurrentMission.gameObject.name);
				}
			}
			this.enemies[this.enemiesCount++] = unit;
		}

		/// <summary>
		/// Returns true only when removing an ally leaves this commander with no allies and the
		/// unit is on the player's side; removing an enemy always returns false.
		/// </summary>
		internal Boolean RemoveUnit(UnitModel unit)
		{
			if (unit.side == this.side)
			{
				// Allies that belong to another commander, or are not under AI control, are left
				// untouched and false is returned.
				if (!unit.IsUnderAIControl || ReferenceEquals(unit.aiData.commander, this) == false)
				{
					return false;
				}

				for (Int32 i = 0; i < this.alliesCount; i++)
				{
					// The unit's goals are cancelled while its aiData is still set, then the last
					// ally moves into slot i and the freed tail slot is nulled.
					if (this.allies[i].id == unit.id)
					{
						this.CancelGoalsForAlly(unit);
						if (i != --this.alliesCount)
						{
							this.allies[i] = this.allies[this.alliesCount];
						}

						this.allies[this.alliesCount] = null;
						break;
					}
				}

				if (unit.InBounds)
					unit.CancelActions();

				UnitModel[] allUnits = UnitManager.instance.units;

				// The shared frontline is hidden only when no other unit in UnitManager still
				// points at it; in every case this unit's link to it is cleared.
				if (unit.aiData.defenseFrontline != null)
				{
					var defenseRemaind = true;

					for (Int32 i = 0; i < UnitManager.instance.unitsCount; i++)
					{
						UnitModel otherUnit = allUnits[i];
						if (otherUnit.id != unit.id && otherUnit.aiData != null &&
						    otherUnit.aiData.defenseFrontline == unit.aiData.defenseFrontline)
						{
							defenseRemaind = false;
							break;
						}
					}
					if (defenseRemaind)
					{
						unit.aiData.defenseFrontline.HideLine();
					}

					unit.aiData.defenseFrontline = null;
				}

				// The attack objective is removed from its commander and destroyed only when no
				// other unit shares it; this unit's link is always cleared.
				if (unit.aiData.attackObjective != null)
				{
					var attackRemaind = true;

					for (Int32 i = 0; i < UnitManager.instance.unitsCount; i++)
					{
						UnitModel otherUnit = allUnits[i];
						if (otherUnit.id != unit.id && otherUnit.aiData != null &&
						    otherUnit.aiData.attackObjective == unit.aiData.attackObjective)
						{
							attackRemaind = false;
							break;
						}
					}

					if (attackRemaind)
					{
						unit.aiData.commander.RemoveObjective(unit.aiData.attackObjective.ObjectivePoint);
						unit.aiData.attackObjective.Destroy();
					}
					unit.aiData.attackObjective = null;
				}

				unit.aiData = null;
				unit.UpdateAiMarker();

				return ((this.alliesCount == 0) && (unit.side == RuntimeVars.playerSide));
			}


			// Every goal that counted this enemy drops it, and the goal whose target is this enemy
			// unit is cancelled as well.
			for (Int32 i = 0; i < this.enemiesCount; i++)
			{
				if (this.enemies[i].id == unit.id)
				{
					this.CancelGoalsForEnemy(unit);

					//Enemy unit can appear on some objective so there is possibility that goal should also be cancelled
					this.CancelGoalsForObjective(unit);

					if (i != --this.enemiesCount)
					{
						this.enemies[i] = this.enemies[this.enemiesCount];
					}

					this.enemies[this.enemiesCount] = null;
					break;
				}
			}

			return false;
		}

		/// <summary>
		/// There is no duplicate or capacity check; the goal for the objective is created later, by
		/// UpdatePriority.
		/// </summary>
		internal void AddObjective(IObjectAI objectivePoint)
		{
			this.objectives[this.objectivesCount++] = objectivePoint;
		}

		/// <summary>
		/// The objective's goal is cancelled first, then the objective is swap-removed from the
		/// list; an objective not in the list only has its goal cancelled.
		/// </summary>
		public void RemoveObjective(IObjectAI objectivePoint)
		{
			this.CancelGoalsForObjective(objectivePoint);

			for (Int32 i = 0; i < this.objectivesCount; i++)
			{
				if (this.objectives[i] == objectivePoint)
				{
					if (i != --this.objectivesCount)
					{
						this.objectives[i] = this.objectives[this.objectivesCount];
					}
					break;
				}
			}
		}

		public void AddBoostPoint(BoostPoint boostPoint)
		{
			this.boostPoints[this.boostPointsCount++] = boostPoint;
		}

		/// <summary>
		/// Same order as RemoveObjective: the goal for the boost point is cancelled first, then the
		/// point is swap-removed.
		/// </summary>
		public void RemoveBoostPoint(BoostPoint boostPoint)
		{
			this.CancelGoalsForObjective(boostPoint);

			for (Int32 i = 0; i < this.boostPointsCount; i++)
			{
				if (this.boostPoints[i] == boostPoint)
				{
					if (i != --this.boostPointsCount)
					{
						this.boostPoints[i] = this.boostPoints[this.boostPointsCount];
					}
					break;
				}
			}
		}

		/// <summary>
		/// Refreshes every ally's currentGoalTime for this goal through the cached TimeValue, then
		/// makes goal.sortedByTimeAllies ascending by that time. The list is copied from allies
		/// only when its count differs, so a list of the same length keeps its last order and is
		/// re-sorted only if that order is no longer ascending.
		/// </summary>
		private void SortAlliesRelativeToGoalTime(Goal goal)
		{
			for (Int32 i = 0; i < this.alliesCount; i++)
			{
				// intersectEnemies starts true so that TimeValue runs the enemy scan.
				Boolean intersectEnemies = true;
				UnitModel unit = this.allies[i];

				unit.aiData.currentGoalTime = this.TimeValue(unit, goal, ref intersectEnemies);
			}

			if (goal.sortedByTimeAlliesCount != this.alliesCount)
			{
				Array.Copy(this.allies, goal.sortedByTimeAllies, this.alliesCount);
				goal.sortedByTimeAlliesCount = this.alliesCount;
			}

			Boolean isGoalSorted = true;
			for (Int32 i = 1; i < this.alliesCount; i++)
			{
				if (goal.sortedByTimeAllies[i - 1].aiData.currentGoalTime > goal.sortedByTimeAllies[i].aiData.currentGoalTime)
				{
					isGoalSorted = false;
					break;
				}
			}
			if (!isGoalSorted)
			{
				UnitSortHelper.Sort(goal);
			}
		}

		/// <summary>
		/// Setting currentGoalTime to -1 makes FillGoalWithBestFitAllies call TimeValue again. The
		/// goal-change cooldown counts down and is clamped at 0, and it is cleared when no goal is
		/// assigned; for example 0.3 minus a dt of 0.5 gives -0.2, which becomes 0.
		/// </summary>
		private void CleanUpAlliesTimes(Single dt)
		{
			for (Int32 i = 0; i < this.alliesCount; i++)
			{
				UnitAIData unitData = this.allies[i].aiData;

				unitData.currentGoalTime = -1f;
				unitData.timeToNextGoal -= dt;
				if (unitData.timeToNextGoal < 0 || unitData.assignedGoal == null)
				{
					unitData.timeToNextGoal = 0;
				}
			}
		}

		/// <summary>
		/// Scores the goal for target, creating it if absent, as priority = award / risk. It
		/// collects the enemies near the target, adds a fog-of-war estimate for those not visible,
		/// and measures how fast and how strongly allies could respond. Goals with positive
		/// priority are queued in goalsToHandle; a goal that drops to zero after being queued
		/// before releases its allies.
		/// </summary>
		private void UpdatePriority(IObjectAI target)
		{
			// Each settings value is scaled by its opData multiplier where one exists; with every
			// multiplier at 1 the raw settings are used.
			Single aiObjectiveAssaultAmountMinGoalAward = this.settings.minGoalAwardToExecute*this.opData.aiObjectiveAssaultAmountMinGoalAward;
			Single enemiesDistanceThreshold = this.settings.enemiesDistanceThreshold;
			Single distanceFactor = this.settings.distanceFactor*this.opData.aiObjectiveAssaultAmount;
			Single retreatDistanceFactor = this.settings.retreatDistanceFactor;
			Single relativeStrenghtFactor = this.settings.relativeStrenghtFactor*this.opData.aiObjectiveAssaultAmountRelativeStrength;
			Single riskFactor = this.settings.riskFactor*this.opData.aiObjectiveAssaultAmountRiskFactor;
			Single basePriorityFactor = this.settings.basePriorityFactor;
			Single altitudeFactor = this.settings.altitudeFactor*this.opData.aiObjectiveAssaultAmountAltitudeFactor;
			Single fowLowErrorThresholdFactor = this.settings.fowLowErrorThresholdFactor;
			Single fowHighErrorThresholdFactor = this.settings.fowHighErrorThresholdFactor;

			Goal goal = this.GetGoalForObjective(target, true);

			Vector3 goalPos = target.Position;
			Single enemiesCheckDistSqr = enemiesDistanceThreshold*enemiesDistanceThreshold;
			Single responseAreaRadiusSqr;

			goal.averageEnemiesAltitude = 0;
			goal.enemiesStrength = 0;
			goal.enemiesCount = 0;

			Single allEenemyStrength = 0;

			// Unit goals use enemiesDistanceThreshold as the response radius. Objectives and boost
			// points use the target's ResponseAreaRadius times the assault distance multiplier, so
			// a radius of 100 with a multiplier of 1.5 gives 150, compared squared as 22500. Any
			// other goal type gets 0, so no enemy is counted.
			switch (goal.type)
			{
				case EGoalType.Unit:
					responseAreaRadiusSqr = enemiesCheckDistSqr;
					break;

				case EGoalType.Objective:
				case EGoalType.BoostPoint:
					responseAreaRadiusSqr = target.ResponseAreaRadius*this.opData.aiObjectiveAssaultAmountDistance;
					responseAreaRadiusSqr *= responseAreaRadiusSqr;
					break;

                default:
                    responseAreaRadiusSqr = 0;
                    break;
            }

			// Retreating or Shutter units are skipped, and distance uses only x and z.
			for (Int32 i = 0; i < this.enemiesCount; i++)
			{
				UnitModel unit = this.enemies[i];
				if (unit.flags[(int)EUnitState.Retreating] || unit.flags[(int)EUnitState.Shutter])
				{
					continue;
				}

				Single dx = goalPos.x - unit.Position.x;
				Single dz = goalPos.z - unit.Position.z;
				Single sqrDist = dx*dx + dz*dz;
				if( sqrDist >= responseAreaRadiusSqr ) {
					continue;
				}

				Single strength = unit.Strength;
				allEenemyStrength += strength;

				Single altitude = unit.altitude;

				// Only enemies with VisibleToEnemy set add their strength and altitude directly. The
				// strength of the rest enters through the error term below.
				if (unit.flags[(int)EUnitState.VisibleToEnemy])
				{
					goal.enemiesStrength += strength;
					goal.averageEnemiesAltitude += altitude;
				}

				// goal.enemiesCount was reset above, so the list is rebuilt from scratch; every
				// enemy inside the radius is recorded, visible or not.
				goal.enemies[goal.enemiesCount++] = unit;
			}

			// Hidden strength gets an error term only when some enemies are not visible. For
			// example, all enemies total 1600 and visible ones 100, so the difference is 1500; if
			// the stored difference is 0, the gap of 1500 exceeds 1000 and the error is
			// regenerated. With random off and factors 0.5 and 1.5, the error is 1.0 × 1500, so
			// enemiesStrength becomes 1600.
			if( goal.enemiesCount > 0 ) {
				Single strengthDifference = allEenemyStrength - goal.enemiesStrength;
				if( strengthDifference > 0f ) {
					Single absDifference = goal.prevVisibleEnemyStrengthDifference - strengthDifference;
					absDifference = ( absDifference >= 0f ? absDifference : -absDifference );
					Boolean regenerate = absDifference > StrengthDifferenceToRegenerateValues;
					if( regenerate ) {
						goal.prevVisibleEnemyStrengthDifference = strengthDifference;
						goal.prevEnemyStrengthError = ( PlayerPreferences.instance.enableRandom == false
							? ( fowLowErrorThresholdFactor + fowHighErrorThresholdFactor )*0.5f
							: RandomHelper.Range( fowLowErrorThresholdFactor, fowHighErrorThresholdFactor )
						)*strengthDifference;
					}

					goal.enemiesStrength += goal.prevEnemyStrengthError;
				}

				// Divides the altitude sum of visible enemies by the count of all recorded
				// enemies.
				goal.averageEnemiesAltitude /= goal.enemiesCount;
            }

			goal.averageAlliesAltitude = 0;
			goal.alliesStrength = 0;
			goal.averageAlliesTime = 0;
			// Ally times must be refreshed and sorted before the fill, which reads
			// sortedByTimeAllies. This fill only measures: with addUnitToGoal false it sets
			// alliesStrength, averageAlliesTime and availableReinforcement without changing any
			// assignment.
			this.SortAlliesRelativeToGoalTime(goal);
			this.FillGoalWithBestFitAllies(goal, true, false, false);

			Single averageAlliesTime = goal.averageAlliesTime;

			// Chasing a retreating unit scales the time by retreatDistanceFactor.
			Boolean inDefenseMode = (goal.type == EGoalType.Unit && ((UnitModel) goal.goalObject).flags[(int)EUnitState.Retreating]);

			Single risk;
			Single award;

			// Example with enemiesStrength 200, a strength factor of 1 and alliesStrength 400:
			// 201/401 ≈ 0.5. With avgTimeNorm 1, zero altitude and riskFactor 1, risk = 0.5·1·2·1
			// + 1 = 2.
			Single relativeStrength = (1f + goal.enemiesStrength*relativeStrenghtFactor)/(1f + goal.alliesStrength);

			Single avgTimeNorm = averageAlliesTime*(inDefenseMode ? retreatDistanceFactor : 1f)/distanceFactor;
			Single avgEnemyAltitudeNorm = goal.averageEnemiesAltitude/altitudeFactor;

			risk = (relativeStrength*(1f + avgEnemyAltitudeNorm)*(1 + avgTimeNorm))*riskFactor + 1f;
			// Award falls off as exp(-t²) of the normalised time, e.g. Priority 10 and base factor
			// 1 at t = 1 give 3.68, so priority is 3.68/2 = 1.84; at t = 2 the multiplier is only
			// about 0.018.
			award = target.Priority*basePriorityFactor*(Single) Math.Exp(-avgTimeNorm*avgTimeNorm);

			goal.risk = risk;
			goal.award = award;
			goal.averageAlliesTime = averageAlliesTime;
			goal.priority = award/risk;

			Boolean inSight = true;
			if (goal.type == EGoalType.Unit)
			{
				inSight = ((UnitModel) goal.goalObject).flags[(int)EUnitState.VisibleToEnemy];
			}

			// Priority is forced to zero for an own-side target with no enemy strength, for an
			// award below the minimum, and for a unit target without VisibleToEnemy.
			if ((goal.enemiesStrength <= 0f && this.side == goal.goalObject.Side) ||
			    goal.award < aiObjectiveAssaultAmountMinGoalAward || !inSight)
			{
				goal.priority = 0;
				goal.alliesStrength = 0;
			}

			// isInHandling records that the goal was queued, so a later drop to zero frees its
			// allies once through SetUpGoalForFillUp.
			if (goal.priority > 0f)
			{
				goal.isInHandling = true;
				this.goalsToHandle[this.goalsToHandleCount++] = goal;
			}
			else
			{
				if (goal.isInHandling)
				{
					goal.isInHandling = false;
					this.SetUpGoalForFillUp(goal);
				}
			}
		}

		/// <summary>
		/// Returns true when the unit should not take newGoal. Melee-only units reject a non-unit
		/// goal with enemies on the straight path or any estimated enemy strength, and reject a
		/// unit goal that is a poor melee target or has enemies in the way. For any unit, a switch
		/// away from a positive-priority goal it is not freed from is refused when the new goal is
		/// not enough better.
		/// </summary>
		private Boolean IsNotSuitableGoal(UnitModel unit, Goal newGoal)
		{
			UnitAIData unitData = unit.aiData;
			Goal oldGoal = unitData.assignedGoal;
			if (unit.isMeleeOnly)
			{
				if (newGoal.type != EGoalType.Unit)
				{
					Vector3 goalDir = (newGoal.goalObject.Position - unit.Position).SnapYToZero();
					Single dist = goalDir.magnitude;
					if (MonoBehaviourSingleton<UnitManager>.instance.HasEnemiesOnPath(unit, goalDir.normalized, dist, 50f, newGoal.goalObject as UnitModel))
					{
						return true;
					}
					if (newGoal.enemiesStrength > 0f)
					{
						return true;
					}
				}
				else
				{
					UnitModel goalUnit = (UnitModel) newGoal.goalObject;
					if (!MonoBehaviourSingleton<UnitManager>.instance.IsGoodAsMeleeTargetFor(unit, goalUnit))
					{
						return true;
					}
					else if (UnitUtil.HasEnemiesOnPathToTarget(unit, goalUnit, false, goalUnit.rect.size.y + unit.rect.size.y))
					{
						return true;
					}
				}
			}

			// Both priorities get +1, so a zero priority never divides by zero. Example: old 3 and
			// new 4 give 5/4 = 1.25; with relativePriorityToSkip at 1.5 the new goal is
			// unsuitable.
			return (oldGoal != null && oldGoal != newGoal) &&
			       unitData.isUnitFreeFromGoal == false &&
			       oldGoal.priority > 0f &&
			       ((newGoal.priority + 1f)/(oldGoal.priority + 1f)) < this.settings.relativePriorityToSkip;
		}

		/// <summary>
		/// Sets the goal's ally count to 0 and frees every listed unit whose assignedGoal is still
		/// this goal; a goal in execution is then cancelled as Failed.
		/// </summary>
		private void SetUpGoalForFillUp(Goal goal)
		{
			UnitModel[] goalAllies = goal.allies;
			Int32 goalAlliesCount = goal.alliesCount;
			goal.alliesCount = 0;
			for (Int32 i = 0; i < goalAlliesCount; i++)
			{
				UnitModel ally = goalAllies[i];
				UnitAIData data = ally.aiData;

				Goal assignedGoal = data.assignedGoal;
				if (assignedGoal == goal)
				{
					data.assignedGoal = null;
					data.isUnitFreeFromGoal = true;
				}
			}
			if (goal.state == EGoalState.InExecution)
			{
				CommanderPlanner.instance.Cancel(goal, EGoalState.Failed);
			}
		}

		/// <summary>
		/// Sums ally strength from the current goal.allies instead of reading goal.alliesStrength.
		/// Fallback is due when enemies outweigh allies by more than
		/// enemiesStenghtFactorForFallback, the average ally time is inside the response radius
		/// scaled by responseRangeFactorForAIFallback, and IsComplete is false.
		/// </summary>
		private Boolean IsTimeToFallback(Goal goal)
		{
			Single responseRangeFactorForAIFallback = this.settings.responseRangeFactorForAIFallback;

			UnitModel[] allies = goal.allies;
			Int32 alliesCount = goal.alliesCount;

			Single alliesStrength = 0;
			for (Int32 i = 0; i < alliesCount; i++)
				alliesStrength += allies[i].Strength;


			Single relativeStrength = (1f + goal.enemiesStrength)/(1f + alliesStrength);

			return relativeStrength > this.settings.enemiesStenghtFactorForFallback &&
			       goal.averageAlliesTime < responseRangeFactorForAIFallback*goal.goalObject.ResponseAreaRadius &&
			       !IsComplete(goal);
		}

		/// <summary>
		/// Returns false while any assigned ally is still engaged: inside the response area,
		/// unlocked, not falling back and with units in its threat area, or falling back while
		/// unlocked. A goal with no allies counts as complete.
		/// </summary>
		private static Boolean IsComplete(Goal goal)
		{
			UnitModel[] allies = goal.allies;

			for (Int32 i = 0, j = goal.alliesCount; i < j; i++)
			{
				UnitModel unit = allies[i];
				if (goal.goalObject.IsUnitInAIResponseArea(unit) && !unit.Locked && !unit.State(EUnitState.Fallback) &&
				    unit.HasUnitsInArea(ERange.InThreatArea))
					return false;

				if (unit.State(EUnitState.Fallback) && !unit.Locked)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Walks sortedByTimeAllies from the fastest ally, skips unfit units, and sums time,
		/// strength and altitude until strength exceeds enemiesStrength /
		/// enemiesStenghtFactorForReinforcement, which sets availableReinforcement.
		/// isUnitSkippedForPriority selects the looser filter used for scoring. setUpGoal moves the
		/// goal's current allies into the scratch list, and addUnitToGoal adds the chosen units and
		/// frees previous allies that were not chosen again.
		/// </summary>
		private void FillGoalWithBestFitAllies(Goal goal, Boolean isUnitSkippedForPriority, Boolean setUpGoal, Boolean addUnitToGoal)
		{
			Single time = 0;
			Single altitude = 0;

			UnitModel[] sortedUnits = goal.sortedByTimeAllies;
			Int32 sortedUnitsCount = goal.sortedByTimeAlliesCount;

			goal.averageAlliesTime = 0;
			goal.averageAlliesAltitude = 0;
			goal.alliesStrength = 0;
			goal.availableReinforcement = false;

			if (setUpGoal)
			{
				// Old allies are copied to the scratch list and marked free, so the availability
				// checks below accept them for selection again.
				this.alliesToCleanUpCount = goal.alliesCount;

				UnitModel[] units = goal.allies;
				for (Int32 i = 0; i < goal.alliesCount; i++)
				{
					UnitAIData unitData = units[i].aiData;
					this.alliesToCleanUp[i] = units[i];

					Goal assignedGoal = unitData.assignedGoal;
					if (assignedGoal == goal)
					{
						unitData.isUnitFreeFromGoal = true;
					}
				}

				goal.alliesCount = 0;
			}

			if (sortedUnitsCount <= 0)
			{
				return;
			}

			Single alliesStrength = 0;
			Int32 implInCounter = 0;

			// Example: enemies of 300 and a reinforcement factor of 1.5 give a threshold of 200;
			// allies of 120 and 100 reach 220 on the second unit and stop the walk.
			Single threshold = goal.enemiesStrength/this.settings.enemiesStenghtFactorForReinforcement;

			Boolean isSkirmishReinforcementAvailable = false;
			// When scoring against a boost point held by another, non-neutral side, the presence
			// of any skirmish ally means only skirmish allies are counted.
			if (goal.type == EGoalType.BoostPoint && goal.goalObject.Side != this.side &&
			    goal.goalObject.Side != ESide.Neutral)
			{
				for (Int32 i = 0; i < sortedUnitsCount; i++)
				{
					UnitModel potentialUnit = sortedUnits[i];
					if (isUnitSkippedForPriority && potentialUnit.kind == EUnitKind.Skirmish)
					{
						isSkirmishReinforcementAvailable = true;
						break;
					}
				}
			}

			Vector3 goalPos = goal.goalObject.Position;
			for (Int32 i = 0; i < sortedUnitsCount; i++)
			{
				UnitModel potentialUnit = sortedUnits[i];

				Boolean intersectEnemies = true;

				UnitAIData potentialUnitData = potentialUnit.aiData;

				Single unitTime = potentialUnitData.currentGoalTime;

				// The time cached by SortAlliesRelativeToGoalTime is used once and then
				// invalidated; without it TimeValue is called.
				if (unitTime < 0)
				{
					unitTime = this.TimeValue(potentialUnit, goal, ref intersectEnemies);
				}

				potentialUnitData.currentGoalTime = -1f;

				if (isUnitSkippedForPriority)
				{
					if (isSkirmishReinforcementAvailable)
					{
						if (potentialUnit.kind != EUnitKind.Skirmish)
						{
							continue;
						}
					}

					if (potentialUnit.flags[(int)EUnitState.Retreating] || potentialUnit.flags[(int)EUnitState.Shutter])
					{
						continue;
					}

					Goal ag = potentialUnit.aiData.assignedGoal;
					if (ag != goal && potentialUnit.flags[(int)EUnitState.Skirmish])
					{
						continue;
					}
				}
				else
				{
					// This stricter filter applies to real assignment. It skips locked units that
					// are not skirmishing, retreating or Shutter units, low-morale units,
					// artillery sent at an enemy objective with no enemies, and units busy with
					// another goal (not freed, skirmishing, or still in cooldown).
					Goal assignedGoal = potentialUnit.aiData.assignedGoal;

					if (potentialUnit.Locked && !potentialUnit.flags[(int)EUnitState.Skirmish])
					{
						continue;
					}

					if (potentialUnit.flags[(int)EUnitState.Retreating] || potentialUnit.flags[(int)EUnitState.Shutter] ||
					    potentialUnit.morale < this.settings.alliesMoraleThresholdToFight ||
					    (potentialUnit.kind == EUnitKind.Artillery && goal.type == EGoalType.Objective &&
					     goal.goalObject.Side != this.side && goal.enemiesCount == 0))
					{
						continue;
					}

					if (assignedGoal != null && assignedGoal != goal &&
					    (!potentialUnitData.isUnitFreeFromGoal || potentialUnit.flags[(int)EUnitState.Skirmish] ||
					     potentialUnitData.timeToNextGoal > 0f))
					{
						continue;
					}

					if (this.IsNotSuitableGoal(potentialUnit, goal))
					{
						continue;
					}

					// If the unit's placeholder priority for the goal position exceeds the goal
					// priority, it may still go only when the goal lies within about 16° of its
					// way back to initialPos (cosine above 0.96) and it neither holds nor targets
					// a fortification.
					Single dist = potentialUnit.PlaceholderPriorityForTargetPos(goalPos);
					if( dist > goal.priority ) {
						Vector2 dir = ( potentialUnit.initialPos - potentialUnit.Position ).ConvertPos().normalized;
						Vector2 goalDir = ( goalPos - potentialUnit.Position ).ConvertPos().normalized;
						Boolean sameDir = dir.x*goalDir.x + dir.y*goalDir.y > 0.96;
						if( sameDir == false
						    || potentialUnit.Fortification != null || potentialUnit.targetFortification != null
						) {
							continue;
						}
					}
				}

				time += unitTime;
				alliesStrength += potentialUnit.Strength;
				altitude += potentialUnit.altitude;

				if (addUnitToGoal)
				{
					if (potentialUnit.isMeleeOnly && goal.type == EGoalType.Unit &&
					    !MonoBehaviourSingleton<UnitManager>.instance.IsGoodAsMeleeTargetFor(potentialUnit, (UnitModel) goal.goalObject))
					{
						UnityEngine.Debug.LogError( potentialUnit + " will be added to KILL TARGET " + goal.goalObject );
					}
					goal.AddAlly(potentialUnit);
				}
				implInCounter++;

				if (alliesStrength > threshold)
				{
					goal.availableReinforcement = true;
					break;
				}
			}

			// Chosen units are removed by id from the scratch list, so whatever remains was an
			// ally before and is not now. Slots of goal.allies between the new count and the old
			// count are nulled.
			if (addUnitToGoal)
			{
				for (Int32 i = goal.alliesCount; i < this.alliesToCleanUpCount; i++)
				{
					goal.allies[i] = null;
				}

				for (Int32 i = 0; i < goal.alliesCount; i++)
				{
					UnitModel unitInAlliesList = goal.allies[i];
					for (Int32 j = 0; j < this.alliesToCleanUpCount; j++)
					{
						UnitModel unitInCleanUpList = this.alliesToCleanUp[j];
						if (unitInCleanUpList.id == unitInAlliesList.id)
						{
							if (j != --this.alliesToCleanUpCount)
							{
								this.alliesToCleanUp[j] = this.alliesToCleanUp[this.alliesToCleanUpCount];
							}

							this.alliesToCleanUp[this.alliesToCleanUpCount] = null;
							break;
						}
					}
				}
			}

			// Units left in the scratch list lose their assignedGoal; the list is empty unless
			// setUpGoal filled it.
			for (Int32 i = 0; i < this.alliesToCleanUpCount; i++)
			{
				this.alliesToCleanUp[i].aiData.assignedGoal = null;
				this.alliesToCleanUp[i] = null;
			}

			this.alliesToCleanUpCount = 0;

			// The averages cover only the counted units: times of 10 and 30 average to 20.
			if (implInCounter > 0)
			{
				goal.averageAlliesTime = time/implInCounter;
				goal.alliesStrength = alliesStrength;
				goal.averageAlliesAltitude = altitude/implInCounter;
			}
		}

		/// <summary>
		/// Caches the time per unit and goal for 25 seconds of RuntimeVars.time, together with
		/// intersectEnemies. The unit's current goal gets up to 500 taken off its time, so 800
		/// becomes 300 and 400 becomes 0, which makes staying on it cheaper.
		/// </summary>
		public Single TimeValue(UnitModel unit, Goal targetGoal, ref Boolean intersectEnemies)
		{
			UnitAIData.GoalTimeValue timeData;
			if (unit.aiData.goalsTimeDict.TryGetValue(targetGoal, out timeData))
			{
				if (timeData.nextUpdateTime > RuntimeVars.time)
				{
					intersectEnemies = timeData.intersectEnemies;
					return timeData.time;
				}
			}
			else
			{
				timeData = new UnitAIData.GoalTimeValue();
				unit.aiData.goalsTimeDict.Add(targetGoal, timeData);
			}

			Single retVal = this.TimeValue(unit, targetGoal.goalObject.Position, ref intersectEnemies);

			if (unit.aiData.assignedGoal == targetGoal)
			{
				retVal -= retVal > 500f ? 500f : retVal;
			}

			timeData.time = retVal;
			timeData.intersectEnemies = intersectEnemies;
			timeData.nextUpdateTime = RuntimeVars.time + 25f;
			return retVal;
		}

		/// <summary>
		/// Returns the horizontal distance, multiplied by the summed RayCast weights when units
		/// cross the swept path. The scans run only if intersectEnemies was passed true, the target
		/// lies beyond radius and the unit is not artillery. Example: a distance of 100 with one
		/// enemy hit weighted 2 and one ally hit weighted 0.5 gives 250; with no hits it gives 100.
		/// </summary>
		public Single TimeValue(UnitModel unit, Vector3 targetPos, ref Boolean intersectEnemies)
		{
			Vector3 unitPos = unit.position;
			Single dx = targetPos.x - unitPos.x;
			Single dz = targetPos.z - unitPos.z;
			Single sqrdist = dx*dx + dz*dz;

			Single dist = (Single) Math.Sqrt(sqrdist);
			// A zero distance makes dir non-finite, but then dist - radius > 0 fails for a
			// non-negative radius and dir is never read.
			Single invDist = 1f/dist;
			Vector3 dir;
			dir.x = dx*invDist;
			dir.y = 0;
			dir.z = dz*invDist;

			Single noObstaclesWeight = 0f;

			Single radius = unit.rect.size.x*this.settings.rayWidthFactor*0.5f;
			Boolean allyHasControl = this.side == unit.side;

			if( dist - radius > 0f && intersectEnemies != false && unit.kind != EUnitKind.Artillery ) {
				UnitModel[] cktUnits = this.enemies;
				Int32 cktUnitsCount = this.enemiesCount;
				// For a unit of this side, enemies are scanned first and allies second; for a unit
				// of any other side, both scans use this commander's allies.
				if( allyHasControl == false ) {
					cktUnits = this.allies;
					cktUnitsCount = this.alliesCount;
				}

				noObstaclesWeight = RayCast( unit, cktUnits, cktUnitsCount,
					dir, dist, radius, this.settings.distanceScannerFactorEnemies, false
				);

				// intersectEnemies reflects only the first scan; the second scan skips the
				// melee-range filter.
				intersectEnemies = noObstaclesWeight > 0;

				if( allyHasControl ) {
					cktUnits = this.allies;
					cktUnitsCount = this.alliesCount;
				}
				noObstaclesWeight += RayCast( unit, cktUnits, cktUnitsCount,
					dir, dist, radius, this.settings.distanceScannerFactorAllies, true );
			}
			else
			{
				intersectEnemies = false;
			}

			return noObstaclesWeight > 0f ? dist*noObstaclesWeight : ( dist < 0f ? 0f : dist );
		}

		/// <summary>
		/// Stops the target's goal: an executing goal is cancelled through the planner as Done, any
		/// other loses its allies. The goal's priority is zeroed, it is taken out of goalsToHandle
		/// and it is swap-removed from goals. Nothing happens if the target has no goal.
		/// </summary>
		private void CancelGoalsForObjective(IObjectAI objective)
		{
			Int32 goalIndex = this.GetGoalIndexForObjective(objective);
			if (goalIndex >= 0)
			{
				Goal goal = this.goals[goalIndex];
				if (goal.state == EGoalState.InExecution)
				{
					CommanderPlanner.instance.Cancel(goal, EGoalState.Done);
				}
				else
				{
					goal.RemoveAllAllies();
				}

				goal.priority = 0f;

				for (Int32 i = 0; i < this.goalsToHandleCount; i++)
				{
					if (this.goalsToHandle[i] == goal)
					{
						if (i != --this.goalsToHandleCount)
						{
							this.goalsToHandle[i] = this.goalsToHandle[this.goalsToHandleCount];
						}

						this.goalsToHandle[this.goalsToHandleCount] = null;
						break;
					}
				}

				if (goalIndex != --this.goalsCount)
				{
					this.goals[goalIndex] = this.goals[this.goalsCount];
				}

				this.goals[this.goalsCount] = null;
			}
		}

		/// <summary>
		/// Detaches the ally from its assigned goal and removes it from every goal's
		/// sortedByTimeAllies by shifting later entries left, which keeps each list in time order.
		/// Its goal is cancelled if it was the last ally; the second scan and ValidateGoal only log
		/// leftovers.
		/// </summary>
		private void CancelGoalsForAlly(UnitModel ally)
		{
			UnitAIData allyData = ally.aiData;
			Goal goal = allyData.assignedGoal;

			if (goal != null)
			{
				goal.RemoveAlly(ally);
			}

			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal g = this.goals[i];

				if (g == null)
				{
					continue;
				}

				UnitModel[] goalUnits = g.sortedByTimeAllies;
				for (Int32 j = 0; j < g.sortedByTimeAlliesCount; j++)
				{
					if (goalUnits[j] == ally)
					{
						g.sortedByTimeAlliesCount--;

						for (; j < g.sortedByTimeAlliesCount; j++)
						{
							goalUnits[j] = goalUnits[j + 1];
						}

						goalUnits[g.sortedByTimeAlliesCount] = null;

						break;
					}
				}
			}

			if (goal != null && goal.alliesCount == 0)
			{
				this.CancelGoalsForObjective(goal.goalObject);
			}


			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal g = this.goals[i];

				if (g == null)
				{
					continue;
				}

				UnitModel[] goalUnits = g.sortedByTimeAllies;
				for (Int32 j = 0; j < g.sortedByTimeAlliesCount; j++)
				{
					if (goalUnits[j] == ally)
					{
						UnityEngine.Debug.LogError(ally + " was found in sorted list in goal = " + g);
					}
				}
			}

			this.ValidateGoal(ally);
		}

		/// <summary>
		/// Removes the enemy from each goal's enemy list, swapping in the last entry; a goal left
		/// with no counted enemies is cancelled.
		/// </summary>
		private void CancelGoalsForEnemy(UnitModel enemy)
		{
			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal goal = this.goals[i];

				if (goal == null)
				{
					continue;
				}

				for (Int32 j = 0; j < goal.enemiesCount; j++)
				{
					if (goal.enemies[j] == enemy)
					{
						if (j != --goal.enemiesCount)
						{
							goal.enemies[j] = goal.enemies[goal.enemiesCount];
						}

						goal.enemies[goal.enemiesCount] = null;

						if (goal.enemiesCount == 0)
						{
							this.CancelGoalsForObjective(goal.goalObject);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Changes nothing: it only logs when a goal still lists the ally while the ally's
		/// assignedGoal points elsewhere.
		/// </summary>
		public void ValidateGoal(UnitModel ally, String msg = "")
		{
			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal goal = this.goals[i];

				if (goal == null)
				{
					continue;
				}

				for (Int32 j = 0; j < goal.alliesCount; j++)
				{
					UnitModel goalUnit = goal.allies[j];
					if (goalUnit.id == ally.id && !ReferenceEquals(ally.aiData.assignedGoal, goal))
					{
						UnityEngine.Debug.LogError(msg + goalUnit + " <color=red> UNIT STILL IN GOAL </color>" + goal + " but assignedGoal = " + ally.aiData.assignedGoal);
					}
				}
			}
		}

		/// <summary>
		/// ratio = (1 + own victory points)/(1 + all victory points). Owning 2 of 10 gives 3/11 ≈
		/// 0.27; below aiDefendRatio (say 0.4) the assault multipliers come from settings,
		/// otherwise every multiplier is 1.
		/// </summary>
		private void UpdateOPData()
		{
			Int32 sideVictoryPoints = 0;
			Int32 allVictoryPoints = 0;

			List<ObjectivePoint> objectives = ObjectivesManager.instance.activePoints;
			for (Int32 i = objectives.Count - 1; i >= 0; i--)
			{
				ObjectivePoint objective = objectives[i];
				if (objective.Side == this.side)
				{
					sideVictoryPoints += objective.victoryPoints;
				}

				allVictoryPoints += objective.victoryPoints;
			}

			Single ratio = (1f + sideVictoryPoints)/(1f + allVictoryPoints);
			if (ratio < this.settings.aiDefendRatio)
			{
				this.opData.aiObjectiveAssaultAmount = this.settings.aiObjectiveAssaultAmount;
				this.opData.aiObjectiveAssaultAmountMinGoalAward = this.settings.aiObjectiveAssaultAmountMinGoalAward;
				this.opData.aiObjectiveAssaultAmountDistance = this.settings.aiObjectiveAssaultAmountDistance;
				this.opData.aiObjectiveAssaultAmountRelativeStrength = this.settings.aiObjectiveAssaultAmountRelativeStrength;
				this.opData.aiObjectiveAssaultAmountRiskFactor = this.settings.aiObjectiveAssaultAmountRiskFactor;
				this.opData.aiObjectiveAssaultAmountAltitudeFactor = this.settings.aiObjectiveAssaultAmountAltitudeFactor;
			}
			else
			{
				this.opData.aiObjectiveAssaultAmount = 1f;
				this.opData.aiObjectiveAssaultAmountMinGoalAward = 1f;
				this.opData.aiObjectiveAssaultAmountDistance = 1f;
				this.opData.aiObjectiveAssaultAmountRelativeStrength = 1f;
				this.opData.aiObjectiveAssaultAmountRiskFactor = 1f;
				this.opData.aiObjectiveAssaultAmountAltitudeFactor = 1f;
			}
		}

		/// <summary>
		/// Does nothing while AI is disabled in player preferences. opData is refreshed on every
		/// call, but priorities and goalsToHandle are rebuilt only once per priorityUpdatePeriod,
		/// so RunGoals works on the last queue in between.
		/// </summary>
		public void Update(Single dt)
		{
			if (!MonoBehaviourSingleton<PlayerPreferences>.instance.enableAI)
			{
				return;
			}

			this.UpdateOPData();

			if (RuntimeVars.time >= this.nextUpdateTime)
			{
				this.nextUpdateTime = RuntimeVars.time + this.settings.priorityUpdatePeriod;

				this.goalsToHandleCount = 0;

				for (Int32 i = 0; i < this.objectivesCount; i++)
				{
					this.UpdatePriority(this.objectives[i]);
				}

				for (Int32 i = 0; i < this.enemiesCount; i++)
				{
					// An invalid enemy has its target goal cancelled instead of being scored; it
					// stays in enemies.
					if (!this.enemies[i].IsValid)
					{
						this.CancelGoalsForObjective(this.enemies[i]);
					}
					else
					{
						this.UpdatePriority(this.enemies[i]);
					}
				}

				for (Int32 i = 0; i < this.boostPointsCount; i++)
				{
					this.UpdatePriority(this.boostPoints[i]);
				}
			}

			this.CleanUpAlliesTimes(dt);
			this.RunGoals();
		}

		/// <summary>
		/// Points each unit in goal.allies at this goal. In the normal pass, a unit still bound to
		/// a different executing goal makes that goal be cancelled as Failed, and is not removed
		/// from it here; a unit otherwise switching goals is removed from the old goal and set idle
		/// unless falling back. A change of goal restarts the timeToNextGoal cooldown. The stalled
		/// pass starts at stalledUnitAssociationIndex and leaves isUnitFreeFromGoal as it is.
		/// </summary>
		private void AssociateUnitsWithNewGoal(Goal goal, Boolean associateStalledUnits)
		{
			UnitModel[] goalUnits = goal.allies;
			Int32 goalUnitsCount = goal.alliesCount;

			if (goal.stalledUnitAssociationIndex >= goalUnitsCount)
			{
				if (associateStalledUnits)
					UnityEngine.Debug.LogError("Stalled units count is wrong");
			}
			Int32 startIndex = ( associateStalledUnits ? goal.stalledUnitAssociationIndex : 0 );
			for (Int32 i = startIndex; i < goalUnitsCount; i++)
			{
				UnitModel goalUnit = goalUnits[i];
				UnitAIData unitData = goalUnit.aiData;
				Goal oldGoal = unitData.assignedGoal;

				var change = (!ReferenceEquals(goal, oldGoal));
				Boolean needToPerformAssociation = change;

				if (associateStalledUnits == false)
				{
					if (oldGoal != null)
					{
						if (change && oldGoal.state == EGoalState.InExecution &&
						    unitData.isUnitFreeFromGoal == false)
						{
							if (oldGoal.priority >= goal.priority)
							{
								UnityEngine.Debug.LogError("Unit " + goalUnit + " associated with a goal with a higher priority " +
								                 oldGoal.goalObject);
							}

							CommanderPlanner.instance.Cancel(oldGoal, EGoalState.Failed);
							needToPerformAssociation = false;

							this.ValidateGoal(goalUnit);
						}
					}
				}

				if (needToPerformAssociation && oldGoal != null)
				{
					oldGoal.RemoveAlly(goalUnit);
					if (!goalUnit.flags[(int)EUnitState.Fallback])
					{
						goalUnit.Idle();
					}
				}

				if (change)
				{
					unitData.assignedGoal = goal;
					this.ValidateGoal( goalUnit );
					unitData.timeToNextGoal = this.settings.minUnitTimeToChangeGoal;
				}

				if (associateStalledUnits == false)
				{
					unitData.isUnitFreeFromGoal = false;
				}
			}
		}
		/// <summary>
		/// Chooses and stores how a goal is resolved. The result is None for targets outside the
		/// field bounds, goals without allies, goals whose average time is at or above
		/// distanceThesholdToExecute, and goals already marked Fallback. Enemy objectives are
		/// captured, armed if enemies are present, when the ratio is low enough or reinforcement is
		/// available. Enemy units are killed when weak enough, or always if supply or artillery.
		/// Own-side targets are defended inside the defense-to-fallback band, and later checks
		/// override earlier ones.
		/// </summary>
		private EGoalResolutionType EvaluateGoalResolutionType( Goal goal )
		{
			Single enemiesStenghtFactorForReinforcement = this.settings.enemiesStenghtFactorForReinforcement;
			Single enemiesStenghtFactorForDefense = this.settings.enemiesStenghtFactorForDefense;
			Single enemiesStenghtFactorForFallback = this.settings.enemiesStenghtFactorForFallback;
			Single distanceThesholdToExecute = this.settings.distanceThesholdToExecute;

			var result = EGoalResolutionType.None;

			if (!TerrainController.instance.InGameFieldBounds(goal.goalObject.Position))
			{
				return result;
			}

			if (goal.alliesCount > 0 && goal.averageAlliesTime < distanceThesholdToExecute &&
			    goal.goalResolutionType != EGoalResolutionType.Fallback)
			{
				// Example: enemies of 100 against allies of 199 give 101/200 ≈ 0.5, which allows a
				// capture when enemiesStenghtFactorForReinforcement is 0.8.
				Single relativeStrength = (1f + goal.enemiesStrength)/(1f + goal.alliesStrength);
				if (goal.type == EGoalType.Objective)
				{
					if (goal.goalObject.Side != this.side &&
					    (relativeStrength <= enemiesStenghtFactorForReinforcement || goal.availableReinforcement))
					{
						result = goal.enemiesCount > 0
							? EGoalResolutionType.ArmedCapture
							: EGoalResolutionType.EmptyCapture;
					}
				}

				if (goal.type == EGoalType.Unit)
				{
					if (goal.goalObject.Side != this.side &&
					    (relativeStrength <= enemiesStenghtFactorForReinforcement ||
					     ((UnitModel) goal.goalObject).kind == EUnitKind.Supply ||
					     ((UnitModel) goal.goalObject).kind == EUnitKind.Artillery))
					{
						result = EGoalResolutionType.Kill;
					}
				}

				if (goal.goalObject.Side == this.side && relativeStrength > enemiesStenghtFactorForDefense &&
				    relativeStrength < enemiesStenghtFactorForFallback)
				{
					result = EGoalResolutionType.Defend;
				}
			}

			goal.goalResolutionType = result;

			return result;
		}

		/// <summary>
		/// For own-side points without a resolved goal, UserData is set to the squared distance to
		/// the nearest opposite-side unit; it stays at Single.MaxValue when there is none or the
		/// point was skipped. The second loop then makes matching points into Defend goals and
		/// executes those that have allies.
		/// </summary>
		private void RunObjectiveGoals(IObjectAI[] points, Int32 pointsCount, EGoalType type)
		{
			for (Int32 i = 0; i < pointsCount; i++)
			{
				IObjectAI objective = points[i];
				objective.UserData = Single.MaxValue;

				if (objective.Side != this.side)
				{
					continue;
				}

				Int32 goalIndex = this.GetGoalIndexForObjective(objective);
				if (goalIndex >= 0 && this.goals[goalIndex].goalResolutionType != EGoalResolutionType.None)
				{
					continue;
				}

				Vector3 pos = objective.Position;
				UnitModel otherUnit = UnitManager.instance.AnyNearestUnit(pos, this.side.Opposite(), true);
				if (otherUnit != null)
				{
					objective.UserData = otherUnit.SqrDistance(pos);
				}
			}

			// Each pass scans for the point with the smallest UserData below the cutoff constant;
			// when no point qualifies, the loop ends.
			for (Int32 j = 0; j < pointsCount; j++)
			{
				IObjectAI obj = null;

				for (Int32 i = 0; i < pointsCount; i++)
				{
					if ((obj == null && points[i].UserData < 1.7014117e+38f) ||
					    (obj != null && points[i].UserData < obj.UserData))
					{
						obj = points[i];
					}
				}

				if (obj == null)
				{
					break;
				}
				if (obj.Side != this.side)
				{
					continue;
				}

				Int32 goalIndex = this.GetGoalIndexForObjective(obj);
				if (goalIndex >= 0 && this.goals[goalIndex].goalResolutionType != EGoalResolutionType.None)
				{
					continue;
				}

				Goal objectiveGoal = goalIndex < 0 ? this.CreateGoalForObjective(obj) : this.goals[goalIndex];

				objectiveGoal.goalResolutionType = EGoalResolutionType.Defend;
				if (objectiveGoal.alliesCount == 0 && objectiveGoal.state == EGoalState.InExecution)
				{
					UnityEngine.Debug.Log( objectiveGoal + "<color=cyan> --- allies count = 0 </color>" );
				}
				if (objectiveGoal.alliesCount > 0)
				{
					ExecuteGoal(objectiveGoal);
                }
			}
        }

		/// <summary>
		/// Runs in a fixed order. Queued goals are sorted by priority, highest first, so they claim
		/// allies first, and allies are placed on placeholders or frontlines. Each goal is then
		/// filled, associated, resolved and executed or sent to fallback. Stalled units are reused,
		/// defended objectives and boost points are handled, stalled units fall back, and a last
		/// pass handles placeholders and fortifications.
		/// </summary>
		private void RunGoals()
		{
			Array.Sort( this.goalsToHandle,0, this.goalsToHandleCount, this.goalsByPriorityComparerDesc );

			for (Int32 i = 0; i < this.alliesCount; i++)
			{
				UnitModel unit = this.allies[i];

				if (!unit.IsReadyForPlaceholder)
				{
					continue;
				}

				UnitAIData data = unit.aiData;

				// Frontline units with keepPosPriority above 0 are left alone. Others join the
				// frontline when new defense lines are on or its midpoint is not locked; under the
				// old lines they are released again if their own initialPos is locked.
				if (data.defenseFrontline != null)
				{
					if( unit.keepPosPriority > 0f ) {
						continue;
					}

					Vector2 center;
					Vector2 direction;
					data.defenseFrontline.Interpolate( 0.5f, 1f, out center, out direction );
					if( PlayerPreferences.instance.newDefenseLines
					    || MonoBehaviourSingleton<UnitManager>.instance.IsLocationLockedForUnit(unit, center.ConvertPos()) == false
					) {
						data.defenseFrontline.AddUnit( unit );
						if( PlayerPreferences.instance.newDefenseLines == false
						    && MonoBehaviourSingleton<UnitManager>.instance.IsLocationLockedForUnit(unit, unit.initialPos))
						{
							data.defenseFrontline.ReleaseUnit(unit);
						}
					}
				}
				else if( unit.keepPosPriority <= 0f ) {
					Single priority = 0f;
					if( data.assignedGoal != null ) {
						priority = data.assignedGoal.priority;
					}

					unit.AssignToPlaceholder( false, priority );
				}

				// A unit chasing an enemy unit drops that goal when its placeholder priority times
				// placeholderPriorityFactor exceeds the goal priority. It keeps the goal only if
				// the target lies within about 21.6° of its way back to initialPos (cosine above
				// 0.93) and it neither holds nor targets a fortification.
				if (data.assignedGoal != null && data.assignedGoal.type == EGoalType.Unit)
				{
					Vector3 targetPos = data.assignedGoal.goalObject.Position;
					Single priorityForThisUnit = unit.PlaceholderPriorityForTargetPos(targetPos);
					if (data.assignedGoal.priority < priorityForThisUnit*this.settings.placeholderPriorityFactor)
					{
						Vector2 dir = (unit.initialPos - unit.Position).ConvertPos().normalized;
						Vector2 goalDir = (targetPos - unit.Position).ConvertPos().normalized;
						Boolean sameDir = dir.x*goalDir.x + dir.y*goalDir.y > 0.93;
						if( sameDir == false
						    || unit.Fortification != null || unit.targetFortification != null
						) {
							CommanderPlanner.instance.Cancel( data.assignedGoal, EGoalState.Failed );
							unit.Idle();
							data.assignedGoal = null;
							this.ValidateGoal( unit );
						}
					}
				}
			}

			for (Int32 i = 0; i < this.goalsToHandleCount; i++)
			{
				Goal goal = this.goalsToHandle[i];

				if( goal.priority <= 0f ) {
					UnityEngine.Debug.LogError( "Goal " + goal.goalObject + " has low priority " );
				}

				// This is the real fill: current allies are moved to the scratch list and the
				// best-fitting available units are assigned.
				this.FillGoalWithBestFitAllies(goal, false, true, true);

				if (goal.alliesCount == 0 &&
				    goal.state == EGoalState.InExecution)
				{
					CommanderPlanner.instance.Cancel(goal, EGoalState.Done);
				}
				else
				{
					// Executing goals are always re-associated, and other goals only when a
					// resolution is found; otherwise the goal's ally count is reset to 0, and the
					// loop after that only logs.
					if (goal.state == EGoalState.InExecution || this.EvaluateGoalResolutionType(goal) != EGoalResolutionType.None)
					{
						this.AssociateUnitsWithNewGoal(goal, false);
					}
					else
					{
						if (goal.alliesCount == 0 && goal.state == EGoalState.InExecution)
						{
							UnityEngine.Debug.LogError( goal + "<color=cyan> --- allies count = 0 </color>" );
						}
					
						goal.alliesCount = 0;
						for( Int32 j = 0; j < this.goalsCount; j++ ) {
							Goal g = this.goals[j];
							if( g == null ) {
								continue;
							}

							for( Int32 k = 0; k < goal.alliesCount; k++ ) {
								UnitModel unit = goal.allies[k];
								if( ReferenceEquals(unit.aiData.assignedGoal, g) == false ) {
									UnityEngine.Debug.LogError( "<color=red> Unit is Assigned to the goal but goal hasn't been assigned to the unit = </color>" + unit + " for goal = " + g );
								}
                            }
                        }
            }

					// Newly resolved goals start here. An executing goal is switched to Fallback
					// at most once, when IsTimeToFallback holds.
					if (goal.state != EGoalState.InExecution && goal.goalResolutionType != EGoalResolutionType.None)
					{
						ExecuteGoal(goal);
					}
					else
					{
						if (goal.state == EGoalState.InExecution &&
						    goal.goalResolutionType != EGoalResolutionType.Fallback &&
						    this.IsTimeToFallback(goal))
						{
							if (goal.alliesCount == 0)
							{
								UnityEngine.Debug.LogError( goal + "<color=cyan> --- allies count = 0 </color>" );
							}
							goal.goalResolutionType = EGoalResolutionType.Fallback;
							CommanderPlanner.instance.FallbackGoal(goal);
						}
					}
				}
			}

			if (this.settings.reuseStalledUnits)
			{
				this.UseStalledUnits();
			}

			this.RunObjectiveGoals(this.objectives, this.objectivesCount, EGoalType.Objective);
			this.RunObjectiveGoals(this.boostPoints, this.boostPointsCount, EGoalType.BoostPoint);

			this.FallbackStalledUnits();

			// Set once an earlier ally in array order has a goal and a target fortification; only
			// allies later in the list see it.
			Boolean hasAllocatedAndFallbackingFortifications = false;

			for (Int32 i = 0; i < this.alliesCount; ++i)
			{
				UnitModel unit = this.allies[i];

				if (PlayerPreferences.instance.newDefenseLines && unit.aiData.defenseFrontline != null &&
				    unit.aiData.assignedGoal == null && unit.PlaceholderPriority > 0 &&
				    unit.IsReadyForPlaceholder)
				{
					// Under new defense lines, an idle frontline unit whose initialPos is reported
					// locked moves there with fire, unless it is falling back or charging, or is a
					// general, supply or artillery unit with units in its threat area; otherwise
					// it holds its placeholder.
					if (UnitManager.instance.IsLocationLockedForUnit(unit, unit.initialPos))
					{
						if (!unit.flags[(int)EUnitState.Fallback] && !unit.flags[(int)EUnitState.Charging])
						{
							if (unit.kind != EUnitKind.General && unit.kind != EUnitKind.Supply && unit.kind != EUnitKind.Artillery ||
							    !unit.HasUnitsInArea(ERange.InThreatArea))
							{
								Planner.instance.MoveToTargetWithFire(unit, Target.NavMeshPath.Create(unit, unit.initialPos), null);
							}
						}
					}
					else
					{
						Planner.instance.HoldPlaceholderIdle(unit);
					}
				}
				else if (unit.aiData.assignedGoal != null && unit.targetFortification != null)
				{
					hasAllocatedAndFallbackingFortifications = true;
					unit.Fortification = null;
				}
				else if (unit.aiData.assignedGoal == null && unit.PlaceholderPriority > 0 && unit.IsReadyForPlaceholder)
				{
					if (UnitManager.instance.IsLocationLockedForUnit(unit, unit.initialPos) ||
					    (hasAllocatedAndFallbackingFortifications &&
					     unit.targetFortification != null && unit.Fortification == null))
					{
						unit.ReleasePlaceholder();
						unit.AssignToPlaceholder();
					}
					else if (unit.targetFortification != null)
					{
						Planner.instance.TakeFortification(unit.targetFortification, unit, false);
					}
					else
					{
						Planner.instance.HoldPlaceholderIdle(unit);
					}
				}
				else if (unit.PlaceholderPriority > 0 && unit.aiData.assignedGoal != null)
				{
					unit.ReleasePlaceholder();
				}
			}
		}

		/// <summary>
		/// Dispatches to the planner by goalResolutionType; None throws, so only resolved goals may
		/// be passed.
		/// </summary>
		private static void ExecuteGoal(Goal goal)
		{
			switch (goal.goalResolutionType)
			{
				case EGoalResolutionType.EmptyCapture:
					CommanderPlanner.instance.CaptureGoal(goal);
					break;

				case EGoalResolutionType.Kill:
					CommanderPlanner.instance.AttackUnitGoal(goal);
					break;

				case EGoalResolutionType.ArmedCapture:
					CommanderPlanner.instance.CaptureGoalWithAttack(goal);
					break;

				case EGoalResolutionType.Defend:
					CommanderPlanner.instance.DefendGoal(goal);
					break;

                case EGoalResolutionType.Fallback:
					CommanderPlanner.instance.FallbackGoal(goal);
					break;

				default:
					throw new Exception("Unknown goalResolutionType=" + goal.goalResolutionType);
			}
		}

		/// <summary>
		/// Records each queued goal's current ally count, then adds stalled units to the closest
		/// executing goal that needs reinforcement. That goal's enemy/ally ratio must exceed
		/// maxReinforcementFactor, it must not be an empty capture, and the unit's placeholder
		/// priority there must not exceed the goal priority. Only goals reachable within
		/// distanceThesholdToExecute with no enemies on the path qualify, and the appended units
		/// are associated in stalled mode.
		/// </summary>
		private void UseStalledUnits()
		{
			if (this.alliesCount <= 0)
			{
				return;
			}

			Single distanceThesholdToExecute = this.settings.distanceThesholdToExecute;
			Single alliesMoraleThresholdToFight = this.settings.alliesMoraleThresholdToFight;

			for (Int32 i = 0; i < this.goalsToHandleCount; i++)
			{
				Goal goalToHandle = this.goalsToHandle[i];
				goalToHandle.stalledUnitAssociationIndex = goalToHandle.alliesCount;
			}

			for (Int32 i = 0; i < this.alliesCount; i++)
			{
				UnitModel unit = this.allies[i];
				UnitAIData unitData = unit.aiData;
				Goal assignedGoal = unitData.assignedGoal;
				// A unit counts only if it has an assigned goal it is freed from, morale above the
				// threshold, is unlocked and has no cooldown left.
				Boolean isThisUnitStalled = (assignedGoal == null || unitData.isUnitFreeFromGoal) &&
				                            unit.morale > alliesMoraleThresholdToFight && !unit.Locked &&
				                            (unitData.timeToNextGoal <= 0 && assignedGoal != null);
				if (!isThisUnitStalled)
				{
					continue;
				}

				Goal bestGoal = null;
				Single timeToBestGoal = Single.MaxValue;
				for (Int32 j = 0; j < this.goalsToHandleCount; j++)
				{
					Goal goalForReusingUnits = this.goalsToHandle[j];
					Boolean needsDefenceReinforcement = (1f + goalForReusingUnits.enemiesStrength)/
					                                    (1f + goalForReusingUnits.alliesStrength) >
					                                    this.settings.maxReinforcementFactor;
					if (!needsDefenceReinforcement || goalForReusingUnits.state != EGoalState.InExecution ||
					    goalForReusingUnits.goalResolutionType == EGoalResolutionType.EmptyCapture ||
						unit.PlaceholderPriorityForTargetPos(goalForReusingUnits.goalObject.Position) > goalForReusingUnits.priority)
					{
						continue;
					}

					Boolean intersectEnemies = true;
					Single time = this.TimeValue(unit, goalForReusingUnits, ref intersectEnemies);
					if (!intersectEnemies && time <= distanceThesholdToExecute)
					{
						if (time < timeToBestGoal)
						{
							bestGoal = goalForReusingUnits;
							timeToBestGoal = time;
						}
					}
				}

				if( bestGoal != null ) {
					bestGoal.AddAlly( unit );
					// alliesStrength is raised here by hand, since the unit joins the goal outside
					// FillGoalWithBestFitAllies.
					bestGoal.alliesStrength += unit.Strength;
				}
			}

			for (Int32 i = 0; i < this.goalsToHandleCount; i++)
			{
				Goal goalToHandle = this.goalsToHandle[i];
				if (goalToHandle.stalledUnitAssociationIndex < goalToHandle.alliesCount)
				{
					this.AssociateUnitsWithNewGoal(goalToHandle, true);
				}
			}
		}

		/// <summary>
		/// Sums Strength of the listed units within enemiesDistanceThreshold of targetPos, measured
		/// on x and z.
		/// </summary>
		private Single StrengthForPos(UnitModel unit, UnitModel[] units, Int32 unitsCount, Vector3 targetPos)
		{
			Single enemiesDistanceThreshold = this.settings.enemiesDistanceThreshold;
			Single enemiesCheckDistSqr = enemiesDistanceThreshold*enemiesDistanceThreshold;
			Single enemyStrength = 0f;
			for (Int32 i = 0; i < unitsCount; i++)
			{
				UnitModel otherUnit = units[i];
				if (unit.id == otherUnit.id)
				{
					continue;
				}
				// Only units with VisibleToEnemy set count, and the unit itself is excluded.
				if (otherUnit.flags[(int)EUnitState.Retreating] || otherUnit.flags[(int)EUnitState.Shutter] ||
				    !otherUnit.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}

				Single dx = targetPos.x - otherUnit.Position.x;
				Single dz = targetPos.z - otherUnit.Position.z;
				Single sqrDist = dx*dx + dz*dz;
				if (sqrDist < enemiesCheckDistSqr)
					enemyStrength += otherUnit.Strength;
			}

			return enemyStrength;
		}

		/// <summary>
		/// Example: enemies of 300 near the position, other allies of 100 and the unit's own 100
		/// give 301/201 ≈ 1.5.
		/// </summary>
		public Single RelativeEnemyToAllyStrength(UnitModel unit, Vector3 targetPos)
		{
			Single enemiesStrength = this.StrengthForPos(unit, this.enemies, this.enemiesCount, targetPos);
			Single alliesStrength = this.StrengthForPos(unit, this.allies, this.alliesCount, targetPos) + unit.Strength;
			return (1f + enemiesStrength)/(1f + alliesStrength);
		}

		/// <summary>
		/// An ally with no goal, a failed goal or a freed goal starts a manual fallback for
		/// fallBackAIDuration when it can fall back, is not keeping position, has no target and is
		/// outmatched around its own position beyond enemiesStrengthFactorForFallBackMovement. The
		/// time for manualFallbackTime is recorded first.
		/// </summary>
		private void FallbackStalledUnits()
		{
			for (Int32 i = 0; i < this.alliesCount; i++)
			{
				UnitModel unit = this.allies[i];

				if (unit.flags[(int)EUnitState.Retreating] || unit.flags[(int)EUnitState.Shutter])
				{
					continue;
				}

				UnitAIData unitData = unit.aiData;
				Goal assignedGoal = unitData.assignedGoal;

				Boolean isThisUnitStalled = (assignedGoal == null || assignedGoal.state == EGoalState.Failed ||
				                             unitData.isUnitFreeFromGoal) && !unit.flags[(int)EUnitState.Shutter];

				if (!isThisUnitStalled)
				{
					continue;
				}

				Single relativeEnemyToAllyStrength = this.RelativeEnemyToAllyStrength(unit, unit.Position);

				if( unit.abilProps.fallback && unit.keepPosPriority <= 0f && !unit.flags[(int)EUnitState.Retreating]
				    && relativeEnemyToAllyStrength > this.settings.enemiesStrengthFactorForFallBackMovement
				    && unit.target == null
				) {
					unit.aiData.manualFallbackTime = RuntimeVars.time + this.settings.delayAfterManualFallback;
					Planner.instance.ManualFallback(unit, this.settings.fallBackAIDuration);
				}
            }
		}

		/// <summary>
		/// Sweeps a four-point shape from the unit's width at massCenter to a width of twice radius
		/// at the far end, and adds multiplier once for each other unit whose rect overlaps it.
		/// Units in melee range are skipped unless skipMeleeCheck is set; cheaper distance checks
		/// run before the exact separating-axis test.
		/// </summary>
		private static Single RayCast(UnitModel data, UnitModel[] units, Int32 unitsCount,
			Vector3 dir, Single dist, Single radius, Single multiplier, Boolean skipMeleeCheck)
		{
			Single sum = 0;
			Single dataPosX = data.massCenter.x;
			Single dataPosZ = data.massCenter.z;
			Vector2 dataRect = data.rect.size;

			Single dataRectCenterX = dataRect.x*0.5f;

			Single dirX = dir.x;
			Single dirZ = dir.z;

			// The start corners sit half the unit's width to either side along the perpendicular
			// (-dirZ, dirX); the end corners sit radius to either side.
			raycastPoints[0].x = dataPosX - dirZ*dataRectCenterX;
			raycastPoints[1].x = dataPosX + dirZ*dataRectCenterX;
			raycastPoints[0].y = dataPosZ + dirX*dataRectCenterX;
			raycastPoints[1].y = dataPosZ - dirX*dataRectCenterX;

			Single raycastEndX = dataPosX + dirX*dist;
			Single raycastEndZ = dataPosZ + dirZ*dist;

			raycastPoints[2].x = raycastEndX - dirZ*radius;
			raycastPoints[3].x = raycastEndX + dirZ*radius;
			raycastPoints[2].y = raycastEndZ + dirX*radius;

			raycastPoints[3].y = raycastEndZ - dirX*radius;

			Single radiusOrUnitWidth = ( radius > dataRectCenterX ? radius : dataRectCenterX );
			for (Int32 unitIndex = unitsCount, i = 0; i < unitIndex; i++)
			{
				UnitModel unit = units[i];
				if (unit.id == data.id)
				{
					continue;
				}

				if (!skipMeleeCheck)
				{
					Boolean isInMeleeRange = false;
					for (Int32 j = 0; j < data.neighborsCount; j++)
					{
						Neighbor neighbor = data.neighbors[j];
						if (neighbor.unit.id == unit.id)
						{
							isInMeleeRange = (neighbor.inRangeArea & ERange.InMeleeAttackArea) == ERange.InMeleeAttackArea;
							break;
						}
					}

					if (isInMeleeRange)
					{
						continue;
					}
				}

				Vector2 unitCenter = unit.rect.center;
				Single diffX = unitCenter.x - dataPosX;
				Single diffZ = unitCenter.y - dataPosZ;

				// Units whose centre lies behind the start, or past the end along dir, are
				// skipped.
				if (diffX*dir.x + diffZ * dir.z < 0)
				{
					continue;
				}

				diffX = unitCenter.x - raycastEndX;
				diffZ = unitCenter.y - raycastEndZ;
				if (diffX*dir.x + diffZ * dir.z > 0)
				{
					continue;
				}

				// t is the centre's projection as a fraction of dist, clamped to [0, 1], which
				// gives the closest point on the segment.
				Single t = ((unitCenter.x - dataPosX)*dirX + (unitCenter.y - dataPosZ)*dirZ)/dist;
				if (t < 0)
				{
					t = 0;
				}
				else if (t > 1)
				{
					t = 1;
				}

				Single closePointX = dataPosX + t*dirX*dist;
				Single closePointZ = dataPosZ + t*dirZ*dist;

				Single diffDistX = unitCenter.x - closePointX;
				Single diffDistZ = unitCenter.y - closePointZ;

				// A unit is skipped when its centre lies farther from the segment than the larger
				// of radius and half the unit's width, plus the other unit's full rect width.
				if (diffDistX*diffDistX + diffDistZ*diffDistZ > (radiusOrUnitWidth+unit.rect.size.x)*(radiusOrUnitWidth+unit.rect.size.x))
				{
					continue;
				}

				Boolean hasIntersection = true;
				Int32 startPoint = 0, endPoint = 1;
				// On the first pass the axes come from the sweep shape's edges and on the second
				// from the unit rect's edges; any axis whose projections do not overlap proves the
				// shapes are apart.
				for (Int32 g = startPoint; g <= endPoint; g++)
				{
					Vector2[] p1;
					Vector2[] p2;
					if (g == startPoint)
					{
						p1 = raycastPoints;
						p2 = unit.rect.points;
					}
					else
					{
						p2 = raycastPoints;
						p1 = unit.rect.points;
					}
					for (Int32 k = 0; k < 4; ++k)
					{
						// + binds tighter than &, so n is (k + 1) & 3 and 3 wraps to 0.
						Int32 n = k + 1 & 3;

						Vector2 k1 = p1[k];
						Vector2 k2 = p1[n];
						Single edgeNormalY = k2.y - k1.y;
						Single edgeNormalX = k1.x - k2.x;

						Single currentMin = edgeNormalY*p1[0].x + edgeNormalX*p1[0].y;
						Single currentMax = currentMin;

						for (Int32 m = 1; m < 4; m++)
						{
							Vector2 p = p1[m];
							Single projection = edgeNormalY*p.x + edgeNormalX*p.y;
							if (projection < currentMin)
								currentMin = projection;
							if (projection > currentMax)
								currentMax = projection;
						}
						Single min = edgeNormalY*p2[0].x+edgeNormalX*p2[0].y, max = min;
						for (Int32 m = 0; m < 4; m++)
						{
							Vector2 p = p2[m];
							Single projection = edgeNormalY*p.x + edgeNormalX*p.y;
							if (projection < min) min = projection;
							if (projection > max) max = projection;
						}
						if (max < currentMin || min > currentMax)
						{
							hasIntersection = false;
							break;

						}
					}

					if (!hasIntersection)
					{
						break;
					}
				}

				if (hasIntersection)
				{
					sum += multiplier;
				}
			}

			return sum;
		}

		/// <summary>
		/// Matches goalObject by reference; with create true a missing goal is created and
		/// appended.
		/// </summary>
		public Goal GetGoalForObjective(IObjectAI objective, Boolean create)
		{
			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal goal = this.goals[i];
				if (goal != null && goal.goalObject == objective)
				{
					return goal;
				}
			}

			if (create)
			{
				return this.CreateGoalForObjective(objective);
			}

			return null;
		}

		/// <summary>
		/// Does not look for an existing goal, so callers check first. When full, goals grows by 50
		/// slots, while goalsToHandle stays at 256.
		/// </summary>
		public Goal CreateGoalForObjective(IObjectAI objective)
		{
			Goal newGoal = new Goal(this, objective);

			if (this.goalsCount == this.goals.Length)
			{
				//Resize on fly is necessary
				Array.Resize(ref this.goals, this.goals.Length + 50);
			}
			this.goals[this.goalsCount++] = newGoal;

			return newGoal;
		}

		/// <summary>
		/// Returns -1 when no goal targets the object.
		/// </summary>
		public Int32 GetGoalIndexForObjective(IObjectAI objective)
		{
			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				Goal goal = this.goals[i];
				if (goal != null && goal.goalObject == objective)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Every goal is cancelled through the planner as Done, and both goals and goalsToHandle
		/// are emptied.
		/// </summary>
		internal void CleanupGoals()
		{
			for (Int32 i = 0; i < this.goalsCount; i++)
			{
				CommanderPlanner.instance.Cancel(this.goals[i], EGoalState.Done);
				this.goals[i] = null;
			}

			this.goalsCount = 0;

			for (Int32 i = 0; i < this.goalsToHandleCount; i++)
			{
				this.goalsToHandle[i] = null;
			}

			this.goalsToHandleCount = 0;
		}

		/// <summary>
		/// Multipliers for the assault-related settings, written by UpdateOPData and read by
		/// UpdatePriority.
		/// </summary>
		private struct ObjectivePointsData
		{
			public Single aiObjectiveAssaultAmount;
			public Single aiObjectiveAssaultAmountMinGoalAward;
			public Single aiObjectiveAssaultAmountDistance;
			public Single aiObjectiveAssaultAmountRelativeStrength;
			public Single aiObjectiveAssaultAmountRiskFactor;
			public Single aiObjectiveAssaultAmountAltitudeFactor;
		}

		/// <summary>
		/// Orders goals by priority, highest first; equal priorities compare as 0, and Array.Sort
		/// is not stable, so tied goals can come out in any order.
		/// </summary>
		private class GoalsByPriorityComparerDesc : IComparer<Goal>
		{
			public Int32 Compare( Goal goal1, Goal goal2 )
			{
				if( goal1.priority == goal2.priority )
					return 0;
				return ( goal1.priority < goal2.priority ) ? 1 : -1;
			}
		}
	}
}
