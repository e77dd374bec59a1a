/*
 * Runs one battle scene's lifecycle: Init sets up the clock and mission state, Run starts play or
 * deployment, FinishBattle records the result and opens the end window, and Destroy tears it down.
 * Init must run before Run, because Run uses the missionManager that Init finds and initialises.
 * The battle clock has two parts: a real-time anchor (battleStartTime, read from Unity's scaled
 * Time.time) and a calendar anchor (battleStartDate). BattleTime is derived from both. GameSpeed
 * writes the same value into RuntimeVars and Unity's time scale, so game time stops whenever speed
 * is zero.
 */
using System;
using Campaign;
using UnityEngine;

public class BattleLogic : MonoBehaviour
{
	public event Action<float> OnGameSpeedChanged;
	public event Action OnBattleStart;
	public event Action OnBattleFinish;

	/// <summary>
	/// Set by Init and cleared by Destroy, so it is only non-null while a battle is loaded.
	/// </summary>
	public static BattleLogic instance;
	public InputDateTime startTime;
	public float spottingRangeMultiplier = 1f;
	
	DateTime battleStartDate;
	float battleStartTime;

	[NonSerialized] public MissionManager missionManager;
	[NonSerialized] public DifficultyAdaptationSystem difficultyAdaptation;

	public float GameSpeed
	{
		get { return RuntimeVars.timeScale; }
		set
		{
			// Returning early keeps listeners from getting OnGameSpeedChanged when the speed has
			// not actually changed.
			if (RuntimeVars.timeScale == value)
				return;

			RuntimeVars.timeScale = value;
			Time.timeScale = value;
			// Sound is muted while paused and set back to the saved volume option at any non-zero
			// speed.
			if (value == 0)
			{
				SoundController.volumeLevel = 0.0f;
			}
			else
			{
				SoundController.volumeLevel = SavedConfigManager.currentOptions.soundVolume;
			}

			if (OnGameSpeedChanged != null)
				OnGameSpeedChanged(value);
		}
	}

	public EBattleResult BattleResult { get; private set; }


	public void Init()
	{
		instance = this;
		LevelManager.objectsTracker.AddTrackedObject(this);

		Debug.Log(
			"Starting Battle=<color=yellow>" + name + "</color>" +
			" Side=<color=yellow>" + RuntimeVars.playerSide + "</color>" +
			" Mode=<color=yellow>" + RuntimeVars.startMode + "</color>");

		// The battle starts paused. Time.time stops advancing at time scale 0, so the battle clock
		// stays frozen until something sets a non-zero speed.
		GameSpeed = 0;
		battleStartTime = Time.time;

		missionManager = GetComponentInChildren<MissionManager>();
		missionManager.Init();

		if (RuntimeVars.startMode == EStartMode.SavedBattle)
		{
			// Moves the real-time anchor back so that TimeSinceBattleStart already equals the
			// saved value. For example, 600 game seconds with a gameTimeRatio of 10 moves it back
			// 60 real seconds, and (60 × 10) gives 600.
			battleStartTime -= RuntimeVars.savedGame.battle.timeSinceBattleStart / Config.gameSettings.other.gameTimeRatio;
			// Subtracting the elapsed seconds from the saved calendar time means BattleTime
			// reproduces the saved time exactly.
			battleStartDate = RuntimeVars.savedGame.battle.battleTime.AddSeconds(-RuntimeVars.savedGame.battle.timeSinceBattleStart);
		}
		else
		{
			var mission = missionManager.CurrentMission;
			if (mission.overrideTime)
				BattleTime = mission.missionStartTime.GetDateTime;
			else
				battleStartDate = startTime.GetDateTime;
		}

		// Difficulty adaptation is only calculated for fresh starts; a loaded save skips it.
		if (RuntimeVars.startMode != EStartMode.SavedBattle)
		{
			difficultyAdaptation = GetComponent<DifficultyAdaptationSystem>();
			if (difficultyAdaptation != null)
				difficultyAdaptation.Calculate();
		}
	}

	public float TimeSinceBattleStart
	{
		// Converts real scaled seconds since the anchor into game seconds by multiplying by
		// gameTimeRatio.
		get { return (Time.time - battleStartTime) * Config.gameSettings.other.gameTimeRatio; }
	}

