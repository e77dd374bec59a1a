/*
 * Completes when the target leaves the unit's ranged attack zone, or when the shared cancel test
 * fires with both flags off.
 */
namespace GOAP.Condition
{
    public class RangeAttackInterruption : ObjectsPool<RangeAttackInterruption>, ICondition
    {
        UnitModel unit;
        UnitModel target;

        public RangeAttackInterruption()
        {
        }

        public static RangeAttackInterruption Create(UnitModel u, UnitModel t)
        {
            RangeAttackInterruption condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            ERange ar = ERange.InRangeAttackArea;

            // A unit without a fortification has the attack sector added to the mask. A fortified
            // unit is tested against the area flag alone.
            if (unit.Fortification == null)
                ar |= ERange.InRangeAttackSector;

			return !unit.InArea(target, ar) ||
                UnitUtil.PlayerRangeAttackCancel(unit, target, false, false);
        }

        /// <summary>
        /// Clears both references before base.Release takes the instance back.
        /// </summary>
        public override void Release()
        {
            unit = null;
            target = null;
            base.Release();
        }
    }
}
