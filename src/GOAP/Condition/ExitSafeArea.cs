/*
 * Completes when a neighbor on another side, other than artillery, has the unit inside its ranged
 * attack area, or when a given target is gone or has joined the unit's side.
 */
namespace GOAP.Condition
{
    public class ExitSafeArea : ObjectsPool<ExitSafeArea>, ICondition
    {
        UnitModel unit;
        UnitModel target;

        public ExitSafeArea()
        {
        }

        public static ExitSafeArea Create(UnitModel u, UnitModel t)
        {
            ExitSafeArea condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            for (int i = 0; i < unit.neighborsCount; i++)
            {
                UnitModel u = unit.neighbors[i].unit;

                if (u.side == unit.side)
                    continue;

                bool artilleryCheck = u.kind != EUnitKind.Artillery;

                if (artilleryCheck && u.InArea(unit, ERange.InRangeAttackArea))
                    return true;
            }

            // With a null target only the neighbor scan counts, so if that scan finds nothing the
            // result is false.
            if (target != null)
                return !target.IsValid || target.side == unit.side;

            return false;
        }
    }
}
