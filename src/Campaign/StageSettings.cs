/*
 * Describes one campaign stage: a main battle, optional secondary battles, a start date, a
 * description, camp and shop flags, shop weapons, academy officers, a reward, an optional reward
 * adaptation and reputation shop items. A stage can be built with defaults, deep-copied from
 * another stage, converted from authored campaign settings, or wrapped around a single battle. It
 * also round-trips through a versioned binary format. Write emits a version tag and then the
 * fields in a fixed order, and LoadCurrent reads them back in exactly that order. The two must
 * change together, with VERSION raised. StageReward nests inside this format with its own version
 * tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Campaign
{
	public class Stage
	{
		/// <summary>
		/// The reader constructor accepts only this exact value, so any other stored version throws
		/// instead of being migrated.
		/// </summary>
		private const ushort VERSION = 7;

		public Battle mainBattle;
		public Battle[] secondaryBattles;
		public InputDateTime date;
		public string description;
		public bool skipCamp;
		public bool overrideShopWeapons;
		public CampaignSettings.WeaponRec[] shopWeapons;
		public OfficerTemplate[] academyOfficers;
		public StageReward reward;
		/// <summary>
		/// Stays null unless copied or loaded. Only the copy constructor and the binary reader can
		/// set it, and Write stores a presence flag in front of it.
		/// </summary>
		public RewardAdaptation rewardAdaptation;
		public List<ReputationShopItem> reputationShopItems;

		public Stage()
		{
			mainBattle = new Battle();
			secondaryBattles = new Battle[0];
			// The default start date used for a freshly created stage.
			date = new InputDateTime { year = 1862, month = 9, day = 17, hour = 5, minute = 30, second = 0 };
			description = string.Empty;
			shopWeapons = new CampaignSettings.WeaponRec[0];
			academyOfficers = new OfficerTemplate[0];
			reward = new StageReward();
			reputationShopItems = new List<ReputationShopItem>(0);
		}
		/// <summary>
		/// Deep copy. Battles, reward, reward adaptation and reputation items are rebuilt through
		/// their own copy constructors. The shop weapon and officer arrays are new arrays, filled
		/// by assigning each element, so resizing one stage's arrays does not touch the other's.
		/// </summary>
		public Stage(Stage cloneObject)
		{
			mainBattle = new Battle(cloneObject.mainBattle);
			int count = cloneObject.secondaryBattles.Length;
			secondaryBattles = new Battle[count];
			for (int ind = 0; ind < count; ind++)
			{
				secondaryBattles[ind] = new Battle(cloneObject.secondaryBattles[ind]);
			}
			date = cloneObject.date;
			description = cloneObject.description;
			skipCamp = cloneObject.skipCamp;
			overrideShopWeapons = cloneObject.overrideShopWeapons;
			count = cloneObject.shopWeapons.Length;
			shopWeapons = new CampaignSettings.WeaponRec[count];
			for (int ind = 0; ind < count; ind++)
			{
				shopWeapons[ind] = cloneObject.shopWeapons[ind];
			}
			count = cloneObject.academyOfficers.Length;
			academyOfficers = new OfficerTemplate[count];
			for (int ind = 0; ind < count; ind++)
			{
				academyOfficers[ind] = cloneObject.academyOfficers[ind];
			}
			reward = new StageReward(cloneObject.reward);
			if (cloneObject.rewardAdaptation != null)
			{
				rewardAdaptation = new RewardAdaptation(cloneObject.rewardAdaptation);
			}
			count = cloneObject.reputationShopItems.Count;
			reputationShopItems = new List<ReputationShopItem>(count);
			for (int i = 0; i < count; i++)
			{
				reputationShopItems.Add(new ReputationShopItem(cloneObject.reputationShopItems[i]));
			}
		}
		/// <summary>
		/// Converts authored campaign settings into a runtime stage. textDescription maps to
		/// description, and rewardAdaptation is left null. The reputation item array becomes a list
		/// of rebuilt items.
		/// </summary>
		public Stage(CampaignSettings.Stage settings)
		{
			mainBattle = new Battle(settings.mainBattle);

			int count = settings.secondaryBattles.Length;
			secondaryBattles = new Battle[count];
			for (int ind = 0; ind < count; ind++)
			{
				secondaryBattles[ind] = new Battle(settings.secondaryBattles[ind]);
			}

			date = settings.date;
			description = settings.textDescription;
			skipCamp = settings.skipCamp;
			overrideShopWeapons = settings.overrideShopWeapons;

			count = settings.shopWeapons.Length;
			shopWeapons = new CampaignSettings.WeaponRec[count];
			for (int ind = 0; ind < count; ind++)
			{
				shopWeapons[ind] = settings.shopWeapons[ind];
			}

			count = settings.academyOfficers.Length;
			academyOfficers = new OfficerTemplate[count];
			for (int ind = 0; ind < count; ind++)
			{
				academyOfficers[ind] = settings.academyOfficers[ind];
			}

			reward = new StageReward(settings.reward);

			count = settings.reputationShopItems.Length;
			reputationShopItems = new List<ReputationShopItem>(count);
			for (int i = 0; i < count; i++)
			{
				reputationShopItems.Add(new ReputationShopItem(settings.reputationShopItems[i]));
			}
		}

		/// <summary>
		/// Wraps a single battle as a stage with no extras. mainBattle must be built first because
		/// the date is read from its battle settings.
		/// </summary>
		public Stage(OwnBattleSettings settings)
		{
			mainBattle = new Battle(settings.HistoricalBattle);

			secondaryBattles = new Battle[0];

			date = mainBattle.battleSettings.BattleDate;
			description = string.Empty;
			skipCamp = false;
			overrideShopWeapons = false;

			shopWeapons = new CampaignSettings.WeaponRec[0];
			academyOfficers = new OfficerTemplate[0];

			reward = new StageReward();

			reputationShopItems = new List<ReputationShopItem>(0);
		}

		public Stage(HistoricalBattleSettings settings)
		{
			mainBattle = new Battle(settings);

			secondaryBattles = new Battle[0];

			date = mainBattle.battleSettings.BattleDate;
			description = string.Empty;
			skipCamp = false;
			overrideShopWeapons = false;

			shopWeapons = new CampaignSettings.WeaponRec[0];
			academyOfficers = new OfficerTemplate[0];

			reward = new StageReward();

			reputationShopItems = new List<ReputationShopItem>(0);
		}

		/// <summary>
		/// Reads the version tag, then loads the fields only when the tag equals VERSION.
		/// </summary>
		public Stage(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		/// <summary>
		/// Field order here must mirror Write exactly. Each collection is a 32-bit count followed
		/// by that many entries.
		/// </summary>
		void LoadCurrent(BinaryReader r)
		{
			mainBattle = new Battle(r);

			int count = r.ReadInt32();
			secondaryBattles = new Battle[count];
			for (int ind = 0; ind < count; ind++)
			{
				secondaryBattles[ind] = new Battle(r);
			}

			date = new InputDateTime(r);
			description = r.ReadString();
			skipCamp = r.ReadBoolean();
			overrideShopWeapons = r.ReadBoolean();

			count = r.ReadInt32();
			shopWeapons = new CampaignSettings.WeaponRec[count];
			for (int ind = 0; ind < count; ind++)
			{
				shopWeapons[ind] = new CampaignSettings.WeaponRec(r);
			}

			count = r.ReadInt32();
			academyOfficers = new OfficerTemplate[count];
			for (int ind = 0; ind < count; ind++)
			{
				// Officers are stored by asset path and reloaded through Resources.Load, which
				// gives null when no asset exists at that path.
				var path = r.ReadString();
				academyOfficers[ind] = Resources.Load<OfficerTemplate>(path);
			}

			reward = new StageReward(r);

			// Presence flag written by Write. When it is false, rewardAdaptation stays null.
			bool containsAdaptation = r.ReadBoolean();
			if (containsAdaptation)
			{
				rewardAdaptation = new RewardAdaptation(r);
			}

			count = r.ReadInt32();
			reputationShopItems = new List<ReputationShopItem>(count);
			for (int i = 0; i < count; i++)
			{
				reputationShopItems.Add(new ReputationShopItem(r));
			}
		}

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			mainBattle.Write(w);
			int count = secondaryBattles.Length;
			w.Write(count);
			for (int ind = 0; ind < count; ind++)
			{
				secondaryBattles[ind].Write(w);
			}
			date.Write(w);
			w.Write(description);
			w.Write(skipCamp);
			w.Write(overrideShopWeapons);
			count = shopWeapons.Length;
			w.Write(count);
			for (int ind = 0; ind < count; ind++)
			{
				shopWeapons[ind].Write(w);
			}
			count = academyOfficers.Length;
			w.Write(count);
			for (int ind = 0; ind < count; ind++)
			{
				// Only the officer's asset path is saved, which LoadCurrent resolves again on
				// read.
				w.Write(academyOfficers[ind].assetPath);
			}
			reward.Write(w);
			// A null adaptation is written as a single false flag with no body.
			var containsAdaptation = (rewardAdaptation != null);
			w.Write(containsAdaptation);
			if (containsAdaptation)
			{
				rewardAdaptation.Write(w);
			}
			count = reputationShopItems.Count;
			w.Write(count);
			for (int i = 0; i < count; i++)
			{
				reputationShopItems[i].Write(w);
			}
		}
	}

	/// <summary>
	/// Reward granted by a stage, holding only an army capacity and serialized with its own version
	/// tag.
	/// </summary>
	[Serializable]
	public class StageReward
	{
		private const ushort VERSION = 0;

		public ArmyCapacity armyCapacity;

		public StageReward()
		{
		}
		/// <summary>
		/// Assigns armyCapacity directly, with no explicit copy of it.
		/// </summary>
		public StageReward(StageReward cloneObject)
		{
			armyCapacity = cloneObject.armyCapacity;
		}
		public StageReward(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		/// <summary>
		/// Reads the army capacity in the same position that Write stores it.
		/// </summary>
		void LoadCurrent(BinaryReader r)
		{
			armyCapacity = new ArmyCapacity(r);
		}

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			armyCapacity.Write(w);
		}
	}
}
