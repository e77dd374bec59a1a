/*
 * A pooled condition that is complete while the unit's flag for the given state equals the
 * requested value.
 */
namespace GOAP.Condition
{
    public class UnitStateValue : ObjectsPool<UnitStateValue>, ICondition
    {
        private bool[] flags;
        private int state;
        private bool value;

        public static UnitStateValue Create(UnitModel unit, EUnitState state, bool value)
        {
            var result = UnitStateValue.Allocate();
            // The flags array is read again at each IsComplete, so the result follows the unit's
            // current state and not the state at Create.
            result.flags = unit.flags;
            result.state = (int)state;
            result.value = value;
            return result;
        }

        public bool IsComplete()
        {
            return flags[state] == value;
        }
    }
}
