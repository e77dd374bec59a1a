/*
 * Ends a move after a fixed duration, or earlier depending on the mode chosen. With
 * checkThreatRange set, it ends once the threat area is empty; otherwise it ends when the
 * commander's relative enemy-to-ally strength at the unit's position drops low enough.
 */
namespace GOAP.Condition
{
    public class MoveStopTimerOrResponseAreaOrMapBorders : ObjectsPool<MoveStopTimerOrResponseAreaOrMapBorders>, ICondition
    {
        private float startTime;
        private float duration;
        private UnitModel unit;
        private bool checkThreatRange;

        public MoveStopTimerOrResponseAreaOrMapBorders()
        {
        }

        public static MoveStopTimerOrResponseAreaOrMapBorders Create(UnitModel u, float time, bool checkThreatRange)
        {
            MoveStopTimerOrResponseAreaOrMapBorders condition = Allocate();

            condition.startTime = RuntimeVars.time;
            condition.duration = time;
            condition.unit = u;
            condition.checkThreatRange = checkThreatRange;

            return condition;
        }

        public bool IsComplete()
        {
            float time = RuntimeVars.time;
            float diff = time - startTime;

            // Time is measured from startTime. For example, a duration of 5 created at time 10
            // completes from time 15 on.
            if (diff >= duration)
                return true;

            if (checkThreatRange)
                return !unit.HasUnitsInArea(ERange.InThreatArea, true);

            // Completes when relative strength is below 90 percent of the fall-back factor. For
            // example, with a factor of 2 the strength must be under 1.8.
            float strength = unit.aiData.commander.RelativeEnemyToAllyStrength(unit, unit.Position);

            return strength < .9f * unit.aiData.commander.Settings.enemiesStrengthFactorForFallBackMovement;
        }
    }
}
