/*
 * A pooled condition that records the unit's Surrendered flag at creation. It completes when that
 * flag changes, or when the unit's IsValid becomes false.
 */
namespace GOAP.Condition
{
    public class UnitNotValid : ObjectsPool<UnitNotValid>, ICondition
    {
        private UnitModel unit;
        private bool surrenderState;

        public static UnitNotValid Create(UnitModel unit)
        {
            var result = Allocate();
            result.unit = unit;
            result.surrenderState = unit.flags[(int) EUnitState.Surrendered];
            return result;
        }

        public bool IsComplete()
        {
            // A change in either direction counts, so a unit that stops being surrendered also
            // completes the condition.
            if (unit.flags[(int) EUnitState.Surrendered] != surrenderState)
            {
                return true;
            }

            return !unit.IsValid;
        }
    }
}
