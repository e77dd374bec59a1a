/*
 * Completes when morale is at or below the wavering threshold or, for an AI-controlled unit only,
 * when the unit's initial position is locked for it.
 */
namespace GOAP.Condition
{
    public class HoldPlaceholderCondition : ObjectsPool<HoldPlaceholderCondition>, ICondition
    {
        UnitModel unit;

        public HoldPlaceholderCondition()
        {
        }

        public static HoldPlaceholderCondition Create(UnitModel u)
        {
            // A unit not under AI control is logged, but the condition is still built for it.
            if (!u.IsUnderAIControl)
                UnityEngine.Debug.Log(u);

            HoldPlaceholderCondition condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
            float wavering = UnitPreference.instance.moraleThreshold.wavering;

            return unit.morale <= wavering || unit.IsUnderAIControl && UnitManager.instance.IsLocationLockedForUnit(unit, unit.initialPos);
        }
    }
}
