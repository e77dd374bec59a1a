/*
 * Makes the mandatory-timer goal widget by passing "TimerMandatory" and the goal to TimerBase's
 * generic Create.
 */
namespace UI.Battle.General.MissionGoal
{
    public class TimerMandatory : TimerBase
    {
        public static TimerMandatory Create(global::MissionGoal.TimerMandatory goal)
        {
            return Create<TimerMandatory>("TimerMandatory", goal);
        }
    }
}
