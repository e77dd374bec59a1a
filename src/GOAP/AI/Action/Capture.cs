/*
 * Once the goal object belongs to the commander's side, trims the goal's allies to a single unit
 * to hold it, or idles a lone ally. It returns 0 while the object belongs to another side, which
 * keeps the action running.
 */
using System;
using UnityEngine;

namespace GOAP.AI.Action
{
	public class Capture : GOAP.Action.BaseAction<Capture>
	{
		private Goal goal;

		public static Capture Create(Goal g, GOAP.Precondition.IPrecondition p, GOAP.Condition.ICondition c)
		{
			Capture capture = ObjectsPool<Capture>.Allocate();
			capture.InitAction(p, c);
			capture.goal = g;
			return capture;
		}

        protected override float Process(float dt)
        {
            var side = goal.goalObject.Side;
            if (side != goal.aiCommander.side)
            {
                return 0f;
            }

            var localAllies = goal.allies;
            var localAlliesCount = goal.alliesCount;
            // An empty goal only logs a warning and passes dt through.
            if (localAlliesCount == 0)
            {
                Debug.LogWarning("Not canceled action for empty goal = " + goal + " / " + goal.goalResolutionType + " / " + goal.state);
                return dt;
            }

            // With several allies, the weakest one that is not locked, artillery or charging and
            // is inside the response area is kept, with ties going to the first. For example,
            // strengths 5, 3, 3 keep the second ally. If none qualify, the goal is left as it is.
            if (localAlliesCount > 1)
            {
                UnitModel useForTheGoal = null;
                var focusedStrength = float.MaxValue;
                for (var i = 0; i < localAlliesCount; i++)
                {
                    var ally = localAllies[i];
                    if (ally.Locked || ally.kind == EUnitKind.Artillery || ally.flags[(int) EUnitState.Charging] ||
                        !goal.goalObject.IsUnitInAIResponseArea(ally))
                    {
                        continue;
                    }

                    var allyStrength = ally.Strength;
                    if (useForTheGoal == null || allyStrength < focusedStrength)
                    {
                        focusedStrength = allyStrength;
                        useForTheGoal = ally;
                    }
                }

                if (useForTheGoal != null)
                {
                    goal.LeaveOnlyOne(useForTheGoal);
                }
            }
            else
            {
                // A lone ally is idled unless it is locked, artillery or Charging.
                var unitModel = localAllies[0];
                if (unitModel.Locked || unitModel.kind == EUnitKind.Artillery || unitModel.flags[(int) EUnitState.Charging])
                {
                    return dt;
                }

                unitModel.Idle();
                return 0f;
            }

            return 0f;
        }
	}
}
