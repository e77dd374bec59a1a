/*
 * On the first Process only, sends each ally that is not locked, falling back, charging or already
 * in the goal's response area toward the goal with fire. It then returns 0 until every one of
 * those moves has reported completion.
 */
using GOAP.Target;

namespace GOAP.AI.Action
{
	public class MoveToGoal : GOAP.Action.BaseAction<MoveToGoal>
	{
		private Goal goal;

		/// <summary>
		/// unitsToMoveCount is orders issued minus completions reported through OnMoveComplete.
		/// </summary>
		private int unitsToMoveCount;

		private bool commandHasBeenGiven;

		public static MoveToGoal Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c)
		{
			MoveToGoal moveToGoal = ObjectsPool<MoveToGoal>.Allocate();
			moveToGoal.InitAction(p, c);
			moveToGoal.goal = g;
			moveToGoal.unitsToMoveCount = 0;
			moveToGoal.commandHasBeenGiven = false;
			return moveToGoal;
		}

		private void OnMoveComplete(UnitModel u, bool isCanceled)
		{
			unitsToMoveCount--;
		}

		protected override float Process(float dt)
		{
			if (!commandHasBeenGiven)
			{
				IObjectAI obj = goal.goalObject;
				UnitModel[] localAllies = goal.allies;
				int localAlliesCount = goal.alliesCount;
				// The arrival tolerance scales with the response radius. For example, a radius of
				// 50 and a defaultMovementAccuracy of 0.2 give 10.
				var accuracy = obj.ResponseAreaRadius * goal.aiCommander.Settings.defaultMovementAccuracy;
				for (int i = 0; i < localAlliesCount; i++)
				{
					UnitModel ally = localAllies[i];
					if (ally.Locked || ally.State(EUnitState.Fallback) || ally.State(EUnitState.Charging) || obj.IsUnitInAIResponseArea(ally))
					{
						continue;
					}

					ITarget target;
					if (obj is UnitModel enemy)
					{
						target = Unit.Create(ally, enemy, accuracy);
					}
					else
					{
						target = NavMeshPath.Create(ally, obj.Position, accuracy);
					}
					
                    Planner.instance.MoveToTargetWithFire(ally, target, OnMoveComplete);
					unitsToMoveCount++;
				}

				// The flag is set even when no ally was ordered; the count then stays 0 and
				// Process returns dt at once.
				commandHasBeenGiven = true;
			}

			if (unitsToMoveCount == 0)
			{
				return dt;
			}

			return 0f;
		}
	}
}
