/*
 * Tracks the enemy army's size, experience and technology across a campaign and grows it with one
 * randomly chosen reinforcement per call to Transfer(). The nested Data class holds the persisted
 * numbers and is built from difficulty defaults, from campaign progress, by copy, or from a
 * versioned binary save. The controller keeps a private copy of Data in a static instance set by
 * Init(). Calculate and GetSelection pick the reinforcement type and amount. The Transfer overload
 * then merges it into the army through the clamping properties.
 */
using UnityEngine;
using System;
using System.Linq;

public class EnemyArmyController
{
	public class Data
	{
		/// <summary>
		/// Written first by Write and checked by the reading constructor; any other stored value
		/// makes loading throw.
		/// </summary>
		const ushort VERSION = 0;

		public int aiSize;
		public float aiExperience;
		public float aiTech;
		public eReinforcementType lastType;
		public float lastAmount;
		public int reinforcement;

		public Data(Data cloneObject)
		{
			aiSize = cloneObject.aiSize;
			aiExperience = cloneObject.aiExperience;
			aiTech = cloneObject.aiTech;
			lastType = cloneObject.lastType;
			lastAmount = cloneObject.lastAmount;
			reinforcement = cloneObject.reinforcement;
		}
		public Data()
		{
			var settings = Config.gameSettings.GetDifficultySettings().AIArmySettings;
			aiSize = settings.initialSize;
			aiExperience = settings.initialExp;
			aiTech = settings.initialTech;
		}
		/// <summary>
		/// The target values come from the curves, sampled at how far the latest played battle's
		/// date lies between the shop settings' zeroTime and oneTime. For example, a date halfway
		/// between them gives percentage 0.5, so each curve is evaluated at 50. Start modes other
		/// than CampaignBattle leave every field at its default.
		/// </summary>
		public Data(Save.SummaryInfo summaryInfo, Save.Campaign campaign)
		{
			if (campaign.startMode == EStartMode.CampaignBattle)
			{
				var campaignData = campaign.campaignControllerData;
				var difficulty = Config.gameSettings.GetDifficultySettings(summaryInfo.difficulty);
				var settings = summaryInfo.side == ESide.North ? difficulty.aiArmySettingsNorth : difficulty.aiArmySettingsSouth;

				var pastBattles = campaignData.playedBattles;
				if (pastBattles.Count > 0)
				{
					var currBattleIndex = pastBattles[pastBattles.Count - 1];
					var currStage = campaignData.stages[currBattleIndex.stageIndex];
					var currBattle = currBattleIndex.battleType == Campaign.EBattleType.Main ? currStage.mainBattle : currStage.secondaryBattles[currBattleIndex.battleIndex];
					long dateAsLong = currBattle.battleSettings.BattleDate.GetDateTime.Ticks;
					var campSettings = campaignData.campSettings.shopSettings;
					long zeroAsLong = campSettings.zeroTime.GetDateTime.Ticks;
					long oneAsLong = campSettings.oneTime.GetDateTime.Ticks;
					float percentage = (dateAsLong - zeroAsLong) / (float)(oneAsLong - zeroAsLong);
					aiSize = (int)settings.sizeTimeline.Evaluate(percentage * 100);
					aiExperience = settings.expTimeline.Evaluate(percentage * 100);
					aiTech = settings.techTimeline.Evaluate(percentage * 100);
				}
				else
				{
					aiSize = settings.initialSize;
					aiExperience = settings.initialExp;
					aiTech = settings.initialTech;
				}
			}
		}
		public Data(System.IO.BinaryReader r)
		{
			var version = r.ReadUInt16();
			switch (version)
			{
			case 0:
				LoadCurrent(r);
				break;
			default:
				throw new Save.NotSupportedVersion(string.Format("Not supported {0} version {1}", GetType(), version));
			}
		}
		/// <summary>
		/// Fields are read in exactly the order Write emits them after the version.
		/// </summary>
		void LoadCurrent(System.IO.BinaryReader r)
		{
			aiSize = r.ReadInt32();
			aiExperience = r.ReadSingle();
			aiTech = r.ReadSingle();
			lastType = (eReinforcementType)r.ReadInt32();
			lastAmount = r.ReadSingle();
			reinforcement = r.ReadInt32();
		}
		public void Write(System.IO.BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(aiSize);
			w.Write(aiExperience);
			w.Write(aiTech);
			w.Write((int)lastType);
			w.Write(lastAmount);
			w.Write(reinforcement);
		}
	}

	public static EnemyArmyController instance;

	Data data;
	EnemyArmySettings settings;
	public string Officer1;
	public string Officer2;
	public string Officer3;

	/// <summary>
	/// Copies the given Data so the caller's object and the controller never share state.
	/// </summary>
	EnemyArmyController(Data data)
	{
		this.data = new Data(data);
		this.settings = Config.gameSettings.GetDifficultySettings().AIArmySettings;
	}

