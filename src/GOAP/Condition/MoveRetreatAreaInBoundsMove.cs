/*
 * Puts a time limit on a move. It completes once MAX_DURATION units of RuntimeVars.time have
 * passed since Create, or once the model's inBounds field turns false.
 */
namespace GOAP.Condition
{
    public sealed class MoveRetreatAreaInBoundsMove : ObjectsPool<MoveRetreatAreaInBoundsMove>, ICondition
    {
        const float MAX_DURATION = 20f;
        private float finishTime;
        private UnitModel model;

        public MoveRetreatAreaInBoundsMove()
        {
        }

        public static MoveRetreatAreaInBoundsMove Create(UnitModel model)
        {
            MoveRetreatAreaInBoundsMove condition = Allocate();

            // The deadline is fixed at creation. For example, an instance created at time 100
            // completes at time 120 at the latest.
            condition.finishTime = RuntimeVars.time + MAX_DURATION;
            condition.model = model;

            return condition;
        }

        public bool IsComplete()
        {
            return RuntimeVars.time >= finishTime || !model.inBounds;
        }

        /// <summary>
        /// Clears the model reference before base.Release takes the instance back.
        /// </summary>
        public override void Release()
        {
            model = null;
            base.Release();
        }
    }
}
