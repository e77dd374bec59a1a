/*
 * Completes when the unit's InBounds equals the value given to Create. The same class can
 * therefore wait either for the unit to enter the bounds or for it to leave them.
 */
namespace GOAP.Condition
{
    public class InBoundsValue : ObjectsPool<InBoundsValue>, ICondition
    {
        private UnitModel unit;
        private bool val;

        public InBoundsValue()
        {
        }

        public static InBoundsValue Create(UnitModel unit, bool val)
        {
            InBoundsValue condition = Allocate();

            condition.unit = unit;
            condition.val = val;

            return condition;
        }

        public bool IsComplete()
        {
            return unit.InBounds == val;
        }
    }
}
