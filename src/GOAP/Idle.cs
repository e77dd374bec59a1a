/*
 * Pooled planner action that idles its unit when executed and counts as valid only while that unit
 * is alive; the unit reference is cleared on release.
 */
using GOAP.Condition;

namespace GOAP
{
	namespace PlannerAction
	{
		public class Idle : PlannerAction<Idle>
		{
			UnitModel model;

			public override bool IsValid {
				get {
					return model.IsAlive;
				}
			}
			
			public static Idle Create (UnitModel model)
			{
				Idle plannerAction = ObjectsPool<Idle>.Allocate ();
				plannerAction.model = model;
				return plannerAction;
			}
			
			public override void Execute ()
			{
				model.Idle();
				base.Execute ();
			}

			public override void Release ()
			{
				model = null;
				base.Release ();
			}
		}
	}
}
