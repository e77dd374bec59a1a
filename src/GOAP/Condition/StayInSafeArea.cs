/*
 * A pooled condition that is complete when the point ahead of the unit, along dir scaled by the
 * given distance, has an enemy-to-ally relative strength above the commander's
 * enemiesStrengthFactorForFallBackMovement.
 */
namespace GOAP.Condition
{
    public class StayInSafeArea : ObjectsPool<StayInSafeArea>, ICondition
    {
        private UnitModel unit;
        private float enemiesDistanceThreshold;

        public static StayInSafeArea Create(UnitModel u, float enemiesDistanceThreshold)
        {
            var result = StayInSafeArea.Allocate();
            result.unit = u;
            result.enemiesDistanceThreshold = enemiesDistanceThreshold;
            return result;
        }

        public bool IsComplete()
        {
            // The probe point is the unit's position plus dir times enemiesDistanceThreshold, and
            // it is checked again on every call, so it moves with the unit.
            var tempDest = unit.Position + unit.dir * enemiesDistanceThreshold;
            var tempRelativeStrength = unit.aiData.commander.RelativeEnemyToAllyStrength(unit, tempDest);

            if (tempRelativeStrength > unit.aiData.commander.Settings.enemiesStrengthFactorForFallBackMovement)
            {
                return true;
            }

            return false;
        }
    }
}
