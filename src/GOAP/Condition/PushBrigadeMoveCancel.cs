/*
 * Completes for a brigade when the target is gone, is no longer on the brigade's side, or when
 * HasUnitsInArea finds a unit in the brigade's melee attack area.
 */
namespace GOAP.Condition
{
    public class PushBrigadeMoveCancel : ObjectsPool<PushBrigadeMoveCancel>, ICondition
    {
        BrigadeModel briagde;
        UnitModel target;

        public PushBrigadeMoveCancel()
        {
        }

        public static PushBrigadeMoveCancel Create(BrigadeModel u, UnitModel t)
        {
            PushBrigadeMoveCancel condition = Allocate();

            condition.briagde = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || target.Side != briagde.Side || briagde.HasUnitsInArea(ERange.InMeleeAttackArea, true, true);
        }
    }
}
