/*
 * Completes for a scout when the target is gone, is no longer on the scout's side, or when a unit
 * enters the scout's melee attack area.
 */
namespace GOAP.Condition
{
    public class PushScoutsCancel : ObjectsPool<PushScoutsCancel>, ICondition
    {
        ScoutModel scout;
        UnitModel target;

        public PushScoutsCancel()
        {
        }

        public static PushScoutsCancel Create(ScoutModel u, UnitModel t)
        {
            PushScoutsCancel condition = Allocate();

            condition.scout = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || scout.side != target.side || scout.HasUnitsInArea(ERange.InMeleeAttackArea, true, true);
        }
    }
}
