/*
 * Completes when the target is gone or on the unit's side, when the unit has melee contact, or
 * when InArea accepts the target for the combined ranged attack area and sector mask. The target's
 * visibility is not checked.
 */
namespace GOAP.Condition
{
    public class ReadyToAttackOrMeleeOrDeadOrExitResponse : ObjectsPool<ReadyToAttackOrMeleeOrDeadOrExitResponse>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;

        public ReadyToAttackOrMeleeOrDeadOrExitResponse()
        {
        }

        public static ReadyToAttackOrMeleeOrDeadOrExitResponse Create(UnitModel u, UnitModel t)
        {
            ReadyToAttackOrMeleeOrDeadOrExitResponse condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || unit.side == target.side || unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true) ||
				unit.InArea(target, ERange.InRangeAttackArea | ERange.InRangeAttackSector);
        }
    }
}
