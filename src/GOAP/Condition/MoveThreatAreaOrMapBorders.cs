/*
 * Completes once HasUnitsInArea finds no unit in the unit's threat area. The only test made is
 * that area query.
 */
namespace GOAP.Condition
{
    public class MoveThreatAreaOrMapBorders : ObjectsPool<MoveThreatAreaOrMapBorders>, ICondition
    {
        UnitModel unit;

        public MoveThreatAreaOrMapBorders()
        {
        }

        public static MoveThreatAreaOrMapBorders Create(UnitModel u)
        {
            MoveThreatAreaOrMapBorders condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
            return !unit.HasUnitsInArea(ERange.InThreatArea, true);
        }
    }
}
