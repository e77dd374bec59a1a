/*
 * Links a named battle to a condition and a reward. State evaluates the condition again on every
 * read.
 */
using System;
using UnityEngine;

namespace Campaign
{
	[Serializable]
	public class CrossBattleEffect
	{
		public string otherBattle;
		public Sprite icon;
		public CrossBattleCondition condition;
		public CrossBattleReward reward;

		#region Interface
		public bool State
		{
			get { return condition.CalcState(CampaignController.instance.GetBattle(otherBattle)); }
		}
		#endregion Interface
	}
}
