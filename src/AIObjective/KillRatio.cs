/*
 * An AI objective that builds loss tallies for both sides over alive and dead units. It compares
 * their damped ratio against the configured threshold using the configured condition.
 */
using GOAP;
using UnityEngine;

namespace AIObjective
{
	public sealed class KillRatio: BaseObjective
	{
		[SerializeField, Tooltip( "Check if (playerLosses + 100) / (aiLosses + 100) [MORE,LESS] ratio" )]
		private float ratio;
		[SerializeField]
		private ECondition condition;

        public override bool State
        {
            get
            {
		        int unitCount = UnitManager.instance.aliveAndDeadsCount;
		        UnitModel[] units = UnitManager.instance.aliveAndDeads;
		        float playerLosses = 0.0f;
		        float aiLosses = 0.0f;
		        for( int i = 0; i < unitCount; ++i )
		        {
			        UnitModel unit = units[i];
			        // A captured unit counts its whole MaxHP, and it is added to the tally
			        // opposite the one an uncaptured unit of its side would feed.
			        if( unit.IsCaptured )
			        {
				        if( unit.Side != RuntimeVars.playerSide )
				        {
					        playerLosses += unit.MaxHP;
				        }
				        else
				        {
					        aiLosses += unit.MaxHP;
				        }
			        }
			        else if( unit.Side == RuntimeVars.playerSide )
			        {
				        playerLosses += unit.MaxHP - unit.HP;
			        }
			        else
			        {
				        aiLosses += unit.MaxHP - unit.HP;
			        }
		        }

				// The +100 on both sides avoids division by zero. For example, player losses 100
				// and AI losses 300 give 200 / 400 = 0.5.
				float newRatio = ( 100.0f + playerLosses ) / ( 100.0f + aiLosses );
                return EConditionUtil.Compare( condition, newRatio, ratio );
            }
        }
	}
}
