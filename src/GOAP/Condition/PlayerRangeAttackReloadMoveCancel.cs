/*
 * Ends a move toward a ranged target when the shared cancel test fires or InAnyArea places the
 * target in the ranged attack area. With checkEnemyStrengh set, it also tests the point one
 * effective range short of the target.
 */
using UnityEngine;

namespace GOAP.Condition
{
    public class PlayerRangeAttackReloadMoveCancel : ObjectsPool<PlayerRangeAttackReloadMoveCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;
        private bool checkEnemyStrengh;

        public PlayerRangeAttackReloadMoveCancel()
        {
        }

        public static PlayerRangeAttackReloadMoveCancel Create(UnitModel u, UnitModel t, bool checkEnemyStrengh)
        {
            PlayerRangeAttackReloadMoveCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;
            condition.checkEnemyStrengh = checkEnemyStrengh;

            return condition;
        }

        public bool IsComplete()
        {
            bool cancel = UnitUtil.PlayerRangeAttackCancel(unit, target, false, unit.kind == EUnitKind.Skirmish) ||
                unit.InAnyArea(target, ERange.InRangeAttackArea);

            if (!cancel && checkEnemyStrengh)
            {
                Vector3 dir = target.Position - unit.Position;
                // For a target 100 away and an effectiveRange of 60, p lies 40 along the line from
                // the unit.
                Vector3 p = unit.Position + dir.normalized * (dir.magnitude - unit.effectiveRange);

                // Skirmish units stop as soon as enemies are on the path, whatever the strength at
                // p.
                if (unit.kind == EUnitKind.Skirmish)
                    return UnitUtil.HasEnemiesOnPathToTarget(unit, target);

                // Other units stop when enemy strength at p is below chaseStrengthFactor; equal
                // strength keeps them moving.
                return UnitManager.instance.UnitToEnemiesStrength(unit, p) < UnitPreference.instance.chaseStrengthFactor;
            }

            return cancel;
        }
    }
}
