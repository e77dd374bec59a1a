/*
 * Plain data giving the reward amounts and the descriptions shown when the condition is passed or
 * not passed.
 */
using System;
using I2.Loc;

namespace Campaign
{
	[Serializable]
	public class CrossBattleReward
	{
		public float size;
		public float attributes;
		public float weapons;
		public float morale;
		public LocalizedString passedDescription;
		public LocalizedString notPassedDescription;

		public CrossBattleReward()
		{
		}
	}
}
