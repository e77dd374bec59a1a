/*
 * Pooled planner action that has the unit manager kill its unit immediately when executed; it
 * counts as valid only while that unit is alive and drops the unit on release.
 */
namespace GOAP
{
	namespace PlannerAction
	{
		public class KillUnit : PlannerAction<KillUnit>
		{
			UnitModel model;

			public override bool IsValid {
				get {
					return model.IsAlive;
				}
			}

			public static KillUnit Create (UnitModel model)
			{
				KillUnit plannerAction = ObjectsPool<KillUnit>.Allocate ();
				plannerAction.model = model;
				return plannerAction;
			}
			
			public override void Execute ()
			{
				MonoBehaviourSingleton<UnitManager>.instance.KillUnitImmediate (model);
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
