/*
 * Builds a battle scene in a fixed order within one Awake. That covers direct game initialization,
 * renderers and sound, map and terrain controllers, and the battle controller with its level data.
 * UI, AI planners and commanders follow, then the map-point battle setup and effects. On the first
 * frame Update starts the battle logic once and removes this loader.
 */
using Campaign;
using GOAP;
using GOAP.AI;
using JetBrains.Annotations;
using Sound;
using System;
using UnityEngine;

public class SceneLoader: MonoBehaviour
{
	public GameObject unitPreferencesPrefab;
	public GameObject terrainManagerPrefab;
	public GameObject unitManagerPrefab;
	public GameObject playerPreferencesPrefab;
	public GameObject shootEffectsPrefab;
	public GameObject screenShotPrefab;

	public GameObject lordaTorUI;

	public Color  unitsTintColor = Color.white;

	/// <summary>
	/// Instantiates the prefab under this object so it is grouped here.
	/// </summary>
	private void AddPrefab( GameObject prefab )
	{
		GameObject go = (GameObject)Instantiate( prefab );
		go.transform.parent = transform;
	}

	[UsedImplicitly]
	protected void Awake()
	{
		GameLoader.Init( true );

		AddPrefab( playerPreferencesPrefab );

		RenderObjectsPool.Init();
		TerrainController.Init();	

		//prefabs must be added before map controllers are inited
		AddPrefab( unitPreferencesPrefab );

		RenderManager<EffectSprites>.Init();
		RenderManager<TexturedDots>.Init();
		RenderManager<TreeBillboard>.Init();
		RenderManager<UnitSprites>.Init();
		RenderManager<BordersRenderer>.Init();

		SoundSystem.Init();

		FindObjectOfType<CameraController>().Init();
		UnitRectRenderer.Init();

		//Map controllers should be inited before TerrainManager part of map is instantiated
		AddPrefab( terrainManagerPrefab );
		MapPoint.Manager.Init();
		FortificationsManager.Init();

		ReinforcementsController.Init();

		//init battle early in order to attach units' objects and stepPlanners
		switch( RuntimeVars.startMode )
		{
			// New battles start from fresh controller data, with the units carried over by a
			// multi-day controller added when one exists.
			case EStartMode.CampaignBattle:
			case EStartMode.HistoricalBattle:
			case EStartMode.OwnBattle:
				var controllerData = new BattleController.Data();
				if( MultiDayController.instance != null )
				{
					controllerData.units.AddRange( MultiDayController.instance.data.units );
				}
				BattleController.Init( controllerData );
				GameObject go = CampaignController.instance.CurrentBattle.battleSettings.LevelDataPrefab;
				// Keeps the prefab's name instead of Unity's clone suffix, so name lookups still
				// match.
				Instantiate( go ).name = go.name;
				break;
			case EStartMode.SavedBattle:
				// A saved battle restores the stored controller data instead.
				BattleController.Init( RuntimeVars.savedGame.battle.battleControllerData );
				GameObject go2 = CampaignController.instance.CurrentBattle.battleSettings.LevelDataPrefab;
				Instantiate( go2 ).name = go2.name;
				break;
			default:
				// Any other start mode stops scene setup.
				throw new Exception( "Unknown start mode" );
		}
		FindObjectOfType<BattleLogic>().Init();

		GameObject holder = new GameObject( "FrontLinesHolderHack", new Type[] { typeof( FrontLinesHolder ) } );

		FortificationsManager.instance.InitBattleFortifications();

		//Must be after all units in the scene are added
		Instantiate( lordaTorUI );

		//Should be created before UI !!!
		LevelManager.objectsTracker.AddTrackedObject( UI.UIMain.instance, string.Empty );
		Instantiate( Resources.Load( "GUI/Prefabs/BattleUI" ) );

		GameInputController.Init();

		//this part needs already inited UnitsControllers and FortificationController
		AddPrefab( unitManagerPrefab );
		Planner.Init();
		CommanderPlanner.Init();

		CommanderManager.Init();

		MapPoint.Manager.InitBattle();

		AddPrefab( shootEffectsPrefab );

		AddPrefab( screenShotPrefab );

		DeadDotsRenderer.Init();

		// Sets the tint on every shader using the global _Diffuse color.
		Shader.SetGlobalColor( "_Diffuse", unitsTintColor );
	}

	private void Update()
	{
		// Run happens once, because the component destroys itself right after.
		BattleLogic.instance.Run();

		Destroy( this );
	}
}
