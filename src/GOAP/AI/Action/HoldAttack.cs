/*
 * Idles the first ally that is not locked, falling back or charging, is below the steady morale
 * threshold, and is not already idle. It returns 0 after that single order, so other allies are
 * handled on later ticks. With no such ally, dt passes through.
 */
namespace GOAP.AI.Action
{
	public class HoldAttack : GOAP.Action.BaseAction<HoldAttack>
	{
		private Goal goal;

		public static HoldAttack Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c)
		{
			HoldAttack holdAttack = ObjectsPool<HoldAttack>.Allocate();
			holdAttack.InitAction(p, c);
			holdAttack.goal = g;
			return holdAttack;
		}

		protected override float Process(float dt)
		{
            var localAllies = goal.allies;
            var localAlliesCount = goal.alliesCount;
            var alliesMoraleThresholdToFight = MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.steady;
			for (var i = 0; i < localAlliesCount; i++)
			{
				var unitModel = localAllies[i];
				if (unitModel.Locked || unitModel.State(EUnitState.Fallback) || unitModel.State(EUnitState.Charging))
				{
					continue;
				}

				if (unitModel.morale < alliesMoraleThresholdToFight && !unitModel.State(EUnitState.Idle))
				{
					unitModel.Idle();
					return 0f;
				}
			}

			return dt;
		}
	}
}
