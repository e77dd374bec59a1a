/*
 * Orders a fallback for each unlocked ally in the goal's response area that has units in its
 * threat area and is not already falling back. It returns 0 while any ally was ordered or an
 * unlocked ally is still falling back, so the action lasts until the retreats end.
 */
namespace GOAP.AI.Action
{
	public class Fallback : GOAP.Action.BaseAction<Fallback>
	{
		private Goal goal;

		public static Fallback Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c)
		{
			Fallback fallback = ObjectsPool<Fallback>.Allocate();
			fallback.InitAction(p, c);
			fallback.goal = g;
			return fallback;
		}

		protected override float Process(float dt)
		{
			UnitModel[] array = goal.allies;
			int num = goal.alliesCount;
			for (int i = 0; i < num; i++)
			{
				UnitModel unitModel = array[i];
                if (goal.goalObject.IsUnitInAIResponseArea(unitModel) &&
                    !unitModel.Locked &&
                    !unitModel.State(EUnitState.Fallback) &&
                    unitModel.HasUnitsInArea(ERange.InThreatArea))
				{
                    Planner.instance.Fallback(unitModel);
                    dt = 0f;
                }
				else if (unitModel.State(EUnitState.Fallback) && !unitModel.Locked)
				{
					dt = 0f;
				}
			}

			return dt;
		}
	}
}
