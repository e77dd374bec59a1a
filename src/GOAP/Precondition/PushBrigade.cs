/*
 * Walks a brigade to a friendly unit on the same side and queues a merge once the two are close.
 * NextAction returns null in these cases: the brigade has units in melee range, the target cannot
 * be resolved or is on another side, the combined HP would pass the division maximum, or the
 * target is not a division while the brigade's division still exists. Within 15 units it queues
 * the PushBrigade planner action and returns a DummyAction; otherwise it walks toward the target.
 */
using UnityEngine;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using GOAP.PlannerAction;

namespace GOAP.Precondition
{
    public class PushBrigade : ObjectsPool<PushBrigade>, IPrecondition
    {
        BrigadeModel brigade;
        UnitModel targetUnit;

        public PushBrigade()
        {
        }

        public static PushBrigade Create(BrigadeModel brigade, UnitModel targetUnit)
        {
            var p = ObjectsPool<PushBrigade>.Allocate();
            p.brigade = brigade;
            p.targetUnit = targetUnit;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                if (brigade.HasUnitsInArea(ERange.InMeleeAttackArea, true, true))
                {
                    return null;
                }

                if (!targetUnit.IsValid)
                {
                    // An invalid reference is looked up again by id. The lookup can yield null,
                    // which the next check handles.
                    targetUnit = MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(targetUnit.id);
                }

                // HP example: 600 plus 500 against a maxHp of 1000 exceeds the cap, so no merge is
                // attempted.
                if (targetUnit == null 
                    || !targetUnit.IsValid 
                    || targetUnit.Side != brigade.Side
                    || targetUnit.HP + brigade.HP > Config.gameSettings.divisionSettings.maxHp)
                {
                    return null;
                }

                // brigades can merge if target is division or
                // brigade has no valid division
                if (!(targetUnit is DivisionModel) 
                    && null != MonoBehaviourSingleton<UnitManager>.instance.GetUnit(brigade.DivisionId))
                {
                    return null;
                }

                // The walk Move below stops at 10, inside this 15 threshold.
                if (targetUnit.Distance(brigade) <= 15f)
                {
                    MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(PlannerAction.PushBrigade.Create(brigade, targetUnit.id));
                    return DummyAction.Create(brigade, null, null, true, true);
                }

                var move = Unit.Create(brigade, targetUnit, 10, default(Vector2));
                var cond = GOAP.Condition.PushBrigadeMoveCancel.Create(brigade, targetUnit);
                return Move.Create(brigade, move, null, cond, null, false, EMovementMode.Walk, brigade.formation);
            }
        }

        public override void Release()
        {
            // Both references are dropped so the pooled instance holds no models.
            brigade = null;
            targetUnit = null;
            base.Release();
        }
    }
}
