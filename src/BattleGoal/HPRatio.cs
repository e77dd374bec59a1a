/*
 * Hidden battle goal comparing the player's summed current HP with everyone else's against ratio.
 * It reads only the unit manager's units list, and its message is fixed, unlocalized text.
 */
using UI;
using GOAP;
using JetBrains.Annotations;
using UnityEngine;

namespace BattleGoal
{
	public sealed class HPRatio : Base
	{
		[SerializeField]
		[Tooltip ("Check if Player_Army_Total_HP/ AI_Army_Total_HP [MORE,LESS] ratio")]
		private float ratio;

		[SerializeField]
		private ECondition condition;

		public override bool State
		{
			get
			{
				int num = MonoBehaviourSingleton<UnitManager>.instance.unitsCount;
				UnitModel[] units = MonoBehaviourSingleton<UnitManager>.instance.units;
				float num2 = 0f;
				float num3 = 0f;
				for (int i = 0; i < num; i++)
				{
					UnitModel unitModel = units[i];
					if (unitModel.side == RuntimeVars.playerSide)
					{
						num2 += unitModel.HP;
					}
					else
					{
						num3 += unitModel.HP;
					}
				}
				// Example: 3000 player HP against 2000 other HP gives 1.5.
				float num4 = num2 / num3;
				return EConditionUtil.Compare(condition, num4, ratio);
			}
		}

		public override string Message
		{
			get
			{
				return "HPRatio";
			}
		}

		public override bool IsHidden
		{
			get
			{
				return true;
			}
		}
	}
}
