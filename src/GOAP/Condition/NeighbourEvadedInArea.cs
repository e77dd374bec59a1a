/*
 * Completes when the target is gone, has joined the unit's side, or is no longer inside the given
 * area relative to the unit. The target's VisibleToEnemy flag is not checked here.
 */
namespace GOAP.Condition
{
    public class NeighbourEvadedInArea : ObjectsPool<NeighbourEvadedInArea>, ICondition
    {
        UnitModel unit;
        UnitModel target;
        ERange area;

        public NeighbourEvadedInArea()
        {
        }

        public static NeighbourEvadedInArea Create(UnitModel unit, UnitModel target, ERange area)
        {
            NeighbourEvadedInArea condition = Allocate();

            condition.unit = unit;
            condition.target = target;
            condition.area = area;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || unit.side == target.side || !unit.InArea(target, area);
        }
    }
}
