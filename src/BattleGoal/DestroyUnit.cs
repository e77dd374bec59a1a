/*
 * Battle goal that is met when a given unit is below 30% of its max HP; for example, 290 of 1000
 * HP gives 0.29 and counts. The unit is searched for among active units, then reinforcements, then
 * battle units, and a unit found nowhere does not count.
 */
using GOAP;
using I2.Loc;
using UnityEngine;

namespace BattleGoal
{
	public sealed class DestroyUnit : Base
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
					return containsUnit.HP / containsUnit.MaxHP < 0.3f;
				}
				UnitModelInitData containsUnit2 = ReinforcementsController.instance.GetContainsUnit(id);
				if (containsUnit2 != null)
				{
					return containsUnit2.HP / containsUnit2.MaxHP < 0.3f;
				}
				BattleUnit containsUnit3 = BattleController.instance.GetContainsUnit(id);
				return containsUnit3 != null && containsUnit3.initData.HP / containsUnit3.initData.MaxHP < 0.3f;
			}
		}

		public override string Message
		{
			get
			{
				return ScriptLocalization.Get("BattleGoal/DestroyUnit/Message").Replace("{[UNIT_NAME]}", unit.UnitName);
			}
		}
	}
}