	#region Properties

	public EnemyArmySettings Settings
	{
		get
		{
			return settings;
		}
	}

	#endregion

	public static void Init(Data data)
	{
		instance = new EnemyArmyController(data);
	}
	/// <summary>
	/// Returns a copy, so changing the result does not affect the live army.
	/// </summary>
	public Data GetData()
	{
		return new Data(data);
	}
	public void Destroy()
	{
		instance = null;
	}


	public int AiSize
	{
		get
		{
			return data.aiSize;
		}
		set
		{
			// The size is clamped to 10000..250000, so additions in Transfer can be capped
			// silently.
			data.aiSize = Mathf.Clamp(value, 10000, 250000);
		}
	}

	public float AiExperience
	{
		get
		{
			return data.aiExperience;
		}
		set
		{
			data.aiExperience = Mathf.Clamp01(value);
		}
	}

	public float AiTech
	{
		get
		{
			return data.aiTech;
		}
		set
		{
			data.aiTech = Mathf.Clamp01(value);
		}
	}

	public eReinforcementType Type
	{
		get
		{
			return data.lastType;
		}
	}

	public float Amount
	{
		get
		{
			return data.lastAmount;
		}
	}
	public int LastReinforcement
	{
		get
		{
			return data.reinforcement;
		}
	}

	/// <summary>
	/// Applies the chosen reinforcement. When that type is not SIZE, a size reinforcement is also
	/// computed into data.reinforcement and merged. When it is SIZE, data.reinforcement keeps its
	/// previous value.
	/// </summary>
	public void Transfer()
	{
		var type = eReinforcementType.EXPERIENCE;
		var amount = 0f;

		Calculate(ref type, ref amount);

		Transfer(type, amount);
		if(type != eReinforcementType.SIZE)
		{
			CalculateReinforcement(ref data.reinforcement);
			Transfer(eReinforcementType.SIZE, data.reinforcement);
		}

		// The reported amount is rounded up to hundreds, so 1234 is stored as 1300.
		data.lastAmount = Mathf.CeilToInt(amount / 100f) * 100;
		data.lastType = type;
	}

