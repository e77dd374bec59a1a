/*
 * A test run on a completed battle: either its result is checked against a set of results, or the
 * player side's HP ratio is compared with a threshold.
 */
using System;
using UnityEngine;


namespace Campaign
{
	[Serializable]
	public class CrossBattleCondition
	{
		public ECrossBattleConditionType type;
		public EBattleResult battleResult;

		public ECondition condition;
		public float ratio;

		public CrossBattleCondition()
		{
		}

		#region State calculation

		public bool CalcState(Battle battle)
		{
			// A battle that does not exist or has no stats never meets the condition.
			if (battle == null || battle.stats == null)
				return false;

			switch (type)
			{
				case ECrossBattleConditionType.Result:
					return battleResult.Contains(battle.result);
				case ECrossBattleConditionType.HpRatio:
					// The player's side is mapped to North or South, and that side's HP ratio over
					// all kinds is compared with ratio.
					return condition.Compare(battle.stats.HpRatio(RuntimeVars.playerSide == ESide.North ? ESide.North : ESide.South, EUnitKind.Any), ratio);
				default:
					Debug.LogError("Unknown type: " + type);
					return false;
			}
		}
		#endregion
	}
}
