/*
 * Describes how a battle is set up: scene, level data, deploy and reward flags, achievement IDs
 * and cross-battle rules. It can be built with defaults, cloned, derived from historical battle
 * settings, or loaded from binary save versions 0 to 2. Asset references are saved as asset path
 * strings and loaded again with Resources.Load. A null reference is written as an empty string and
 * reads back as null. The name, description and date properties all look up data by levelDataName.
 */
using System;
using System.IO;
using I2.Loc;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Campaign
{
	[Serializable]
	public class BattleSettings
	{
		const ushort VERSION = 2;
		public string sceneName;
		public string levelDataName;
		public bool skipDeploy;
		public string sceneMarker;
		public bool hideReward;
		public RewardSettings rewardSettings;
		/// <summary>
		/// These IDs are left out of Unity serialisation but are still written to the binary save.
		/// </summary>
		[NonSerialized] public string steamAchievementIDUnion;
		[NonSerialized] public string steamAchievementIDCSA;
		public CrossBattleSettings crossBattleSettings;

		public BattleSettings()
		{
			sceneName = "Development";
			levelDataName = string.Empty;
			sceneMarker = string.Empty;
			steamAchievementIDUnion = string.Empty;
			steamAchievementIDCSA = string.Empty;	
		}

		/// <summary>
		/// Strings and flags are copied. rewardSettings and crossBattleSettings stay shared
		/// references to the same assets.
		/// </summary>
		public BattleSettings(BattleSettings cloneObject)
		{
			sceneName = cloneObject.sceneName;
			levelDataName = cloneObject.levelDataName;
			skipDeploy = cloneObject.skipDeploy;
			sceneMarker = cloneObject.sceneMarker;
			hideReward = cloneObject.hideReward;
			rewardSettings = cloneObject.rewardSettings;
			steamAchievementIDUnion = cloneObject.steamAchievementIDUnion;
			steamAchievementIDCSA = cloneObject.steamAchievementIDCSA;
			crossBattleSettings = cloneObject.crossBattleSettings;
		}

		public BattleSettings(HistoricalBattleSettings settings)
		{
			sceneName = settings.scene;
			// The level data prefab is picked using the player side at construction time.
			// Historical battles always hide the reward.
			levelDataName = settings.GetSidePrefabName(RuntimeVars.playerSide);
			sceneMarker = settings.sceneMarker;
			hideReward = true;
			steamAchievementIDUnion = settings.steamIDUnion;
			steamAchievementIDCSA = settings.steamIDCSA;
		}


		public BattleSettings(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 0:
					LoadV0(r);
					break;
				case 1:
					LoadV1(r);
					break;
				case 2:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		public GameObject LevelDataPrefab
		{
			get
			{
				// Loaded again through CampaignController on every access; the result is not
				// cached.
				return CampaignController.LoadLevelDataPrefab(levelDataName);
			}
		}

		public string BattleName
		{
			get
			{
				// The localisation key has the form BattleData/<levelDataName>/Name.
				return ScriptLocalization.Get("BattleData/" + levelDataName + "/Name");
			}
		}

        public string BattleDescription
        {
            get
            {
                return ScriptLocalization.Get("BattleData/" + levelDataName + "/Description");
            }
        }

		public InputDateTime BattleDate
		{
			get
			{
				// Reads the start time from the BattleLogic component on the level data prefab.
				return LevelDataPrefab.GetComponent<BattleLogic>().startTime;
			}
		}

		#region Save/Load
		/// <summary>
		/// Version 0 has no achievement IDs, so they are set to empty strings.
		/// </summary>
		void LoadV0(BinaryReader r)
		{
			sceneName = r.ReadString();
			levelDataName = r.ReadString();
			skipDeploy = r.ReadBoolean();
			sceneMarker = r.ReadString();
			hideReward = r.ReadBoolean();
			string filePath = r.ReadString();
			rewardSettings = string.IsNullOrEmpty(filePath) ? null : Resources.Load<RewardSettings>(filePath);
			steamAchievementIDUnion = string.Empty;
			steamAchievementIDCSA = string.Empty;
		}

		/// <summary>
		/// Version 1 adds the two achievement IDs but has no cross-battle settings, so
		/// crossBattleSettings stays null.
		/// </summary>
		void LoadV1(BinaryReader r)
		{
			sceneName = r.ReadString();
			levelDataName = r.ReadString();
			skipDeploy = r.ReadBoolean();
			sceneMarker = r.ReadString();
			hideReward = r.ReadBoolean();
			string filePath = r.ReadString();
			rewardSettings = string.IsNullOrEmpty(filePath) ? null : Resources.Load<RewardSettings>(filePath);
			steamAchievementIDUnion = r.ReadString();
			steamAchievementIDCSA = r.ReadString();
		}

		void LoadCurrent(BinaryReader r)
		{
			sceneName = r.ReadString();
			levelDataName = r.ReadString();
			skipDeploy = r.ReadBoolean();
			sceneMarker = r.ReadString();
			hideReward = r.ReadBoolean();
			string filePath = r.ReadString();
			rewardSettings = string.IsNullOrEmpty(filePath) ? null : Resources.Load<RewardSettings>(filePath);
			steamAchievementIDUnion = r.ReadString();
			steamAchievementIDCSA = r.ReadString();
			filePath = r.ReadString();
			crossBattleSettings = string.IsNullOrEmpty(filePath) ? null : Resources.Load<CrossBattleSettings>(filePath);
		}

		/// <summary>
		/// Always writes the current version 2 layout, in the same field order that LoadCurrent
		/// reads.
		/// </summary>
		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(sceneName);
			w.Write(levelDataName);
			w.Write(skipDeploy);
			w.Write(sceneMarker);
			w.Write(hideReward);
			w.Write(rewardSettings != null ? rewardSettings.assetPath : string.Empty);
			w.Write(steamAchievementIDUnion);
			w.Write(steamAchievementIDCSA);
			w.Write(crossBattleSettings != null ? crossBattleSettings.assetPath : string.Empty);
		}
		#endregion
	}
}
