/*
 * Ends holding when an enemy is in the melee attack area. It also ends when the unit took damage
 * last frame on melee side index 1, 2, 3 or 4 and an enemy in the response area targets this unit.
 */
namespace GOAP.Condition
{
    public class HoldCondition : ObjectsPool<HoldCondition>, ICondition
    {
        UnitModel unit;

        public HoldCondition()
        {
        }

        public static HoldCondition Create(UnitModel u)
        {
            HoldCondition condition = Allocate();

            condition.unit = u;

            return condition;
        }

        public bool IsComplete()
        {
            Neighbor[] enemies = unit.EnemiesInArea(ERange.InMeleeAttackArea);

            // The returned array ends at a null entry, so a non-null first slot means at least one
            // enemy is present.
            if (enemies[0] != null)
                return true;

            if (unit.lastFrameData.damage > 0)
            {
                if (unit.damagePerAttackSide[(int)EEnemySide.Melee, 4] > 0 ||
                    unit.damagePerAttackSide[(int)EEnemySide.Melee, 3] > 0 ||
                    unit.damagePerAttackSide[(int)EEnemySide.Melee, 2] > 0 ||
                    unit.damagePerAttackSide[(int)EEnemySide.Melee, 1] > 0)
                {
                    Neighbor[] enemiesMelee = unit.EnemiesInArea(ERange.InResponseArea);
                    int eindex = -1;

                    // The pre-increment starts the scan at index 0, and the loop stops at the
                    // first null entry.
                    while (enemiesMelee[++eindex] != null)
                    {
                        if (enemiesMelee[eindex].unit.target == unit)
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
