/*
 * A pooled action with no unit: the first Process call consumes the frame by returning 0, and
 * later calls return all of dt.
 */
using GOAP.Precondition;
using GOAP.Condition;

namespace GOAP.Action {
	public class WaitOneFrame : BaseAction<WaitOneFrame> {
		bool isOver;

		public static WaitOneFrame Create()
		{
			WaitOneFrame action=ObjectsPool<WaitOneFrame>.Allocate();
			action.InitAction(null, null, null, false);
			action.isOver = false;
			return action;
		}

		protected override float Process(float dt) {
			dt = isOver ? dt : 0;
			isOver = true;

			return dt;
		}
	}
}
