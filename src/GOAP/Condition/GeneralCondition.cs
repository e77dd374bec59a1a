/*
 * Completes for a general when the target is gone or is no longer on the general's side, when
 * enemies stand on the path to it, or when any unit enters the general's threat area.
 */
namespace GOAP.Condition
{
    public class GeneralCondition : ObjectsPool<GeneralCondition>, ICondition
    {
        GeneralModel general;
        UnitModel target;

        public GeneralCondition()
        {
        }

        public static GeneralCondition Create(GeneralModel u, UnitModel target)
        {
            GeneralCondition condition = Allocate();

            condition.general = u;
            condition.target = target;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || target.side != general.side ||
                UnitUtil.HasEnemiesOnPathToTarget(general, target) ||
                general.HasUnitsInArea(ERange.InThreatArea, true, true);
        }
    }
}
