/*
 * Battle goal comparing losses inflicted with losses taken against requiredKillRate. It walks the
 * unit manager's active and dead units, then battle units spawned during the battle that the
 * manager does not hold, and adds each to one of two totals. Its message shows the rate's distance
 * from 1 as a whole percentage.
 */
using System.Collections.Generic;
using GOAP;
using I2.Loc;
using UnityEngine;

namespace BattleGoal
{
	public sealed class KillRatio : Base
	{
		[Tooltip ("Check if (aiLosses + 100) / (playerLosses + 100) [MORE,LESS] requiredKillRate")]
		[SerializeField]
		private float requiredKillRate;

		[SerializeField]
		private ECondition condition;

		public override bool State
		{
			get
			{
				// Both totals start at 100, so the ratio is 1 with no losses and the divisor never
				// reaches zero. num takes the damage of uncaptured player-side units and the max
				// HP of captured units not on the player's side. num2 takes the damage of other
				// uncaptured units and the max HP of captured player-side units.
				float num = 100f;
				float num2 = 100f;
				int num3 = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeadsCount;
				UnitModel[] aliveAndDeads = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeads;
				for (int i = 0; i < num3; i++)
				{
					UnitModel unitModel = aliveAndDeads[i];
					if (unitModel.IsCaptured)
					{
						if (unitModel.Side != RuntimeVars.playerSide)
						{
							num += unitModel.MaxHP;
						}
						else
						{
							num2 += unitModel.MaxHP;
						}
					}
					else if (unitModel.Side == RuntimeVars.playerSide)
					{
						num += unitModel.MaxHP - unitModel.HP;
					}
					else
					{
						num2 += unitModel.MaxHP - unitModel.HP;
					}
				}
				List<BattleUnit> units = BattleController.instance.Units;
				for (int j = units.Count - 1; j >= 0; j--)
				{
					BattleUnit battleUnit = units[j];
					if (!battleUnit.isSpawnedInBattle)
					{
						continue;
					}
					UnitModelInitData initData = battleUnit.initData;
					// Skips units the first loop has already counted.
					if (MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(initData.id) != null)
					{
						continue;
					}
					if (initData.IsCaptured)
					{
						if (initData.Side != RuntimeVars.playerSide)
						{
							num += initData.MaxHP;
						}
						else
						{
							num2 += initData.MaxHP;
						}
					}
					else if (initData.Side == RuntimeVars.playerSide)
					{
						num += initData.MaxHP - initData.HP;
					}
					else
					{
						num2 += initData.MaxHP - initData.HP;
					}
				}
				// Example: 100 HP of damage dealt to the enemy and none taken gives 200 / 100 = 2.
				float num4 = num2 / num;
				return EConditionUtil.Compare(condition, num4, requiredKillRate);
			}
		}

		public override string Message
		{
			get
			{
				string text = ((condition == ECondition.MoreOrEquals) ? ScriptLocalization.Get("BattleGoal/KillRatio/MessageMoreOrEquals") : ScriptLocalization.Get("BattleGoal/KillRatio/MessageLessOrEquals"));
				return text.Replace("{[VALUE]}", Mathf.RoundToInt(Mathf.Abs(1f - requiredKillRate) * 100f).ToString());
			}
		}
	}
}
