/*
 * Completes as soon as HasUnitsInArea finds a unit in the area given to Create around the unit.
 * Create also stores whether captives are skipped, and that flag is passed straight to the query.
 */
namespace GOAP.Condition
{
    public class EnemyEnterArea : ObjectsPool<EnemyEnterArea>, ICondition
    {
        UnitModel unit;
        ERange area;
        bool skipCaptive;

        public EnemyEnterArea()
        {
        }

        public static EnemyEnterArea Create(UnitModel u, ERange area, bool skipCaptive = false)
        {
            EnemyEnterArea condition = Allocate();

            condition.unit = u;
            condition.area = area;
            condition.skipCaptive = skipCaptive;

            return condition;
        }

        public bool IsComplete()
        {
            return unit.HasUnitsInArea(area, true, skipCaptive);
        }
    }
}
