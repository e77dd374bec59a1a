/*
 * Completes on melee contact, when the unit has no Target, or when that Target has left the unit's
 * ranged attack area.
 */
namespace GOAP.Condition
{
    public sealed class MeleeOrExitArea : ObjectsPool<MeleeOrExitArea>, ICondition
    {
        UnitModel unit;

        public MeleeOrExitArea()
        {
        }

        public static MeleeOrExitArea Create(UnitModel u)
        {
            MeleeOrExitArea condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
            if (unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true))
                return true;

            // The null check comes first, so InArea is never called with a null Target.
            return unit.Target == null || !unit.InArea(unit.Target, ERange.InRangeAttackArea);
        }

        /// <summary>
        /// Drops the unit reference before base.Release takes the instance back.
        /// </summary>
        public override void Release()
        {
            unit = null;
            base.Release();
        }
    }
}
