/*
 * Battle goal comparing the fraction of health the non-player side keeps against requiredLossRate.
 * It counts the unit manager's active and dead units, then adds battle units spawned during the
 * battle that the manager does not hold. Its message shows the required change as a whole
 * percentage.
 */
using System.Collections.Generic;
using GOAP;
using I2.Loc;
using UnityEngine;

namespace BattleGoal
{
	public sealed class EnemyLossRatio : Base
	{
		[Tooltip ("Check if currentHP/maxHP [MORE,LESS] ratio. Has value 1 if maxHP <= 0f")]
		[SerializeField]
		private float requiredLossRate;

		[SerializeField]
		private ECondition condition;

		public override bool State
		{
			get
			{
				// num sums the current HP of uncaptured enemy units; num2 sums their max HP plus
				// the max HP of captured player-side units.
				float num = 0f;
				float num2 = 0f;
				int num3 = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeadsCount;
				UnitModel[] aliveAndDeads = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeads;
				for (int i = 0; i < num3; i++)
				{
					UnitModel unitModel = aliveAndDeads[i];
					if (unitModel.IsCaptured)
					{
						if (unitModel.Side == RuntimeVars.playerSide)
						{
							num2 += unitModel.MaxHP;
						}
					}
					else if (unitModel.Side != RuntimeVars.playerSide)
					{
						num += unitModel.HP;
						num2 += unitModel.MaxHP;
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
					// Units the manager already holds were counted in the first loop, so skipping
					// them avoids counting them twice.
					if (MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(initData.id) != null)
					{
						continue;
					}
					if (initData.IsCaptured)
					{
						if (initData.Side == RuntimeVars.playerSide)
						{
							num2 += initData.MaxHP;
						}
					}
					else if (initData.Side != RuntimeVars.playerSide)
					{
						num += initData.HP;
						num2 += initData.MaxHP;
					}
				}
				// Example: 600 HP left of 1000 max gives 0.6; with nothing counted the fraction is
				// 1.
				float num4 = (num2 > 0f) ? (num / num2) : 1f;
				return EConditionUtil.Compare(condition, num4, requiredLossRate);
			}
		}

		public override string Message
		{
			get
			{
				string text;
				if (condition == ECondition.LessOrEquals)
				{
					text = ScriptLocalization.Get("BattleGoal/EnemyLossRatio/MessageLessOrEquals");
				}
				else
				{
					text = ScriptLocalization.Get("BattleGoal/EnemyLossRatio/MessageMoreOrEquals");
				}
				// Shows the rate's distance from 1 as a percent; for example, 0.7 becomes 30.
				return text.Replace("{[VALUE]}", Mathf.RoundToInt(Mathf.Abs(1f - requiredLossRate) * 100f).ToString());
			}
		}
	}
}