	// Selects the type of reinforcement
	public void Calculate(ref eReinforcementType type, ref float amount)
	{
		var probabilityLine = GetProbabilityLine();
		float currentBattleTimeline = CampaignController.instance.CurrentBattleTimeline;
		var demand = 0f;
		var selection = GetSelection(probabilityLine, ref demand);
		type = selection.type;

		// The seed depends only on campaign values. This method and CalculateReinforcement
		// therefore draw the same sequence for the same battle. The type choice in GetSelection
		// uses UnityEngine.Random instead.
		System.Random rnd = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 10000));

		// Picks a value in the range of 70% to 130% of the curve's average, in hundredths. A curve
		// value of 2000 gives Next(140000, 260000)/100, so the result is 1400 up to just under
		// 2600, because the upper bound is exclusive.
		amount = rnd.Next(Mathf.CeilToInt(selection.averageTimeLine.Evaluate(currentBattleTimeline * 100) * 0.7f * 100),
						  Mathf.CeilToInt(selection.averageTimeLine.Evaluate(currentBattleTimeline * 100) * 1.3f * 100)) / 100f;

		if(type == eReinforcementType.SIZE)
		{
			var variation = rnd.Next(90, 110) / 100f;
			var minimumSize = settings.minimumSizeTimeLine.Evaluate(currentBattleTimeline * 100) * variation;

			// Tops the amount up so that the resulting size reaches a minimum, which is randomised
			// by ±10%.
			if(AiSize + amount < minimumSize)
			{
				amount += minimumSize - (AiSize + amount);
			}
		}
	}
	public void CalculateReinforcement(ref int amount)
	{
		float currentBattleTimeline = CampaignController.instance.CurrentBattleTimeline;
		var selection = settings.reinforcementCollection.First(a => a.type == eReinforcementType.SIZE);

		System.Random rnd = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 10000));

		float reinfNumberPerGame = 1;

		if(RuntimeVars.difficultyLevel == EDifficulty.Easy)
		{
			reinfNumberPerGame = Config.gameSettings.GetDifficultySettings(RuntimeVars.difficultyLevel).size;
		}

		// This ratio compares the current size to the timeline target. It narrows the random range
		// for large armies. A ratio of 0.5 gives multipliers from 1.0 to 1.3, and a ratio of 1
		// gives 0.7 to 1.3. A ratio of 2 gives 0.7 to 0.7, so Next returns that single value.
		var armySize = AiSize / (settings.sizeTimeline.Evaluate(currentBattleTimeline * 100) * reinfNumberPerGame);
		var multMin = Mathf.Max(1.3f - 0.6f * armySize, 0.7f);
		var multMax = Mathf.Min(Mathf.Max(1.3f / armySize, 0.7f), 1.3f);

		var type_Reinf = rnd.Next(Mathf.CeilToInt(selection.averageTimeLine.Evaluate(currentBattleTimeline * 100) * reinfNumberPerGame * multMin * 100),
									Mathf.CeilToInt(selection.averageTimeLine.Evaluate(currentBattleTimeline * 100) * reinfNumberPerGame * multMax * 100)) / 100f;

		var variation = rnd.Next(90, 110) / 100f;
		var minimumSize = settings.minimumSizeTimeLine.Evaluate(currentBattleTimeline * 100) * variation;


		if(AiSize + type_Reinf < minimumSize)
		{
			type_Reinf += minimumSize - (AiSize + type_Reinf);
		}

		amount = Mathf.RoundToInt(type_Reinf / 100) * 100;
	}

	// Merges reinforcement into army
	public void Transfer(eReinforcementType type, float amount)
	{
		float currentBattleTimeline = CampaignController.instance.CurrentBattleTimeline;
		switch(type)
		{
		case eReinforcementType.SIZE:
			var intAmount = Mathf.RoundToInt(amount / 100) * 100;
			var newExp = ((settings.expReinfTimeline.Evaluate(currentBattleTimeline) * intAmount) + AiSize * AiExperience) / (AiSize + intAmount);
			var newTech = ((settings.techReinfTimeLine.Evaluate(currentBattleTimeline) * intAmount) + AiSize * AiTech) / (AiSize + intAmount);
			AiSize += intAmount;
			AiExperience = newExp;
			AiTech = newTech;
			break;
		case eReinforcementType.EXPERIENCE:
			AiExperience += amount;
			break;
		case eReinforcementType.TECHNOLOGY:
			AiTech += amount;
			break;
		case eReinforcementType.VETERANS:
			if(RuntimeVars.difficultyLevel == EDifficulty.Easy){
				amount *= Config.gameSettings.GetDifficultySettings(RuntimeVars.difficultyLevel).size;
			}
			var veteranInt = Mathf.RoundToInt(amount / 100) * 100;
			var veteranExp = ((settings.veteranExpTimeline.Evaluate(currentBattleTimeline) * veteranInt) + AiSize * AiExperience) / (AiSize + veteranInt);
			var veteranTech = ((settings.veteranTechTimeline.Evaluate(currentBattleTimeline) * veteranInt) + AiSize * AiTech) / (AiSize + veteranInt);
			AiSize += veteranInt;
			AiExperience = veteranExp;
			AiTech = veteranTech;
			break;
		}
		RuntimeVars.posterActivated = false;

	}

	/// <summary>
	/// Each weight is the configured probability times how far the army falls short of its timeline
	/// target. An army at half its target size gets a size demand of 2, which doubles that weight.
	/// The slots are positions in reinforcementCollection, and the last slot averages the size and
	/// experience demands.
	/// </summary>
	float[] GetProbabilityLine()
	{
		var probabilityLine = new float[4];

		float currentBattleTimeline = CampaignController.instance.CurrentBattleTimeline;
		var timelineValue = settings.sizeTimeline.Evaluate(currentBattleTimeline * 100);
		var sizeDemand = timelineValue / AiSize;
		probabilityLine[0] = settings.reinforcementCollection[0].probability * sizeDemand;

		timelineValue = settings.expTimeline.Evaluate(currentBattleTimeline * 100);
		var expDemand = timelineValue / AiExperience;
		probabilityLine[1] = settings.reinforcementCollection[1].probability * expDemand;

		timelineValue = settings.techTimeline.Evaluate(currentBattleTimeline * 100);
		var techDemand = timelineValue / AiTech;
		probabilityLine[2] = settings.reinforcementCollection[2].probability * techDemand;

		probabilityLine[3] = ((expDemand + sizeDemand) / 2) * settings.reinforcementCollection[3].probability;

		return probabilityLine;
	}

	// Gets the type of reinforcement to apply
	EnemyArmySettings.Reinforcement GetSelection(float[] probabilityLine, ref float demand)
	{
		var total = probabilityLine.Sum();

		var canon = UnityEngine.Random.Range(0f, total);

		var cumProbability = 0f;

		EnemyArmySettings.Reinforcement selection = null;
		for(int i = 0; i < 4; i++)
		{
			cumProbability += probabilityLine[i];
			if(cumProbability >= canon)
			{
				selection = settings.reinforcementCollection[i];
				demand = probabilityLine[i];
				break;
			}
		}
		return selection;
	}

	public enum eReinforcementType
	{
		SIZE = 0,
		TECHNOLOGY = 1,
		EXPERIENCE = 2,
		VETERANS = 3
	}
}
