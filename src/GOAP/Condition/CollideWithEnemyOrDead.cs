/*
 * Decides when a unit should stop moving against its chosen enemy. Create fills a pooled instance
 * with the unit, the target, two option flags and a start time, and IsComplete is polled after
 * that. Checks run in a fixed order: the target is gone, the unit is in melee contact or on the
 * same side, the target has left the ranged area or sector, a closer visible enemy is worth
 * switching to, the target was set by the user, and finally whether enemies block the path.
 */
using UnityEngine;

namespace GOAP.Condition
{
    public class CollideWithEnemyOrDead : ObjectsPool<CollideWithEnemyOrDead>, ICondition
    {
        UnitModel unit;
        UnitModel target;
        bool checkAttackArea;
        bool checkForBetterTarget;
        /// <summary>
        /// Set to the creation time, so no switch to a better target can happen until
        /// targetSwitchDelay has passed since Create.
        /// </summary>
        float lastTargetSwitchTime;

        public CollideWithEnemyOrDead()
        {
        }

        public static CollideWithEnemyOrDead Create(UnitModel u, UnitModel t, bool checkAttackArea = false, bool checkForBetterTarget = false)
        {
            CollideWithEnemyOrDead condition = Allocate();

            condition.unit = u;
            condition.target = t;
            condition.checkAttackArea = checkAttackArea;
            condition.checkForBetterTarget = checkForBetterTarget;
            condition.lastTargetSwitchTime = RuntimeVars.time;

            return condition;
        }

        public bool IsComplete()
        {
            if (!target.IsValid || unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true))
                return true;

            if (target.side == unit.side)
                return true;

            if (checkAttackArea)
            {
                bool inSector = unit.InArea(target, ERange.InRangeAttackSector);
                bool inArea = unit.InArea(target, ERange.InRangeAttackArea);

                if (!inArea || !inSector)
                    return true;
            }

			if (checkForBetterTarget)
			{
				Neighbor mostVisible = unit.MostVisibleEnemy;

				if (mostVisible != null && mostVisible.unit != target)
				{
					float time = RuntimeVars.time;
					float dist = unit.Distance(target);

					// For example, with a distance threshold of 0.8 and the current target 100
					// away, an enemy 70 away qualifies (70 < 80), provided it is farther than
					// targetSwitchMinDistance.
					if (time - lastTargetSwitchTime > UnitPreference.instance.specialModifiers.targetSwitchDelay && mostVisible.dist < dist * UnitPreference.instance.specialModifiers.targetSwitchDistanceThreshold && mostVisible.dist > UnitPreference.instance.specialModifiers.targetSwitchMinDistance)
					{
						lastTargetSwitchTime = time;
						return true;
					}
				}
			}

            // For a user-set target that is a poor melee match, the result depends only on whether
            // the target is still visible to its enemies.
            if (unit.State(EUnitState.TargetSetByUser) && !UnitManager.instance.IsGoodAsMeleeTargetFor(unit, target))
                return !target.State(EUnitState.VisibleToEnemy);

            // A unit not under AI control is never stopped because enemies block its path.
            if (!unit.IsUnderAIControl)
                return false;

            return UnitUtil.HasEnemiesOnPathToTarget(unit, target);
        }
    }
}
