/*
 * A pooled condition that ends a wavering fall-back. It completes at once when HasUnitsInArea
 * finds nothing in the given area. Otherwise it holds for fallBackDuration after creation, and
 * after that it completes as soon as morale is above completeMoraleValue.
 */
namespace GOAP.Condition
{
    public class WaveringFallbackInterruption : ObjectsPool<WaveringFallbackInterruption>, ICondition
    {
        private float finishTime;
        private UnitModel unit;
        private ERange actualArea;
        private float completeMoraleValue;

        public static WaveringFallbackInterruption Create(UnitModel u, ERange actualArea, float completeMoraleValue)
        {
            var result = WaveringFallbackInterruption.Allocate();
            // The deadline is fixed at creation from RuntimeVars.time.
            result.finishTime = RuntimeVars.time + UnitPreference.instance.specialModifiers.fallBackDuration;
            result.unit = u;
            result.actualArea = actualArea;
            result.completeMoraleValue = completeMoraleValue;
            return result;
        }

        public bool IsComplete()
        {
            if (!unit.HasUnitsInArea(actualArea, true))
            {
                return true;
            }

            // Before the deadline, only the empty-area check can complete the condition. With a
            // duration of 5 created at time 10, a check at time 12 with units still in the area
            // returns false whatever the morale.
            if (RuntimeVars.time < finishTime)
            {
                return false;
            }

            if (unit.morale > completeMoraleValue)
            {
                return true;
            }
            return false;
        }
    }
}
