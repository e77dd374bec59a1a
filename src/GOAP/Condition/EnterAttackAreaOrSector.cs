/*
 * Completes once HasUnitsInArea finds a unit in the unit's attack response area. No target is
 * stored and no sector is tested, so the result depends only on that single query.
 */
namespace GOAP.Condition
{
    public class EnterAttackAreaOrSector : ObjectsPool<EnterAttackAreaOrSector>, ICondition
    {
        private UnitModel unit;

        public EnterAttackAreaOrSector()
        {
        }

        public static EnterAttackAreaOrSector Create(UnitModel u)
        {
            EnterAttackAreaOrSector condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
			if (unit.HasUnitsInArea(ERange.InAttackResponseArea, true))
				return true;

            return false;
        }
    }
}
