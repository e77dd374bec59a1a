/*
 * Battle goal that is met when a given template's unit is on the player's side. The template's
 * string id becomes a numeric id. The unit is then searched for among active units, then pending
 * reinforcements, then battle units, and the first place that has it decides. A unit found nowhere
 * counts as not captured.
 */
using GOAP;
using I2.Loc;
using UnityEngine;

namespace BattleGoal
{
	public sealed class CaptureUnit : Base
	{
		[SerializeField]
		private UnitTemplate unit;

		public override bool State
		{
			get
			{
				uint id = IDManager.instance.ReserveID(unit.StrId);
				UnitModel containsUnit = MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(id);
				if (containsUnit != null)
				{
					return containsUnit.Side == RuntimeVars.playerSide;
				}
				UnitModelInitData containsUnit2 = ReinforcementsController.instance.GetContainsUnit(id);
				if (containsUnit2 != null)
				{
					return containsUnit2.Side == RuntimeVars.playerSide;
				}
				BattleUnit containsUnit3 = BattleController.instance.GetContainsUnit(id);
				return containsUnit3 != null && containsUnit3.initData.Side == RuntimeVars.playerSide;
			}
		}

		public override string Message
		{
			get
			{
				return ScriptLocalization.Get("BattleGoal/CaptureUnit/Message").Replace("{[UNIT_NAME]}", unit.UnitName);
			}
		}
	}
}
