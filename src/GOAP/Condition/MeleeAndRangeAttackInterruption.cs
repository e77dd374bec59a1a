/*
 * Completes only when no unit is in the melee attack area and the unit is not in the Reloaded
 * state. Either one alone keeps the attack going.
 */
namespace GOAP.Condition
{
	public class MeleeAndRangeAttackInterruption : ObjectsPool<MeleeAndRangeAttackInterruption>, ICondition
	{
		UnitModel unit;

		public MeleeAndRangeAttackInterruption()
		{
		}

		public static MeleeAndRangeAttackInterruption Create(UnitModel u)
		{
			MeleeAndRangeAttackInterruption condition = Allocate();

			condition.unit = u;

			return condition;
		}

		public bool IsComplete()
		{
			return !unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true) && !unit.State(EUnitState.Reloaded);
		}
	}
}
