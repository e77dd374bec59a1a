/*
 * Battle goal that is met while a given unit is still the player's. An active unit must also not
 * be in the Shutter state, a reinforcement only needs to be on the player's side, and a battle
 * unit must be alive and on the player's side. The lookup order is active units, then
 * reinforcements, then battle units, and a unit found nowhere fails the goal.
 */
using GOAP;
using I2.Loc;
using UnityEngine;

namespace BattleGoal
{
	public sealed class SurviveUnit : Base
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
					return !containsUnit.State(EUnitState.Shutter) && containsUnit.Side == RuntimeVars.playerSide;
				}
				UnitModelInitData containsUnit2 = ReinforcementsController.instance.GetContainsUnit(id);
				if (containsUnit2 != null)
				{
					return containsUnit2.Side == RuntimeVars.playerSide;
				}
				BattleUnit containsUnit3 = BattleController.instance.GetContainsUnit(id);
				if (containsUnit3 != null)
				{
					return containsUnit3.isAlive && containsUnit3.initData.Side == RuntimeVars.playerSide;
				}
				return false;
			}
		}

		public override string Message
		{
			get
			{
				return ScriptLocalization.Get("BattleGoal/SurviveUnit/Message").Replace("{[UNIT_NAME]}", unit.UnitName);
			}
		}
	}
}
