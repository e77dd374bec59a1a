/*
 * Battle goal that is met while the named objective point belongs to the player's side. The point
 * is looked up by name in Start, so State and Message rely on Start having run.
 */
using I2.Loc;
using MapPoint;
using UnityEngine;

namespace BattleGoal
{
	public sealed class CaptureObjectivePoint : Base
	{
		[SerializeField]
		[ObjectivePoint]
		private string objectivePointName;

		private MapPoint.ObjectivePoint objectivePoint;

		public override bool State
		{
			get
			{
				return objectivePoint.Side == RuntimeVars.playerSide;
			}
		}

		public override string Message
		{
			get
			{
				return ScriptLocalization.Get("BattleGoal/CaptureObjectivePoint/Message").Replace("{[VALUE]}", objectivePoint.Name);
			}
		}

		private void Start()
		{
			objectivePoint = MapPoint.Manager<MapPoint.ObjectivesManager, MapPoint.ObjectivePoint, MapPoint.ObjectiveData>.instance.GetSceneOrBattlePoint(objectivePointName);
		}
	}
}
