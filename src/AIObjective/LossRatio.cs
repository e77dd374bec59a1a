/*
 * Lets an AI objective test how much health the non-player side still has. It divides the current
 * HP of uncaptured units not on the player's side by their max HP plus the max HP of captured
 * player-side units, then compares that fraction with ratio.
 */
using GOAP;
using UnityEngine;

namespace AIObjective
{
	public sealed class LossRatio : BaseObjective
	{
		[Tooltip ("Check if currentHP/maxHP [MORE,LESS] ratio. Has value 1 if maxHP <= 0f")]
		[SerializeField]
		private float ratio;

		[SerializeField]
		private ECondition condition;

		public override bool State
		{
			get
			{
				int num = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeadsCount;
				UnitModel[] aliveAndDeads = MonoBehaviourSingleton<UnitManager>.instance.aliveAndDeads;
				float num2 = 0f;
				float num3 = 0f;
				for (int i = 0; i < num; i++)
				{
					UnitModel unitModel = aliveAndDeads[i];
					if (unitModel.IsCaptured)
					{
						if (unitModel.Side == RuntimeVars.playerSide)
						{
							num3 += unitModel.MaxHP;
						}
					}
					else if (unitModel.Side != RuntimeVars.playerSide)
					{
						num2 += unitModel.HP;
						num3 += unitModel.MaxHP;
					}
				}
				// With no max HP counted the fraction is 1, so an empty field never divides by
				// zero.
				float num4 = (num3 > 0f) ? (num2 / num3) : 1f;
				return EConditionUtil.Compare(condition, num4, ratio);
			}
		}
	}
}
