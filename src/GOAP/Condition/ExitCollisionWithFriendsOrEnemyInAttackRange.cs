/*
 * Completes when any corner of the unit's rectangle lies outside the playing field, when no
 * stationary ally in the melee area overlaps the unit's idle rectangle, or when UnitManager no
 * longer rates the unit a good target for unmerge.
 */
namespace GOAP.Condition
{
    public class ExitCollisionWithFriendsOrEnemyInAttackRange : ObjectsPool<ExitCollisionWithFriendsOrEnemyInAttackRange>, ICondition
    {
        private UnitModel unit;

        public ExitCollisionWithFriendsOrEnemyInAttackRange()
        {
        }

        public static ExitCollisionWithFriendsOrEnemyInAttackRange Create(UnitModel u)
        {
            ExitCollisionWithFriendsOrEnemyInAttackRange condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
            RotatedRect rect = unit.rect;

            // Each corner's 2D x becomes world x and its y becomes world z, with height 0, before
            // the field bounds test.
            for (int i = 0; i < 4; i++)
            {
                UnityEngine.Vector3 point = new UnityEngine.Vector3();

                point.x = rect.points[i].x;
                point.y = 0f;
                point.z = rect.points[i].y;

				if (!TerrainController.instance.InGameFieldBounds(point))
					return true;
            }

            Neighbor[] nbrs = unit.AlliesInArea(ERange.InMeleeAttackArea);
            int index = 0;

            // The ally array ends at its first null entry. The loop stops at the first idle ally
            // whose idle rectangle intersects the unit's, and index is left pointing at that ally.
            for (; nbrs[index] != null; index++)
            {
                UnitModel u = nbrs[index].unit;

                if (!u.IsMoving && RotatedRect.IsIntersecting(unit.idleRect.points, u.idleRect.points))
                    break;
            }

            // Reaching the null terminator means no overlapping idle ally was found.
            if (nbrs[index] == null)
                return true;
			
			return !UnitManager.instance.IsGoodTargetForUnmerge(unit);
        }
    }
}
