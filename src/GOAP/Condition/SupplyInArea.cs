/*
 * A pooled condition that is complete as soon as UnitManager.NearestSupply finds any supply for
 * the unit.
 */
namespace GOAP.Condition
{
    public class SupplyInArea : ObjectsPool<SupplyInArea>, ICondition
    {
        private UnitModel unit;

        public static SupplyInArea Create(UnitModel u)
        {
            var result = SupplyInArea.Allocate();
            result.unit = u;
            return result;
        }

        public bool IsComplete()
        {
            var tempSupply = UnitManager.instance.NearestSupply(unit);
            return tempSupply != null;
        }
    }
}
