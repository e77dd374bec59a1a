/*
 * Central game settings asset, loaded from Resources at "Settings/Game", made of nested
 * serializable blocks edited in the inspector. Officer settings turn an experience value from 0 to
 * 100 into a rank, a progress fraction within that rank and a buy price, all driven by the
 * rankExperience thresholds. Difficulty lookup treats NoAdaptation as Easy and returns the first
 * matching entry. Historical corps lookups scan the array backward and return null when nothing
 * matches.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "Game", menuName = "Asset/Settings/General")]
public class GameSettings : ScriptableObject
{
    [Serializable]
    public struct OfficerSettings
    {
        public int[] cost;
        /// <summary>
        /// Unity applies Range to each array element in the inspector. The thresholds must ascend
        /// and follow EOfficerRank order, because GetRank casts the matching index straight to the
        /// enum.
        /// </summary>
        [Range(0, 100)]
        public float[] rankExperience;
        public AnimationCurve progressionCurve;
        [Serializable]
        public struct MinRank
        {
            public EOfficerRank division, corps, infantry, cavalry, artillery, skirmishers;
            /// <summary>
            /// General reads the corps field, and any kind not listed falls back to Captain.
            /// </summary>
            public EOfficerRank GetRank(EUnitKind kind)
            {
                switch (kind)
                {
                    case EUnitKind.General:
                        return corps;
                    case EUnitKind.Infantry:
                        return infantry;
                    case EUnitKind.Cavalry:
                        return cavalry;
                    case EUnitKind.Artillery:
                        return artillery;
                    case EUnitKind.Skirmish:
                        return skirmishers;
                    default:
                        return EOfficerRank.Captain;
                }
            }
        }
        public MinRank minRank;
        [Serializable]
        public struct SkillLevel
        {
            public Skill.Template[] skills;
        }
        public SkillLevel[] corpsSkills;
        public float[] divisionExperience;
        public float[] corpsExperience;

        public float brigadeOfficerCommand;
        public float divisionOfficerCommand;

        /// <summary>
        /// Interpolates between the cost of the current rank and the next by the progress within
        /// the rank, then applies the commander's EconomyBonus as a percent discount and rounds up.
        /// Example: cost[2]=100, cost[3]=200, progress 0.25 gives 125; an EconomyBonus of 10 gives
        /// 112.5, returned as 113. Rank index 6 skips interpolation and uses cost[6] alone.
        /// </summary>
        public int GetBuyPrice(float experience)
        {
            int rank = (int)GetRank(experience);
            float priceFloat = cost[rank];
            int nextRank = rank + 1;
            if (nextRank < 7)
            {
                priceFloat += (cost[nextRank] - cost[rank]) * GetProgress(experience);
            }
            priceFloat *= 1f - (PlayerController.instance.Commander.EconomyBonus / 100f);//Attribute
            int price =Mathf.CeilToInt( priceFloat );
            return price;
        }
        /// <summary>
        /// Finds the highest threshold reached and measures how far experience has moved toward the
        /// next one, or toward 100 for the last one. Example with thresholds [0,20,50]: 35 gives
        /// (35-20)/(50-20)=0.5, and 75 gives (75-50)/(100-50)=0.5. Experience below every threshold
        /// gives 0.
        /// </summary>
        public float GetProgress(float experience)
        {
            for (int i = rankExperience.Length - 1; i >= 0; i--)
            {
                if (experience >= rankExperience[i])
                {
                    if (i + 1 == rankExperience.Length)
                    {
                        return (experience - rankExperience[i]) / (100f - rankExperience[i]);
                    }
                    return (experience - rankExperience[i]) / (rankExperience[i + 1] - rankExperience[i]);
                }
            }
            return 0f;
        }
        /// <summary>
        /// Returns the threshold of the rank after the given one, or 100 when the given rank is the
        /// last index. Example with [0,20,50]: rank index 1 gives 50 and index 2 gives 100.
        /// </summary>
        public float GetNextRankExperience(EOfficerRank rank)
        {
            int nextRankInt = (int)rank + 1;
            if (nextRankInt == rankExperience.Length)
            {
                return 100f;
            }
            return rankExperience[nextRankInt];
        }
        /// <summary>
        /// Returns the highest rank whose threshold is at or below the experience, or None when
        /// experience is below all of them. Example with [0,20,50]: 49.9 gives index 1.
        /// </summary>
        public EOfficerRank GetRank(float experience)
        {
            for (int i = rankExperience.Length - 1; i >= 0; i--)
            {
                if (experience >= rankExperience[i])
                {
                    return (EOfficerRank)i;
                }
            }
            return EOfficerRank.None;
        }
    }

    [Serializable]
    public class DifficultySetting
    {
        public EDifficulty difficulty;
        public float size;
        public float attributes;
        public float recruitesModifier;
        public float goldModifier;
        public float reputationModifier;
        public float gameRewardModifier;
        public Vector2 sizeRandom;
        public Vector2 attributeRandom;
        public Vector2 weaponRandom;
        public BattleRewardSettings[] battleRewardSettings;

        public EnemyArmySettings aiArmySettingsSouth;
        public EnemyArmySettings aiArmySettingsNorth;

        /// <summary>
        /// The player on North gets the north asset, and every other side value gets the south one.
        /// </summary>
        public EnemyArmySettings AIArmySettings
        {
            get
            {
                return RuntimeVars.playerSide == ESide.North ? aiArmySettingsNorth : aiArmySettingsSouth;
            }
        }
    }

    [Serializable]
    public struct CommanderSettings
    {
        public float[] politicBonus;
        public float[] economyBonus;
        public float[] medicineBonus;
        public float[] trainingBonus;
        public float[] logisticsBonus;
        public int[] reconnaissanceBonus;
        public ArmyCapacity[] organizationBonus;
        /// <summary>
        /// Adds every entry onto a fresh ArmyCapacity, so an empty array yields that fresh default.
        /// </summary>
        public ArmyCapacity MaxOrganizationBonus
        {
            get
            {
                ArmyCapacity capacity = new ArmyCapacity();
                for (int i = organizationBonus.Length - 1; i >= 0; i--)
                {
                    capacity += organizationBonus[i];
                }
                return capacity;
            }
        }
    }

    [Serializable]
    public class RewardAdaptationSettings
    {
        public int stagesToConsider;
        public float[] resultCoeff;
        public AnimationCurve compensationGold;
    }

    [Serializable]
    public struct AiSettings
    {
        public AISettings defaultAI;
        public AISettings playerAttacker;
        public AISettings playerDefender;
    }

    [Serializable]
    public struct BattleRewardSettings
    {
        [Range(0f, 1f)]
        public float weaponSavePercent;
        [Range(0f, 1f)]
        public float weaponCapturePercent;
        [Range(0f, 1f)]
        public float weaponCaptureUnitPercent;
        [Range(0f, 1f)]
        public float supplySavePercent;
        [Range(0f, 1f)]
        public float supplyCapturePercent;
    }

    [Serializable]
    public struct CampaignSizeAdaptation
    {
        public AnimationCurve infantry, artillery, cavalry, skirmishers;
    }

    [Serializable]
    public struct DivisionSettings
    {
        public float maxHp;
    }

    [Serializable]
    public struct OtherSettings
    {
        public float gameTimeRatio;
        public AnimationCurve skirmishersCreationSizeDependency;
        public int reputationShopMinLimit;
    }

    [Serializable]
    public struct RecruitsSettings
    {
        public BaseUnitData stats;
    }

    [Serializable]
    public struct UnitSettings
    {
        [Serializable]
        public struct InfantrySettings
        {
            public float largeUnitThreshold;
            public float largeUnitColumnInterval;
        }
        [Serializable]
        public struct CavalrySettings
        {
            public float shockCavalryThreshold;
            public float dismountDuration;
            public float dismountSoldiers;
        }
        [Serializable]
        public struct SupplySettings
        {
            public int defaultSupplyCost;
            public int maxSupplyCost;
        }
        [Serializable]
        public struct SharedSettings
        {
            public float noAmmoReloadMultiplier;
        }

        public InfantrySettings infantry;
        public CavalrySettings cavalry;
        public SupplySettings supply;
        public SharedSettings shared;
    }

    public CommanderSettings commander;
    public OfficerSettings officer;
    public AiSettings ai;
    public PredefinedCorps[] historicalCorps;
    public RewardAdaptationSettings rewardAdaptationSettings;
    public UnitSettings unitSettings;
    public RecruitsSettings recruitsSettings;
    public DivisionSettings divisionSettings;
    public DifficultySetting[] difficulties;
    public CampaignSizeAdaptation sizeAdaptation;
    public AnimationCurve moraleFromReputation;
    public AnimationCurve timelineSizeAdaptation;
    public ReportSettings reportSettings;
    public OtherSettings other;

    /// <summary>
    ///Load game settings from Resources/Settings/Game
    /// </summary>
    /// <returns>NULL if not founded</returns>
    public static GameSettings Load()
    {
        GameSettings settings = Resources.Load<GameSettings>("Settings/Game");
        return settings;
    }

    public DifficultySetting GetDifficultySettings()
    {
        return GetDifficultySettings(RuntimeVars.difficultyLevel);
    }
    /// <summary>
    /// NoAdaptation has no entry of its own and reuses the Easy entry. When the array holds
    /// duplicates, the first one wins. Returns null if no entry matches.
    /// </summary>
    public DifficultySetting GetDifficultySettings(EDifficulty difficulty)
    {
        if (difficulty == EDifficulty.NoAdaptation)
        {
            difficulty = EDifficulty.Easy;
        }
        for (int i = 0; i < difficulties.Length; i++)
        {
            DifficultySetting difficultySetting = difficulties[i];
            if (difficultySetting.difficulty == difficulty)
            {
                return difficultySetting;
            }
        }
        return null;
    }

    /// <summary>
    /// The backward scan means that when StrIDs are duplicated, the last one in the array is
    /// returned.
    /// </summary>
    public PredefinedCorps GetHistoricalCorps(string strId)
    {
        for (int i = historicalCorps.Length - 1; i >= 0; i--)
        {
            var corps = historicalCorps[i];
            if (corps.StrID == strId)
            {
                return corps;
            }
        }
        return null;
    }
    /// <summary>
    /// Skips corps whose side differs from the unit's own side, then returns the last corps in
    /// array order that contains the unit's StrId, or null.
    /// </summary>
    public PredefinedCorps GetHistoricalCorps(UnitTemplate containsUnit)
    {
        string unitStrID = containsUnit.StrId;
        for (int i = historicalCorps.Length - 1; i >= 0; i--)
        {
            var corps = historicalCorps[i];
            if(corps.Side != containsUnit.entity.properties.side)
            {
                continue;
            }

            if (corps.Contains(unitStrID))
            {
                return corps;
            }
        }
        return null;
    }

}
