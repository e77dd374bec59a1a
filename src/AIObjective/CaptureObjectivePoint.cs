/*
 * An AI objective that holds while the named objective point is owned by the side opposite the
 * player.
 */
using MapPoint;
using UnityEngine;

namespace AIObjective
{
	public sealed class CaptureObjectivePoint: BaseObjective
	{
		[ObjectivePointAttribute]
		public string objectivePointName;
	    private ObjectivePoint objectivePoint;
	    private ESide aiSide;

	    public override bool State { get { return objectivePoint.Side == aiSide; } }

        /// <summary>
        /// Must run before State is read, because State dereferences objectivePoint.
        /// </summary>
        public override void Init()
	    {
	        base.Init();

            aiSide = ESideUtil.Opposite( RuntimeVars.playerSide );

            // An active point with this name takes precedence, and the scene or battle point is
            // used only when no active one is found.
            objectivePoint =
                    ObjectivesManager.instance.GetActivePoint( objectivePointName ) ??
                    ObjectivesManager.instance.GetSceneOrBattlePoint( objectivePointName );
        }
	}
}
