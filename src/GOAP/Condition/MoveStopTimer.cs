/*
 * Acts as a plain timer: Create stores the absolute finish time as the current RuntimeVars.time
 * plus the given duration. A zero or negative duration completes on the first check.
 */
namespace GOAP.Condition
{
    public class MoveStopTimer : ObjectsPool<MoveStopTimer>, ICondition
    {
        private float finishTime;

        public MoveStopTimer()
        {
        }

        public static MoveStopTimer Create(float time)
        {
            MoveStopTimer condition = Allocate();

            condition.finishTime = RuntimeVars.time + time;

            return condition;
        }

        public bool IsComplete()
        {
            return RuntimeVars.time >= finishTime;
        }
    }
}
