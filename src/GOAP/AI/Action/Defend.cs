namespace GOAP.AI.Action
{
	/// <summary>
	/// This is a trigger action for the defensive counter attack - make all units Idle if the conditions are met.
	/// </summary>
	public class Defend : GOAP.Action.BaseAction<Defend>
	{
		private Goal goal;

		public static Defend Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c = null)
		{
			Defend defend = ObjectsPool<Defend>.Allocate();
			defend.InitAction(p, c);
			defend.goal = g;
			return defend;
		}

		/// <summary>
		/// Only allies inside the response area are idled. Units already idle are not re-ordered,
		/// and the action always returns 0.
		/// </summary>
		protected override float Process(float dt)
		{
			UnitModel[] array = goal.allies;
			int num = goal.alliesCount;
			for (int i = 0; i < num; i++)
			{
				if (goal.goalObject.IsUnitInAIResponseArea(array[i]))
				{
					UnitModel unitModel = array[i];
					if (!unitModel.State(EUnitState.Idle))
					{
						unitModel.Idle();
					}
				}
			}

			return 0f;
		}
	}
}
