/*
 * Ends a move toward a ranged target when the shared cancel test fires or the target enters the
 * ranged attack area. With checkEnemyStrengh set, it also looks at the ground ahead, one effective
 * range short of the target.
 */
using UnityEngine;

namespace GOAP.Condition
{
    public class PlayerRangeAttackFireMoveCancel : ObjectsPool<PlayerRangeAttackFireMoveCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;
        private bool checkEnemyStrengh;

        public PlayerRangeAttackFireMoveCancel()
        {
        }

        public static PlayerRangeAttackFireMoveCancel Create(UnitModel u, UnitModel t, bool checkEnemyStrengh)
        {
            PlayerRangeAttackFireMoveCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;
            condition.checkEnemyStrengh = checkEnemyStrengh;

            return condition;
        }

        public bool IsComplete()
        {
            bool cancel = UnitUtil.PlayerRangeAttackCancel(unit, target, false, unit.kind == EUnitKind.Skirmish) || unit.InArea(target, ERange.InRangeAttackArea);

            if (!cancel && checkEnemyStrengh)
            {
                Vector3 dir = target.Position - unit.Position;
                // p lies effectiveRange short of the target, on the line from the unit. For
                // example, a target 100 away with a range of 60 puts p 40 along that line.
                Vector3 p = unit.Position + dir.normalized * (dir.magnitude - unit.effectiveRange);

                // Skirmish units check for enemies on the path instead of measuring strength at p.
                if (unit.kind == EUnitKind.Skirmish)
                    return UnitUtil.HasEnemiesOnPathToTarget(unit, target);

                // Other units complete when UnitToEnemiesStrength at p falls below
                // chaseStrengthFactor; a value exactly equal to it keeps the move going.
                return UnitManager.instance.UnitToEnemiesStrength(unit, p) < UnitPreference.instance.chaseStrengthFactor;
            }

            return cancel;
        }
    }
}
