using GOAP.Precondition;
using GOAP.Condition;

namespace GOAP.Action {
	/// <summary>
	/// Pooled base of the unit and commander actions. Run hands back the part of dt that Process
	/// did not use; time handed back means the action is over, and it completes and releases
	/// itself. A met condition cancels it. The precondition is asked for the action to run first.
	/// </summary>
	public abstract class BaseAction<T> : ObjectsPool<T>, IAction where T : BaseAction<T>, new() {
		protected UnitModel unit;
		IPrecondition precondition;
		ICondition condition;
		bool alwaysAskPrecondition;

		public event OnActionCompleteDelegate onActionComplete;

		public float Priority { get; set; }

		public bool AlwaysAskPrecondition {
			get { return alwaysAskPrecondition; }
		}

		public IAction PreconditionAction {
			get { return precondition != null ? precondition.NextAction : null; }
		}

		public bool CheckCompleteCondition {
			get { return condition != null && condition.IsComplete(); }
		}

		protected void InitAction(IPrecondition p, ICondition c, UnitModel u = null, bool alwaysAskPrecondition = false) {
			precondition = p;
			condition = c;
			unit = u;
			this.alwaysAskPrecondition = alwaysAskPrecondition;
			Priority = 0.0f;
			onActionComplete = null;
		}

		public float Run(float dt) {
			if (CheckCompleteCondition) {
				Cancel();
				return dt;
			}
			float leftTime = Process(dt);
			if (leftTime > 0.0f) {
				OnComplete(false);
			}
			return leftTime;
		}

		protected abstract float Process(float dt);

		public virtual void Cancel() {
			OnComplete(true);
		}

		protected virtual void OnComplete(bool isCanceled) {
			if (onActionComplete != null) {
				onActionComplete(unit, isCanceled);
			}
			Release();
		}

		public override void Release() {
			if (precondition != null) {
				precondition.Release();
				precondition = null;
			}
			if (condition != null) {
				condition.Release();
				condition = null;
			}
			onActionComplete = null;
			unit = null;
			base.Release();
		}
	}
}