	public DateTime BattleTime
	{
		get { return battleStartDate.AddSeconds(TimeSinceBattleStart); }
		// Setting BattleTime moves the calendar anchor and leaves the real-time anchor alone, so
		// the clock keeps running from the new time.
		set { battleStartDate = value.AddSeconds(-TimeSinceBattleStart); }
	}

	public void Run()
	{
		// Listeners are told the battle started before the mission or deploy page is set up.
		if (OnBattleStart != null)
			OnBattleStart();
		switch (RuntimeVars.startMode)
		{
			case EStartMode.OwnBattle:
			case EStartMode.HistoricalBattle:
			case EStartMode.CampaignBattle:
				// With skipDeploy the mission starts at once; otherwise the player first goes to
				// the deploy page.
				if (CampaignController.instance.CurrentBattle.battleSettings.skipDeploy)
				{
					missionManager.InitCurrentMission();
				}
				else
					BattleUIController.instance.CurrentPage = BattleUIController.EPage.Deploy;
				break;

			case EStartMode.SavedBattle:
				try
				{
					// Restores mission progress from the save, then places the camera; any
					// exception here abandons the save.
					missionManager.InitCurrentMission(RuntimeVars.savedGame.battle.missionManagerData);
					CameraController.instance.InitCameraPos();
				}
				catch (Exception e)
				{
					Debug.LogWarning(e.Message);

					// On failure the save is dropped and the player goes back to the camp or the
					// main menu, depending on the save's original mode. The method returns before
					// the asset unload below.
					RuntimeVars.startMode = RuntimeVars.savedGame.campaign.startMode;
					RuntimeVars.savedGame = null;
					switch (RuntimeVars.startMode)
					{
						case EStartMode.OwnBattle:
						case EStartMode.CampaignBattle:
							LevelManager.LoadArmyCamp2D();
							ArmyOrderController.instance.ClearCampaign();
							break;
						case EStartMode.HistoricalBattle:
							LevelManager.LoadMainMenu();
							break;
						default:
							throw new Exception("Unknown saved game mode " + RuntimeVars.startMode);
					}
					return;
				}

				// After a successful load, startMode goes back to the mode the save came from, so
				// later checks see a normal battle type.
				RuntimeVars.startMode = RuntimeVars.savedGame.campaign.startMode;
				RuntimeVars.savedGame = null;
				break;
			default:
				throw new Exception("Unknown start mode " + RuntimeVars.startMode);
		}
		// Frees unused assets. The collector runs twice, with finalizers awaited in between, so
		// objects released by finalizers are also reclaimed.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
	}

	public void FinishBattle(EBattleResult result)
	{
		// Objects that have not spawned are removed before the result is stored and the mission is
		// deactivated.
		BattleController.instance.RemoveNotSpawned();
		Debug.Log("Battle finished. Result=<color=yellow>" + result + "</color>");
		BattleResult = result;
		missionManager.Deactivate();

		// Officers are only healed after the main battle of a campaign stage.
		if (RuntimeVars.startMode == EStartMode.CampaignBattle && CampaignController.instance.CurrentBattleType == EBattleType.Main)
		{
			PlayerController.instance.HealOfficers();
		}

		if (OnBattleFinish != null)
			OnBattleFinish();

		// Achievements are only granted for a historical victory. Each side has its own ID, and
		// the step is skipped when the ID is empty or no Steam helper exists.
		if (RuntimeVars.startMode == EStartMode.HistoricalBattle && result == EBattleResult.Victory)
		{
			switch(RuntimeVars.playerSide)
			{
				case ESide.North:
					if (SteamDataHelper.instance != null && !string.IsNullOrEmpty(CampaignController.instance.CurrentBattle.battleSettings.steamAchievementIDUnion))
					{
						SteamDataHelper.instance.SetAchievement(CampaignController.instance.CurrentBattle.battleSettings.steamAchievementIDUnion);
					}
					break;
				case ESide.South:
					if (SteamDataHelper.instance != null && !string.IsNullOrEmpty(CampaignController.instance.CurrentBattle.battleSettings.steamAchievementIDCSA))
					{
						SteamDataHelper.instance.SetAchievement(CampaignController.instance.CurrentBattle.battleSettings.steamAchievementIDCSA);
					}
					break;
			}
		}

		// The end-of-battle window opens last, after every listener and achievement step has run.
		BattleUIController.instance.windows.battleEnd.Open(BattleUIController.instance.windowsController);
	}

	public void Destroy()
	{
		missionManager.Destroy();
		missionManager = null;
		Destroy(gameObject);
		instance = null;
	}
}
