/*
 * Completes when the target is gone, is hidden, is on the unit's side, has units in its own melee
 * attack area, or has enemies on the path to it.
 */
namespace GOAP.Condition
{
    public class EnterAreaOrDeadOrSurrendered : ObjectsPool<EnterAreaOrDeadOrSurrendered>, ICondition
    {
        UnitModel unit;
        UnitModel target;

        public EnterAreaOrDeadOrSurrendered()
        {
        }

        public static EnterAreaOrDeadOrSurrendered Create(UnitModel u, UnitModel t)
        {
            EnterAreaOrDeadOrSurrendered condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return IsComplete(unit, target);
        }

        /// <summary>
        /// Being static, this test can also run without a pooled instance. The path check is made
        /// for every unit, with no IsUnderAIControl gate.
        /// </summary>
        public static bool IsComplete(UnitModel unit, UnitModel target)
        {
            return !target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] || unit.side == target.side ||
                target.HasUnitsInArea(ERange.InMeleeAttackArea, false) || UnitUtil.HasEnemiesOnPathToTarget(unit, target);
        }
    }
}
