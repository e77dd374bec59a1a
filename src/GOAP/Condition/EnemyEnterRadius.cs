/*
 * Completes as soon as HasUnitsInRadius reports a unit within the fixed radius given to Create.
 * The two true arguments are passed on unchanged.
 */
namespace GOAP.Condition
{
    public class EnemyEnterRadius : ObjectsPool<EnemyEnterRadius>, ICondition
    {
        UnitModel unit;
        float radius;

        public EnemyEnterRadius()
        {
        }

        public static EnemyEnterRadius Create(UnitModel u, float radius)
        {
            EnemyEnterRadius condition = Allocate();

            condition.unit = u;
            condition.radius = radius;

            return condition;
        }

        public bool IsComplete()
        {
            return unit.HasUnitsInRadius(radius, true, true);
        }
    }
}
