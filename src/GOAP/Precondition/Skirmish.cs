/*
 * Fires at the unit's current Target when the unit is Reloaded, the target is in the range area or
 * sector and no friendly blocks the shot; otherwise NextAction returns null.
 */
namespace GOAP.Precondition
{
    using UnityEngine;
    using GOAP.Action;
    using GOAP.Condition;
    using GOAP.Target;

    public class Skirmish : ObjectsPool<Skirmish>, IPrecondition
    {
        UnitModel unit;

        public Skirmish()
        {
        }

        public static Skirmish Create(UnitModel unit)
        {
            var p = ObjectsPool<Skirmish>.Allocate();
            p.unit = unit;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                // unit.Target is read on every call, so the shot follows whatever target the unit
                // holds at that moment.
                if (unit.State(EUnitState.Reloaded)
                    && null != unit.Target
                    && unit.InArea(unit.Target, ERange.InRangeAttackArea | ERange.InRangeAttackSector)
                    && !unit.IsBlockedFriendlyFire(unit.Target))
                {
                    return unit.RangeAttackAction(unit.Target);
                }

                return null;
            }
        }
    }
}
