/*
 * Holds rewards earned in a battle until Transfer hands them to the player. Transfer applies the
 * static rewards, turns captured soldiers into recruits, and grants medals. It then clears
 * everything, so a second Transfer adds nothing. The reward can be cloned and saved, with medals
 * stored by asset path.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Campaign
{
	public class DelayedReward
	{
		const ushort VERSION = 0;

		public List<RewardSettings.BattleReward> staticReward;
		public int capturedSoldiers;
		public List<MedalTemplate> medals;

		public DelayedReward()
		{
			staticReward = new List<RewardSettings.BattleReward>();
			medals = new List<MedalTemplate>();
		}

		public DelayedReward(DelayedReward cloneObject)
		{
			int count = cloneObject.staticReward.Count;
			staticReward = new List<RewardSettings.BattleReward>(count);
			for (int i = 0; i < count; ++i)
			{
				// Static rewards are copied deeply. The medal list further down is a new list but
				// holds the same MedalTemplate references.
				staticReward.Add(new RewardSettings.BattleReward(cloneObject.staticReward[i]));
			}
			capturedSoldiers = cloneObject.capturedSoldiers;
			count = cloneObject.medals.Count;
			medals = new List<MedalTemplate>(count);
			for (int i = 0; i < count; ++i)
			{
				medals.Add(cloneObject.medals[i]);
			}
		}

		public DelayedReward(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 0:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		#region Interface
		public bool IsEmpty
		{
			get { return staticReward.Count == 0 && capturedSoldiers == 0 && medals.Count == 0; }
		}

		public void Clear()
		{
			staticReward.Clear();
			capturedSoldiers = 0;
			medals.Clear();
		}

		public void Transfer()
		{
			int count = staticReward.Count;
			for (int i = 0; i < count; ++i)
			{
				staticReward[i].Transfer();
			}

			// Captured soldiers are multiplied by a curve value for that count, capped at 1000,
			// then rounded. For example, 200 captured at a curve value of 0.5 gives 100 recruits.
			int converted = Mathf.RoundToInt(Mathf.Min(capturedSoldiers*CampaignController.instance.CampSettings.capturesIntoRecruits.Evaluate(capturedSoldiers), 1000));
			if (converted > 0)
				PlayerController.instance.AddRecruits(CampaignController.instance.CurrentRecruitsData, converted);

			count = medals.Count;
			for (int i = 0; i < count; ++i)
			{
				PlayerController.instance.AddMedal(medals[i]);
			}

			Clear();
		}
		#endregion Interface

		#region Save/Load
		void LoadCurrent(BinaryReader r)
		{
			int count = r.ReadInt32();
			staticReward = new List<RewardSettings.BattleReward>(count);
			for (int i = 0; i < count; ++i)
			{
				staticReward.Add(new RewardSettings.BattleReward(r));
			}

			capturedSoldiers = r.ReadInt32();

			count = r.ReadInt32();
			medals = new List<MedalTemplate>(count);
			for (int i = 0; i < count; ++i)
			{
				// Each medal is loaded again from the asset path that Write stored.
				medals.Add(Resources.Load<MedalTemplate>(r.ReadString()));
			}
		}

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			int count = staticReward.Count;
			w.Write(count);
			for (int i = 0; i < count; ++i)
			{
				staticReward[i].Write(w);
			}
			w.Write(capturedSoldiers);
			count = medals.Count;
			w.Write(count);
			for (int i = 0; i < count; ++i)
			{
				w.Write(medals[i].assetPath);
			}
		}
		#endregion Save/Load
	}
}
