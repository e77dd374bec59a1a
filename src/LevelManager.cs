/*
 * Routes scene changes through a two-phase sequence. A public Load or Start method stores its
 * argument in a static field and calls DestroyData with a matching Step2 callback. DestroyData
 * tears down whichever of the main menu, battle, 2D camp and global map controllers exist, then
 * shows the loading screen, which hands control to DestroyDataStep2 to unload assets, collect
 * garbage, clear the object tracker and run the callback. The Step2 methods then initialise the
 * ID, order, enemy, campaign and player controllers from saved or fresh data before loading a
 * scene or starting a battle. Init must run first so the loading screen exists.
 */
using System;

using GOAP;
using GOAP.AI;
using Sound;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class LevelManager {
	/// <summary>
	/// Filled by StartCampaign and read once by StartCampaignStep2, which then resets the field to
	/// a default struct.
	/// </summary>
	public struct CampaignStartData {
		public CampaignSettings campaign;
		public PlayerController.CommanderData commander;
		public string commanderName;
	}

	private static string loadingSceneName;
	private static HistoricalBattleSettings historicalBattle;
	private static OwnBattleSettings ownBattle;
	private static CampaignStartData campaignStartData;

	/// <summary>
	/// Continuation set by DestroyData and run at the end of DestroyDataStep2.
	/// </summary>
	private static Action destroyCallback;

	public static readonly ObjectsTracker objectsTracker = new ObjectsTracker();

	/// <summary>
	/// Set while a teardown is pending; it is cleared before the callback runs, so a callback may
	/// start another load.
	/// </summary>
	private static bool destroyInProgress;
	private static LoadingScreen loadingScreen;

	/// <summary>
	/// The loading screen is kept across scene loads; ShowLoadingScreen depends on this having run.
	/// </summary>
	public static void Init() {
		GameObject prefab = Resources.Load<GameObject>("GUI/LoadingScreen");
		var instance = UnityEngine.Object.Instantiate( prefab );
		UnityEngine.Object.DontDestroyOnLoad( instance );
		loadingScreen = instance.GetComponent<LoadingScreen>();
	}

	public static void ShowLoadingScreen( Action callback ) {
		loadingScreen.Show(callback);
	}

	public static void LoadMainMenu() {
		Debug.Log( "Loading <color=yellow>MainMenu</color>" );
		DestroyData( LoadMainMenuStep2 );
		CampaignController.ClearCampaignData();
	}

	static void LoadMainMenuStep2() {
		SceneManager.LoadScene( "MainMenu" );
		Time.timeScale = 1;
	}

	public static void LoadArmyCamp2D() {
		Debug.Log( "Loading <color=yellow>CAMP_2D</color>" );
		DestroyData( LoadArmyCamp2DStep2 );
	}

	static void LoadArmyCamp2DStep2() {
		Time.timeScale = 1;
		SceneManager.LoadScene( "CAMP_2D" );
	}

	/// <summary>
	/// The save is kept in RuntimeVars.savedGame so LoadGameStep2 can read it after teardown.
	/// </summary>
	public static void LoadGame( Save.Game savedGame ) {
		RuntimeVars.savedGame = savedGame;
		DestroyData( LoadGameStep2 );
		CampaignController.ClearCampaignData();
	}

	/// <summary>
	/// Restores the campaign controllers from the save, then picks the destination. A saved battle
	/// loads its level, and a saved multi-day state goes to the 2D camp. Otherwise the current
	/// stage either skips the camp and starts its main battle, or loads the camp.
	/// </summary>
	static void LoadGameStep2() {
		RuntimeVars.startMode = EStartMode.SavedBattle;
		RuntimeVars.difficultyLevel = RuntimeVars.savedGame.summaryInfo.difficulty;
		Debug.Log( "Loading saved battle. Side=<color=yellow>" + RuntimeVars.savedGame.campaign.playerSide +
				   "</color> StartMode=<color=yellow>" + RuntimeVars.savedGame.campaign.startMode + "</color>" );
		RuntimeVars.playerSide = RuntimeVars.savedGame.campaign.playerSide;
		IDManager.Init( RuntimeVars.savedGame.campaign.idManagerData );
		ArmyOrderController.Init( RuntimeVars.savedGame.campaign.armyOrderControllerData );
		EnemyArmyController.Init( RuntimeVars.savedGame.campaign.enemyArmyControllerData );
		CampaignController.Init( RuntimeVars.savedGame.campaign.campaignControllerData );
		PlayerController.Init( RuntimeVars.savedGame.campaign.playerControllerData );
		if (RuntimeVars.savedGame.battle != null) {
			LoadLevel( RuntimeVars.savedGame.battle.levelName );
		}
		else if (RuntimeVars.savedGame.multiDay != null) {
			MultiDayController.Init( RuntimeVars.savedGame.multiDay.multiDayControllerData );
			// LoadArmyCamp2D calls DestroyData again, which does not throw here because
			// destroyInProgress was cleared before this callback ran.
			LoadArmyCamp2D();
		}
		else {
			if (CampaignController.instance.CurrentStage.skipCamp) {
				RuntimeVars.startMode = RuntimeVars.savedGame.campaign.startMode;

				if (RuntimeVars.savedGame.developmentUpgrade) {
					CampaignController.instance.UpdateStageData();
				}

				// savedGame is cleared only on this skip-camp path, before StartBattle; the other
				// paths leave it set.
				RuntimeVars.savedGame = null;

				CampaignController.instance.StartBattle( CampaignController.instance.CurrentStage.mainBattle );
			}
			else {
				LoadArmyCamp2D();
			}
		}
	}

	/// <summary>
	/// sceneName waits in loadingSceneName until LoadLevelStep2 runs after teardown.
	/// </summary>
	public static void LoadLevel( string sceneName ) {
		Debug.Log( "Loading Scene=<color=yellow>" + sceneName + "</color> Mode=<color=yellow>" +
				   RuntimeVars.startMode + "</color>" );
		loadingSceneName = sceneName;
		DestroyData( LoadLevelStep2 );
	}

	static void LoadLevelStep2() {
		InitLevelData();
		SceneManager.LoadScene( loadingSceneName );
	}

	public static void LoadOwnBattle( OwnBattleSettings ownBattle ) {
		LevelManager.ownBattle = ownBattle;
		DestroyData( LoadOwnBattleStep2 );
		CampaignController.ClearCampaignData();
	}

	/// <summary>
	/// Builds fresh campaign data from the own-battle settings and creates the starting corps.
	/// Academy officers are added for custom scenarios, then control goes to the camp.
	/// </summary>
	static void LoadOwnBattleStep2() {
		IDManager.Init( new IDManager.Data() );
		ArmyOrderController.Init( new ArmyOrderController.Data() );
		EnemyArmyController.Init( new EnemyArmyController.Data() );
		CampaignController.Init( new CampaignController.Data( ownBattle ) );

		CampSettings campSettings = CampaignController.instance.CampSettings;

		var playerData = new PlayerController.Data( campSettings );
		// Reconnaissance is set before TotalPoints is read for commanderPoints.
		playerData.commander.reconnaissance = 6;
		playerData.commanderPoints = playerData.commander.TotalPoints;

		PlayerController.Init( playerData );

		campSettings.CreateStartCorps();

		CampaignController.instance.UpdateStageData();

		if (ownBattle.customScenario) {
			CampaignController.instance.CampSettings.AddAcademyOfficers();
		}

		LoadArmyCamp2D();

		// ownBattle is cleared only after LoadArmyCamp2D has started its own teardown cycle.
		ownBattle = null;
	}

	public static void LoadHistoricalBattle( HistoricalBattleSettings historicalBattle ) {
		LevelManager.historicalBattle = historicalBattle;
		DestroyData( LoadHistoricalBattleStep2 );
		CampaignController.ClearCampaignData();
	}

	/// <summary>
	/// Historical battles skip the camp: the player gets default data with reconnaissance 10, and
	/// the current stage's main battle starts straight away.
	/// </summary>
	static void LoadHistoricalBattleStep2() {
		IDManager.Init( new IDManager.Data() );
		ArmyOrderController.Init( new ArmyOrderController.Data() );
		EnemyArmyController.Init( new EnemyArmyController.Data() );
		CampaignController.Init( new CampaignController.Data( historicalBattle ) );

		var playerData = new PlayerController.Data();
		playerData.commander.reconnaissance = 10;
		playerData.commanderPoints = playerData.commander.TotalPoints;

		PlayerController.Init( playerData );

		CampaignController.instance.StartBattle( CampaignController.instance.CurrentStage.mainBattle );

		historicalBattle = null;
	}

	public static void StartCampaign( CampaignStartData data ) {
		campaignStartData = data;

		DestroyData( StartCampaignStep2 );
	}

	static void StartCampaignStep2() {
		IDManager.Init( new IDManager.Data() );
		ArmyOrderController.Init( new ArmyOrderController.Data() );
		EnemyArmyController.Init( new EnemyArmyController.Data() );
		CampaignController.Init( new CampaignController.Data( campaignStartData.campaign ) );

		CampSettings campSettings = CampaignController.instance.CampSettings;

		var playerData = new PlayerController.Data( campSettings );
		// The commander and name chosen for the campaign replace what the campSettings-based
		// constructor produced, and TotalPoints is read from the chosen commander.
		playerData.commander = campaignStartData.commander;
		playerData.commanderPoints = playerData.commander.TotalPoints;
		playerData.commanderName = campaignStartData.commanderName;

		PlayerController.Init( playerData );

		campSettings.CreateStartCorps();

		CampaignController.instance.StartBattle( CampaignController.instance.CurrentStage.mainBattle );

		campaignStartData = new CampaignStartData();
	}

	/// <summary>
	/// Throws "Duplicate call" if an earlier teardown has not reached DestroyDataStep2. Each
	/// teardown branch runs only when that area's controller instance exists, so several can run in
	/// one call.
	/// </summary>
	static void DestroyData( Action callback ) {
		if (destroyInProgress) {
			throw new System.Exception( "Duplicate call" );
		}

		destroyInProgress = true;
		destroyCallback = callback;

		if (MainMenuUIController.instance != null) {
			DestroyMainMenuData();
		}

		if (BattleUIController.instance != null) {
			DestroyLevelData();
		}

		if (Camp2DUIController.instance != null) {
			DestroyCamp2DData();
		}

		if (GlobalMap.RootController.instance != null) {
			DestroyGlobalMapData();
		}

		// The cycle continues when the loading screen invokes DestroyDataStep2.
		ShowLoadingScreen( DestroyDataStep2 );
	}

	/// <summary>
	/// GC runs twice around WaitForPendingFinalizers, so objects released by finalizers are also
	/// collected before the tracker report is taken.
	/// </summary>
	static void DestroyDataStep2() {
		Resources.UnloadUnusedAssets();
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		// The report is logged only when no tracked objects remain undestroyed. The tracker is
		// cleared either way.
		string report = objectsTracker.GetReport( out _, out var undestroyedCount );

		if (undestroyedCount <= 0) {
			Debug.Log( "Data destroyed\n" + report );
		}

		objectsTracker.Clear();

		destroyInProgress = false;

		if (destroyCallback != null) {
			destroyCallback();
		}
	}

	static void DestroyMainMenuData() {
		MainMenuUIController.instance.Destroy();
	}

	public static void InitLevelData() {
		RuntimeVars.deltaRealTime = 0;
		RuntimeVars.timeScale = -1;
	}

	/// <summary>
	/// Aborts the current input command, deactivates missions, and kills units and fortifications
	/// before destroying the battle singletons, pools and renderers that held them.
	/// </summary>
	static void DestroyLevelData() {
		GameInputController.instance.AbortCurrentCommand();
		BattleLogic.instance.missionManager.Deactivate();
		UnitManager.instance.KillUnits();
		FortificationsManager.instance.KillAll();

		DayNightMod.DestroySourceGameObjects();

		// AdvicerManager is the only battle singleton here that is checked for null before being
		// destroyed.
		if (AdvicerManager.instance != null) {
			AdvicerManager.instance.Destroy();
		}

		ReinforcementsController.instance.Destroy();
		IngameUIController.instance.Destroy();

		BattleUIController.instance.Destroy();
		GameInputController.instance.Destroy();
		BattleLogic.instance.Destroy();
		UnitRectRenderer.instance.Destroy();

		UI.UIMain.instance.Destroy();

		MapPoint.ObjectivesManager.instance.Destroy();
		FortificationsManager.instance.Destroy();

		MapPoint.BoostManager.instance.Destroy();
		MapPoint.SupplyManager.instance.Destroy();
		CommanderManager.instance.Destroy();
		CommanderPlanner.instance.Destroy();
		Planner.instance.Destroy();
		UnitManager.instance.Destroy();
		TreesManager.instance.Destroy();
		UnitPreference.instance.Destroy();
		EffectsRenderer.instance.Destroy();
		TrailsRenderer.instance.Destroy();
		TerrainModifiersManager.instance.Destroy();
		SoundSystem.instance.Destroy();
		FrontLinesHolder.instance.Destroy();
		DeadDotsRenderer.Destroy();
		RenderManager<BordersRenderer>.Destroy();
		RenderManager<UnitSprites>.Destroy();
		RenderManager<TreeBillboard>.Destroy();
		RenderManager<TexturedDots>.Destroy();
		RenderManager<EffectSprites>.Destroy();
		RenderObjectsPool.instance.Destroy();
		ObjectsPoolManager.Destroy();
		CameraController.instance.Destroy();
		TerrainController.instance.Destroy();
		PlayerPreferences.instance.Destroy();
		BattleController.instance.Destroy();

		// After teardown, the sound volume is reset to the saved option value.
		SoundController.volumeLevel = SavedConfigManager.currentOptions.soundVolume;
	}

	static void DestroyCamp2DData() {
		Camp2DUIController.instance.Destroy();
		PlayerPreferences.instance.Destroy();
	}

	static void DestroyGlobalMapData() {
		GlobalMap.CameraController.instance.Destroy();
		GlobalMap.RootController.instance.Destroy();
	}
}
