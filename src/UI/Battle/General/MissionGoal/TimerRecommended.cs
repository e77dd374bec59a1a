/*
 * Makes the recommended-timer goal widget by passing "TimerRecommended" and the goal to
 * TimerBase's generic Create.
 */
namespace UI.Battle.General.MissionGoal
{
    public class TimerRecommended : TimerBase
    {
        public static TimerRecommended Create(global::MissionGoal.TimerRecommended goal)
        {
            return Create<TimerRecommended>("TimerRecommended", goal);
        }
    }
}
