/*
 * An AI objective that sums the HP of all current units into player and AI totals. It then
 * compares their damped ratio against the configured threshold using the configured condition.
 */
using GOAP;
using UnityEngine;

namespace AIObjective
{
	public sealed class HPRatio: BaseObjective
	{
		[SerializeField, Tooltip( "Check if (AI_Army_Total_HP + 100)/(Player_Army_Total_HP + 100) [MORE,LESS] ratio" )]
		private float ratio;
		[SerializeField]
		private ECondition condition;

        public override bool State
        {
            get
            {
		        int unitCount = UnitManager.instance.unitsCount;
		        UnitModel[] units = UnitManager.instance.units;
		        float playerHP = 0.0f;
		        float aiHP = 0.0f;
		        for( int i = 0; i < unitCount; ++i )
		        {
			        UnitModel unit = units[i];
			        // Every unit not on the player's side counts toward the AI total.
			        if( unit.side == RuntimeVars.playerSide )
			        {
				        playerHP += unit.HP;
			        }
			        else
			        {
				        aiHP += unit.HP;
			        }
		        }

				// Adding 100 to both sums keeps the ratio finite when the player has no HP left
				// and softens swings with small armies. For example, AI 300 and player 100 give
				// 400 / 200 = 2.
				float newRatio = ( 100.0f + aiHP ) / ( 100.0f + playerHP );
                return EConditionUtil.Compare( condition, newRatio, ratio );
            }
        }
	}
}
