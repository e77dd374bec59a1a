/*
 * Runs one campaign from a single copy of its state: the stages, a pointer to the current stage
 * and battle, the reward tables, a random seed, the academy officers already issued, the history
 * of played battles and the rewards still pending. Init stores a copy of the given Data in the
 * static instance, and GetData hands back another copy, so callers never share the live state. A
 * stage goes through UpdateStageData and then CampAction, which opens the camp or calls
 * StartBattle. StartBattle snapshots the player and army-order controllers into RestartData, and
 * FinishBattleAction records the outcome and either advances through FinishStage or returns to
 * camp. Data and RestartData each write a version number first, so their binary layouts can evolve
 * on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class CampaignController
{
	// ----------------------------------------------------------------------
	public class Data
	{
		/// <summary>
		/// Makes a deep copy. Stages, reward elements, recruits, delayed reward, both lists and any
		/// restart snapshot are rebuilt, while campSettings is shared by reference and
		/// settingsName, seed and the current battle are assigned directly.
		/// </summary>
		public Data( Data cloneObject )
		{
			var length = cloneObject.stages.Length;
			stages = new Campaign.Stage[ length ];
			for( var i = 0; i < length; ++i )
				stages[ i ] = new Campaign.Stage( cloneObject.stages[ i ] );

			currentBattle = cloneObject.currentBattle;
			campSettings = cloneObject.campSettings;

			recruitsSettings = new CampaignSettings.Recruits( cloneObject.recruitsSettings );

			length = cloneObject.gameRewards.Length;
			gameRewards = new CampaignSettings.GameRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				gameRewards[ i ] = new CampaignSettings.GameRewardElement( cloneObject.gameRewards[ i ] );

			length = cloneObject.medalRewards.Length;
			medalRewards = new CampaignSettings.MedalRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				medalRewards[ i ] = new CampaignSettings.MedalRewardElement( cloneObject.medalRewards[ i ] );

			randomSeed = cloneObject.randomSeed;

			length = cloneObject.academyOfficers.Count;
			academyOfficers = new List< string >( length );
			for( var i = 0; i < length; ++i )
				academyOfficers.Add( cloneObject.academyOfficers[ i ] );

			length = cloneObject.playedBattles.Count;
			playedBattles = new List< Campaign.BattleIndex >( length );
			for( var i = 0; i < length; ++i )
				playedBattles.Add( cloneObject.playedBattles[ i ] );

			delayedReward = new Campaign.DelayedReward( cloneObject.delayedReward );
			settingsName = cloneObject.settingsName;

			// A restart snapshot exists only while a battle is in progress, so null is kept as
			// null.
			if( cloneObject.restartData != null )
				restartData = new RestartData( cloneObject.restartData );
		}

		/// <summary>
		/// Starts a fresh campaign from a template, with no current battle, stage 0, no played
		/// battles, no issued officers and nothing pending.
		/// </summary>
		public Data( CampaignSettings settings )
		{
			var length = settings.stages.Length;
			stages = new Campaign.Stage[ length ];
			for( var i = 0; i < length; ++i )
				stages[ i ] = new Campaign.Stage( settings.stages[ i ] );

			currentBattle = new Campaign.BattleIndex
				{
					battleType = Campaign.EBattleType.None,
					battleIndex = 0,
					stageIndex = 0
				};

			campSettings = settings.campSettings;

			recruitsSettings = new CampaignSettings.Recruits( settings.recruitsSettings );

			length = settings.gameRewardSettings.Length;
			gameRewards = new CampaignSettings.GameRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				gameRewards[ i ] = new CampaignSettings.GameRewardElement( settings.gameRewardSettings[ i ] );

			length = settings.medalRewardSettings.Length;
			if( length > 0 )
			{
				medalRewards = new CampaignSettings.MedalRewardElement[ length ];
				for( var i = 0; i < length; ++i )
					medalRewards[ i ] = new CampaignSettings.MedalRewardElement( settings.medalRewardSettings[ i ] );
			}
			else
				medalRewards = new CampaignSettings.MedalRewardElement[ 0 ];

			// Scales Random.value into the positive int range; for example 0.5 gives about
			// 1073741824.
			randomSeed = (int)( Random.value * 2147483647f );

			academyOfficers = new List< string >( 0 );
			playedBattles = new List< Campaign.BattleIndex >( 0 );

			delayedReward = new Campaign.DelayedReward();
			settingsName = settings.name;
		}

		/// <summary>
		/// A one-stage campaign made from a custom battle setup. Recruits use the defaults, and
		/// there are no game or medal rewards.
		/// </summary>
		public Data( OwnBattleSettings settings )
		{
			stages = new Campaign.Stage[ 1 ];
			stages[ 0 ] = new Campaign.Stage( settings );

			currentBattle = new Campaign.BattleIndex
				{
					battleType = Campaign.EBattleType.None,
					battleIndex = 0,
					stageIndex = 0
				};

			// Only the player's side camp is taken, so the chosen side must be set in RuntimeVars
			// before this runs.
			campSettings = settings.GetSideCamp( RuntimeVars.playerSide );

			recruitsSettings = CampaignSettings.Recruits.Default;
			gameRewards = new CampaignSettings.GameRewardElement[ 0 ];
			medalRewards = new CampaignSettings.MedalRewardElement[ 0 ];

			randomSeed = (int)( Random.value * 2147483647f );

			academyOfficers = new List< string >( 0 );
			playedBattles = new List< Campaign.BattleIndex >( 0 );

			delayedReward = new Campaign.DelayedReward();
			settingsName = settings.name;
		}

		/// <summary>
		/// A one-stage campaign for a historical battle. campSettings is not assigned here, so it
		/// stays null and Write stores an empty camp path for it.
		/// </summary>
		public Data( HistoricalBattleSettings settings )
		{
			stages = new Campaign.Stage[ 1 ];
			stages[ 0 ] = new Campaign.Stage( settings );

			currentBattle = new Campaign.BattleIndex
				{
					battleType = Campaign.EBattleType.None,
					battleIndex = 0,
					stageIndex = 0
				};

			recruitsSettings = CampaignSettings.Recruits.Default;
			gameRewards = new CampaignSettings.GameRewardElement[ 0 ];
			medalRewards = new CampaignSettings.MedalRewardElement[ 0 ];

			randomSeed = (int)( Random.value * 2147483647f );

			academyOfficers = new List< string >( 0 );
			playedBattles = new List< Campaign.BattleIndex >( 0 );

			delayedReward = new Campaign.DelayedReward();
			settingsName = settings.name;
		}

		/// <summary>
		/// The first ushort of the stream selects the loader. Versions 6, 9 and VERSION (13) are
		/// read; any other value throws NotSupportedVersion before more bytes are consumed.
		/// </summary>
		public Data( BinaryReader r )
		{
			var reader = r;
			var version = reader.ReadUInt16();
			switch( version )
			{
				case 6:
					LoadV6( r );
					break;

				case 9:
					LoadV9( r );
					break;

				case VERSION:
					LoadCurrent( r );
					break;

				default:
					throw new Save.NotSupportedVersion(
						"Not supported " + GetType() + " version " + version );
			}
		}

		/// <summary>
		/// Reads the version 6 layout. The battle pointer is written in pieces there, played
		/// battles and the delayed reward are not stored, and there is no settings name.
		/// </summary>
		private void LoadV6( BinaryReader r )
		{
			var length = r.ReadInt32();
			// When more than one stage is stored, an extra default stage is added after the loaded
			// ones. For example, 4 stored stages give an array of 5, with index 4
			// default-constructed.
			if( length > 1 )
			{
				stages = new Campaign.Stage[ length + 1 ];
				stages[ length ] = new Campaign.Stage();
			}
			else
				stages = new Campaign.Stage[ length ];

			for( var i = 0; i < length; ++i )
				stages[ i ] = new Campaign.Stage( r );

			// Version 6 stores the stage index on its own, before the camp path.
			currentBattle.stageIndex = r.ReadInt32();

			var campSettingsPath = r.ReadString();
			campSettings = string.IsNullOrEmpty( campSettingsPath ) ? null : CampSettings.LoadTemplate( campSettingsPath );

			currentBattle.battleType = (Campaign.EBattleType)r.ReadInt32();
			// A battle index is present in the stream only when a battle type other than None was
			// stored, so reading it unconditionally would shift every later field.
			if( currentBattle.battleType != Campaign.EBattleType.None )
				currentBattle.battleIndex = r.ReadInt32();

			recruitsSettings = new CampaignSettings.Recruits( r );

			length = r.ReadInt32();
			gameRewards = new CampaignSettings.GameRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				gameRewards[ i ] = new CampaignSettings.GameRewardElement( r );

			length = r.ReadInt32();
			medalRewards = new CampaignSettings.MedalRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				medalRewards[ i ] = new CampaignSettings.MedalRewardElement( r );

			randomSeed = r.ReadInt32();

			length = r.ReadInt32();
			academyOfficers = new List< string >( length );
			for( var i = 0; i < length; ++i )
				academyOfficers.Add( r.ReadString() );

			// Played battles are rebuilt from the stages: any battle that has stats counts as
			// played, listed per stage with secondaries in array order before the main battle. The
			// real play order is not recoverable.
			length = stages.Length;
			playedBattles = new List< Campaign.BattleIndex >();
			for( var i = 0; i < length; ++i )
			{
				var currentStage = stages[ i ];
				for( var j = 0; j < currentStage.secondaryBattles.Length; ++j )
				{
					var battle = currentStage.secondaryBattles[ j ];
					if( battle.stats != null )
						playedBattles.Add( new Campaign.BattleIndex
							{
								battleType = Campaign.EBattleType.Secondary,
								battleIndex = j,
								stageIndex = i
							} );
				}

				if( currentStage.mainBattle.stats != null )
					playedBattles.Add( new Campaign.BattleIndex
						{
							battleType = Campaign.EBattleType.Main,
							battleIndex = 0,
							stageIndex = i
						} );
			}

			delayedReward = new Campaign.DelayedReward();
			settingsName = string.Empty;
		}

		/// <summary>
		/// Version 9 uses the same field order as the current layout but has no restart-data flag
		/// at the end.
		/// </summary>
		private void LoadV9( BinaryReader r )
		{
			var length = r.ReadInt32();
			stages = new Campaign.Stage[ length ];
			for( var i = 0; i < length; ++i )
				stages[ i ] = new Campaign.Stage( r );

			currentBattle = new Campaign.BattleIndex( r );

			var campSettingsPath = r.ReadString();
			campSettings = string.IsNullOrEmpty( campSettingsPath ) ? null : CampSettings.LoadTemplate( campSettingsPath );

			recruitsSettings = new CampaignSettings.Recruits( r );

			length = r.ReadInt32();
			gameRewards = new CampaignSettings.GameRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				gameRewards[ i ] = new CampaignSettings.GameRewardElement( r );

			length = r.ReadInt32();
			medalRewards = new CampaignSettings.MedalRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				medalRewards[ i ] = new CampaignSettings.MedalRewardElement( r );

			randomSeed = r.ReadInt32();

			length = r.ReadInt32();
			academyOfficers = new List< string >( length );
			for( var i = 0; i < length; ++i )
				academyOfficers.Add( r.ReadString() );

			length = r.ReadInt32();
			playedBattles = new List< Campaign.BattleIndex >( length );
			for( var i = 0; i < length; ++i )
				playedBattles.Add( new Campaign.BattleIndex( r ) );

			delayedReward = new Campaign.DelayedReward( r );
			settingsName = r.ReadString();
		}

		/// <summary>
		/// Reads fields in exactly the order Write emits them, so any change to one must be
		/// mirrored in the other.
		/// </summary>
		private void LoadCurrent( BinaryReader r )
		{
			var length = r.ReadInt32();
			stages = new Campaign.Stage[ length ];
			for( var i = 0; i < length; ++i )
				stages[ i ] = new Campaign.Stage( r );

			currentBattle = new Campaign.BattleIndex( r );

			// An empty path means no camp template and yields null; otherwise the template is
			// loaded by the stored name.
			var campSettingsPath = r.ReadString();
			campSettings = string.IsNullOrEmpty( campSettingsPath ) ? null : CampSettings.LoadTemplate( campSettingsPath );

			recruitsSettings = new CampaignSettings.Recruits( r );

			length = r.ReadInt32();
			gameRewards = new CampaignSettings.GameRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				gameRewards[ i ] = new CampaignSettings.GameRewardElement( r );

			length = r.ReadInt32();
			medalRewards = new CampaignSettings.MedalRewardElement[ length ];
			for( var i = 0; i < length; ++i )
				medalRewards[ i ] = new CampaignSettings.MedalRewardElement( r );

			randomSeed = r.ReadInt32();

			length = r.ReadInt32();
			academyOfficers = new List< string >( length );
			for( var i = 0; i < length; ++i )
				academyOfficers.Add( r.ReadString() );

			length = r.ReadInt32();
			playedBattles = new List< Campaign.BattleIndex >( length );
			for( var i = 0; i < length; ++i )
				playedBattles.Add( new Campaign.BattleIndex( r ) );

			delayedReward = new Campaign.DelayedReward( r );
			settingsName = r.ReadString();

			// A boolean flag tells whether a restart snapshot follows, matching the flag Write
			// emits.
			if( r.ReadBoolean() )
				restartData = new RestartData( r );
		}

		/// <summary>
		/// Always writes VERSION first, then every field in the LoadCurrent order.
		/// </summary>
		public void Write( BinaryWriter w )
		{
			w.Write( VERSION );

			var length = stages.Length;
			w.Write( length );
			for( var i = 0; i < length; ++i )
				stages[ i ].Write( w );

			currentBattle.Write( w );

			// Stores the camp template's name, or an empty string when there is none, which the
			// loaders turn back into null.
			w.Write( campSettings
			         ? campSettings.name
			         : string.Empty );

			recruitsSettings.Write( w );

			length = gameRewards.Length;
			w.Write( length );
			for( var i = 0; i < length; ++i )
				gameRewards[ i ].Write( w );

			length = medalRewards.Length;
			w.Write( length );
			for( var i = 0; i < length; ++i )
				medalRewards[ i ].Write( w );

			w.Write( randomSeed );

			length = academyOfficers.Count;
			w.Write( length );
			for( var i = 0; i < length; ++i )
				w.Write( academyOfficers[ i ] );

			length = playedBattles.Count;
			w.Write( length );
			for( var i = 0; i < length; ++i )
				playedBattles[ i ].Write( w );

			delayedReward.Write( w );
			w.Write( settingsName );

			var hasRestartData = restartData != null;
			w.Write( hasRestartData );
			if( hasRestartData )
				restartData.Write( w );
		}

		/// <summary>
		/// Bumping this requires keeping a loader for the old number in the Data(BinaryReader)
		/// switch, or saves in that layout will throw.
		/// </summary>
		private const ushort VERSION = 13;

		public Campaign.Stage[] stages;
		public Campaign.BattleIndex currentBattle;
		public CampSettings campSettings;
		public CampaignSettings.Recruits recruitsSettings;
		public CampaignSettings.GameRewardElement[] gameRewards;
		public CampaignSettings.MedalRewardElement[] medalRewards;
		public int randomSeed;
		public List< string > academyOfficers;
		public List< Campaign.BattleIndex > playedBattles;
		public Campaign.DelayedReward delayedReward;
		public string settingsName;
		public RestartData restartData;
	}

	/// <summary>
	/// A snapshot of the player and army-order controller data taken when a battle starts, so the
	/// battle can be restarted or cancelled back to that state. It has its own version number
	/// inside the Data stream.
	/// </summary>
	public class RestartData
	{
		public RestartData( RestartData cloneObject )
		{
			playerController = new PlayerController.Data( cloneObject.playerController );
			armyOrderController = new ArmyOrderController.Data( cloneObject.armyOrderController );
		}

		/// <summary>
		/// Captures the live singletons' data, so both PlayerController.instance and
		/// ArmyOrderController.instance must exist when this runs.
		/// </summary>
		public RestartData()
		{
			playerController = PlayerController.instance.GetData();
			armyOrderController = ArmyOrderController.instance.GetData();
		}

		public RestartData( BinaryReader r )
		{
			var reader = r;
			var version = reader.ReadUInt16();
			switch( version )
			{
				case VERSION:
					LoadCurrent( r );
					break;

				default:
					throw new Save.NotSupportedVersion(
						"Not supported " + GetType() + " version " + version );
			}
		}

		private void LoadCurrent( BinaryReader r )
		{
			playerController = new PlayerController.Data( r );
			armyOrderController = new ArmyOrderController.Data( r );
		}

		public void Write( BinaryWriter w )
		{
			w.Write( VERSION );

			playerController.Write( w );
			armyOrderController.Write( w );
		}

		/// <summary>
		/// Reinitialises both controllers from the stored data. The snapshot itself is kept, so it
		/// can be applied again on a later restart.
		/// </summary>
		public void Apply()
		{
			PlayerController.Init( playerController );
			ArmyOrderController.Init( armyOrderController );
		}

		private const ushort VERSION = 0;

		private PlayerController.Data playerController;
		private ArmyOrderController.Data armyOrderController;
	}

	// ----------------------------------------------------------------------
	public static CampaignController instance;

	private Data data;

	public bool passQuestionnary;

	// ----------------------------------------------------------------------
	private CampaignController( Data data )
	{
		this.data = new Data( data );
	}

	public static void Init( Data data )
	{
		instance = new CampaignController( data );
	}

	/// <summary>
	/// Returns a deep copy for saving, so the saved object is not changed by further play.
	/// </summary>
	public Data GetData()
	{
		return new Data( data );
	}

	private void Destroy()
	{
		instance = null;
	}

	// ----------------------------------------------------------------------
	public string SettingsName
	{
		get { return data.settingsName; }
	}

	public Campaign.DelayedReward delayedReward
	{
		get { return data.delayedReward; }
	}

	public int RandomSeed
	{
		get { return data.randomSeed; }
		set { data.randomSeed = value; }
	}

	public int CurrentStageIndex
	{
		get { return data.currentBattle.stageIndex; }
	}

	/// <summary>
	/// Picks a uniformly random moment between 1 April 1861 and the current stage's date by scaling
	/// the tick difference by Random.value. With 1000 ticks between them and a value of 0.25, the
	/// result is 250 ticks after the start.
	/// </summary>
	public DateTime RandomDateBeforeStage
	{
		get
		{
			var startDate = new DateTime( 1861, 4, 1 );
			var days = ( CurrentStage.date.GetDateTime - startDate ).Ticks;

			return startDate.AddTicks( (long)( days * Random.value ) );
		}
	}

	/// <summary>
	/// Indexes stages with the current stage index, so it must stay within the stages array.
	/// </summary>
	public Campaign.Stage CurrentStage
	{
		get { return data.stages[ data.currentBattle.stageIndex ]; }
	}

	public Campaign.Stage[] Stages
	{
		get { return data.stages; }
	}

	public CampSettings CampSettings
	{
		get { return data.campSettings; }
	}

	public CampaignSettings.MedalRewardElement[] MedalRewards
	{
		get { return data.medalRewards; }
	}

	public CampaignSettings.GameRewardElement[] GameRewards
	{
		get { return data.gameRewards; }
	}

	public BaseUnitData CurrentRecruitsData
	{
		// Recruit data depends on the camp shop's timeline value, so a camp template must be set.
		get { return data.recruitsSettings.GetData( CampSettings.shopSettings.TimeLineValue ); }
	}

	/// <summary>
	/// Prepares the shop and officers for the current stage. The reward adaptation is computed
	/// first, from earlier stages' results. Then every weapon the player owns has its shop count
	/// set to zero, and the stage's own shop list or the camp's shop settings refill it. Finally
	/// the camp's academy officers are added.
	/// </summary>
	public void UpdateStageData()
	{
		CalcRewardAdaptation();

		var weaponList = PlayerController.instance.Weapons;
		for( var i = weaponList.Count - 1; i >= 0; --i )
			PlayerController.instance.SetShopCount( weaponList[ i ].template, 0 );

		var currentStage = CurrentStage;
		if( currentStage.overrideShopWeapons )
		{
			var shopWeapons = currentStage.shopWeapons;
			for( var i = shopWeapons.Length - 1; i >= 0; --i )
			{
				var shopWeapon = shopWeapons[ i ];
				PlayerController.instance.SetShopCount( shopWeapon.template, shopWeapon.shopCount );
			}
		}
		else
			data.campSettings.shopSettings.Apply();

		data.campSettings.AddAcademyOfficers();
	}

	/// <summary>
	/// Writes one semicolon-separated line per battle, with name or scene marker, level data, date,
	/// shop timeline value and the six adaptation values for the player and the opposing side. Each
	/// stage's secondary battles come first, then its main battle.
	/// </summary>
	public void ListOfBattles()
	{
		var file = new StreamWriter( @"e:\battles.txt" );
		foreach( var stage in Stages )
		{
			var playerAdaptation = 0.0f;
			var playerPsycho = 0.0f;
			var playerPrepare = 0.0f;

			var enemyAdaptation = 0.0f;
			var enemyPsycho = 0.0f;
			var enemyPrepare = 0.0f;

			foreach( var secBattle in stage.secondaryBattles )
			{
				// The accumulators are reset for each secondary battle. The main battle adds onto
				// whatever the last secondary battle left in them, or onto zeros when the stage
				// has none.
				playerAdaptation = playerPsycho = playerPrepare = 0.0f;
				enemyAdaptation = enemyPsycho = enemyPrepare = 0.0f;
				if( secBattle.stats != null )
				{
					secBattle.stats.CalcRewardAdaptation( ref playerAdaptation, ref playerPsycho, ref playerPrepare, RuntimeVars.playerSide );
					secBattle.stats.CalcRewardAdaptation( ref enemyAdaptation, ref enemyPsycho, ref enemyPrepare, RuntimeVars.playerSide == ESide.North ? ESide.South : ESide.North );
				}

				file.WriteLine(
					" + "
					+ secBattle.battleSettings.BattleName + ';'
					+ secBattle.battleSettings.levelDataName + ';'
					+ secBattle.battleSettings.BattleDate.GetDateTime + ';'
					+ CampSettings.shopSettings.Convert( secBattle.battleSettings.BattleDate.GetDateTime ) + ';'
					+ playerAdaptation + ';'
					+ playerPsycho + ';'
					+ playerPrepare + ';'
					+ enemyAdaptation + ';'
					+ enemyPsycho + ';'
					+ enemyPrepare );
			}

			if( stage.mainBattle.stats != null )
			{
				stage.mainBattle.stats.CalcRewardAdaptation( ref playerAdaptation, ref playerPsycho, ref playerPrepare, RuntimeVars.playerSide );
				stage.mainBattle.stats.CalcRewardAdaptation( ref enemyAdaptation, ref enemyPsycho, ref enemyPrepare, RuntimeVars.playerSide == ESide.North ? ESide.South : ESide.North );
			}
			file.WriteLine(
				stage.mainBattle.battleSettings.sceneMarker + ";"
				+ stage.mainBattle.battleSettings.levelDataName + ';'
				+ stage.mainBattle.battleSettings.BattleDate.GetDateTime + ';'
				+ instance.CampSettings.shopSettings.Convert( stage.mainBattle.battleSettings.BattleDate.GetDateTime ) + ';'
				+ playerAdaptation + ';'
				+ playerPsycho + ';'
				+ playerPrepare + ';'
				+ enemyAdaptation + ';'
				+ enemyPsycho + ';'
				+ enemyPrepare );
		}

		file.Close();
	}

	/// <summary>
	/// Builds the correction coefficient for the current stage from the battles fought in up to
	/// stagesToConsider earlier stages. Only battles whose result is not None count.
	/// </summary>
	private void CalcRewardAdaptation()
	{
		var rewardAdaptation = new Campaign.RewardAdaptation();
		var playerAdaptation = 0.0f;
		var playerPsycho = 0.0f;
		var playerPrepare = 0.0f;
		var resultCoeff = 0.0f;
		var battlesCount = 0;

		// The walk runs from the stage just before the current one back to stageIndex minus
		// stagesToConsider, floored at 0. With stage 5 and 3 stages to consider, that is stages 4,
		// 3 and 2. On stage 0 the loop does not run.
		var currentStageIndex = data.currentBattle.stageIndex - 1;
		var firstStageIndex = data.currentBattle.stageIndex - Config.gameSettings.rewardAdaptationSettings.stagesToConsider;
		if( firstStageIndex < 0 )
			firstStageIndex = 0;

		for( var i = currentStageIndex; i >= firstStageIndex; --i )
		{
			var currentStage = data.stages[ i ];

			if( currentStage.mainBattle.result != EBattleResult.None )
			{
				++battlesCount;
				currentStage.mainBattle.stats.CalcRewardAdaptation( ref playerAdaptation, ref playerPsycho, ref playerPrepare, RuntimeVars.playerSide );
				resultCoeff += Config.gameSettings.rewardAdaptationSettings.resultCoeff[ (int)( currentStage.mainBattle.result ) ];
			}

			for( var k = currentStage.secondaryBattles.Length - 1; k > -1; --k )
			{
				var currentBattle = currentStage.secondaryBattles[ k ];
				if( currentBattle.result != EBattleResult.None )
				{
					++battlesCount;
					currentBattle.stats.CalcRewardAdaptation( ref playerAdaptation, ref playerPsycho, ref playerPrepare, RuntimeVars.playerSide );
					resultCoeff += Config.gameSettings.rewardAdaptationSettings.resultCoeff[ (int)( currentBattle.result ) ];
				}
			}
		}

		// The result coefficients are averaged over counted battles, and no battles gives 0. The
		// ratio (prepare + psycho) / adaptation falls back to 1 when adaptation is 0. For example,
		// coefficients 1.2 and 0.8 average to 1.0; adaptation 10, psycho 3 and prepare 2 give 0.5;
		// the correction is then 0.5. With no counted battles the correction is always 0.
		resultCoeff = battlesCount == 0 ? battlesCount : resultCoeff / battlesCount;
		var playerHL = playerAdaptation == 0 ? 1 : ( playerPrepare + playerPsycho ) / playerAdaptation;
		rewardAdaptation.correctionCoefficient = playerHL * resultCoeff;

		Debug.Log( "<color=green>Current reward adaptation:" + rewardAdaptation.correctionCoefficient + "</color>" );
		CurrentStage.rewardAdaptation = rewardAdaptation;
	}

	/// <summary>
	/// Goes straight into the stage's main battle when the stage skips the camp and the last battle
	/// was not a defeat. Otherwise it flags an autosave and loads the 2D camp. Reads
	/// BattleLogic.instance, so it needs a battle to have been run.
	/// </summary>
	public void CampAction()
	{
		if( CurrentStage.skipCamp && BattleLogic.instance.BattleResult != EBattleResult.Defeat )
			StartBattle( CurrentStage.mainBattle );
		else
		{
			Camp2DUIController.doAutoSave = true;
			LevelManager.LoadArmyCamp2D();
		}
	}

	public Campaign.Battle CurrentBattle
	{
		get { return GetBattle( data.currentBattle ); }
	}

	/// <summary>
	/// Gives 0 until at least one battle has been played, even when a current battle is set.
	/// </summary>
	public float CurrentBattleTimeline
	{
		get
		{
			if( data.playedBattles.Count == 0 )
				return 0;

			return CampSettings.shopSettings.Convert( CurrentBattle.battleSettings.BattleDate.GetDateTime );
		}
	}

	public float LastBattleTimeline
	{
		get
		{
			if( data.playedBattles.Count == 0 )
				return 0f;

			return CampSettings.shopSettings.Convert( GetBattle( data.playedBattles[ data.playedBattles.Count - 1 ] ).battleSettings.BattleDate.GetDateTime );
		}
	}

	/// <summary>
	/// The last entry of playedBattles is the battle most recently finished, because
	/// FinishBattleAction appends to it first.
	/// </summary>
	public Campaign.Battle LastBattle
	{
		get { return data.playedBattles.Count == 0 ? null : GetBattle( data.playedBattles[ data.playedBattles.Count - 1 ] ); }
	}

	public Campaign.EBattleType CurrentBattleType
	{
		get { return data.currentBattle.battleType; }
	}

	public Campaign.EBattleType LastBattleType
	{
		get
		{
			if( data.playedBattles.Count == 0 )
				return Campaign.EBattleType.None;

			return data.playedBattles[ data.playedBattles.Count - 1 ].battleType;
		}
	}

	/// <summary>
	/// Autosaves only when past the first stage and the camp UI is present. A failed save is logged
	/// as a warning and does not stop the battle. The battle is matched by reference against the
	/// stage's main battle, otherwise by its position among the secondaries.
	/// </summary>
	public void StartBattle( Campaign.Battle battle )
	{
		if( data.currentBattle.stageIndex > 0 && MonoBehaviourSingleton< Camp2DUIController >.instance != null )
		{
			var save = new Save.Game( false );
			save.summaryInfo.slotName = "AUTOSAVE BATTLE";
			try
			{
				var savePath = RuntimeVars.savedGameFolder + RuntimeVars.startMode + Path.DirectorySeparatorChar + "autosavesb";
				save.Save( savePath );
			}
			catch( Exception e )
			{
				Debug.LogWarning( e.Message );
			}
		}
		var currentStage = CurrentStage;

		if( currentStage.mainBattle == battle )
			data.currentBattle.battleType = Campaign.EBattleType.Main;
		else
		{
			data.currentBattle.battleIndex = Array.IndexOf( currentStage.secondaryBattles, battle );
			data.currentBattle.battleType = Campaign.EBattleType.Secondary;
		}

		// The restart snapshot must be taken before ResetBattleData clears the per-battle state,
		// so a restart returns to the pre-battle armies.
		data.restartData = new RestartData();
		ResetBattleData();

		GAUtil.SendStartBattle( battle );
		LevelManager.LoadLevel( battle.battleSettings.sceneName );
	}

	private void ResetBattleData()
	{
		PlayerController.instance.ResetBattleData();
		ArmyOrderController.instance.ResetBattleData();
	}

	/// <summary>
	/// Rolls the controllers back to the start-of-battle snapshot and keeps it for further
	/// restarts. Any multi-day controller is torn down either way.
	/// </summary>
	public void RestartBattle()
	{
		if( data.restartData != null )
		{
			data.restartData.Apply();
			ResetBattleData();
		}
		if( MultiDayController.instance != null )
			MultiDayController.instance.Destroy();
	}

	/// <summary>
	/// Unlike a restart, this drops the snapshot after applying it. Without a snapshot it does
	/// nothing.
	/// </summary>
	public void CancelBattle()
	{
		if( data.restartData == null )
			return;

		data.restartData.Apply();
		data.restartData = null;
	}

	/// <summary>
	/// Reloads the scene of the current battle without changing campaign state. FinishDayAction
	/// uses it for the next day.
	/// </summary>
	public void ContinueBattle()
	{
		LevelManager.LoadLevel( CurrentBattle.battleSettings.sceneName );
	}

	/// <summary>
	/// Tears down the campaign singletons, this one included, but only when a campaign instance
	/// exists.
	/// </summary>
	public static void ClearCampaignData()
	{
		if( instance != null )
		{
			PlayerController.instance.Destroy();
			EnemyArmyController.instance.Destroy();
			instance.Destroy();
			ArmyOrderController.instance.Destroy();
			IDManager.instance.Destroy();
			if( MultiDayController.instance != null )
				MultiDayController.instance.Destroy();
		}
	}

	/// <summary>
	/// The current battle is added to playedBattles before anything else, so LastBattle and
	/// LastBattleType refer to it for the rest of this method and in FinishStage.
	/// </summary>
	public void FinishBattleAction()
	{
		var battle = CurrentBattle;

		data.playedBattles.Add( data.currentBattle );

		var result = BattleLogic.instance.BattleResult;
		battle.result = result;
		CalcBattleReward( battle, result );

		var scenario = RuntimeVars.startMode + "_" + battle.battleSettings.levelDataName + '_' + RuntimeVars.difficultyLevel;
		const string finish = "Finish";

		// The fame delta sums Reputation items across all pending static rewards, including any
		// not yet claimed from earlier battles.
		var playerFameDelta = 0;
		for( var i = data.delayedReward.staticReward.Count - 1; i >= 0; --i )
		{
			var staticReward = data.delayedReward.staticReward[ i ];
			if( staticReward.item is RewardItem.Reputation )
				playerFameDelta += staticReward.Count;
		}
		GAUtil.LogEvent( scenario, finish, "PlayerFameDelta", playerFameDelta );

		GAUtil.LogEvent( scenario, finish, result.ToString(), 0 );

		// Outside campaign mode the method stops here and returns to the main menu. The restart
		// snapshot and current battle pointer are left as they are.
		if( RuntimeVars.startMode != EStartMode.CampaignBattle )
		{
			LevelManager.LoadMainMenu();
			return;
		}

		data.restartData = null;
		data.currentBattle.battleType = Campaign.EBattleType.None;

		ArmyOrderController.instance.ClearCampaign();
		ResetSupply();

		// A finished main battle ends the stage; a secondary battle leads back to the camp, or
		// straight into the main battle when the stage skips the camp.
		if( LastBattleType == Campaign.EBattleType.Main )
			FinishStage();
		else
			CampAction();
	}

	/// <summary>
	/// Past the last stage the campaign-win page opens, or the campaign-loss page when its main
	/// battle was lost. A stage whose main battle scene is "Development" is a placeholder.
	/// </summary>
	private void FinishStage()
	{
		var nextStageIndex = data.currentBattle.stageIndex + 1;

		if( nextStageIndex >= Stages.Length )
		{
			Camp2DUIController.startPage = LastBattle.result == EBattleResult.Defeat ? Camp2DUIController.EPage.CampaignLoss : Camp2DUIController.EPage.CampaignWin;
			LevelManager.LoadArmyCamp2D();
		}
		else
		{
			// When the next stage is a placeholder, the player's side template is reloaded by side
			// name. If that template now has a real battle at this index, stages from here to its
			// end are replaced from it, and earlier stages keep their played results.
			++data.currentBattle.stageIndex;
			if( CurrentStage.mainBattle.battleSettings.sceneName == "Development" )
			{
				var playerSideSettings = CampaignSettings.LoadTemplate( RuntimeVars.playerSide.ToString() );
				var newStages = playerSideSettings.stages;
				if( newStages[ data.currentBattle.stageIndex ].mainBattle.sceneName != "Development" )
				{
					var newTotalSize = playerSideSettings.stages.Length;
					Array.Resize( ref data.stages, newTotalSize );
					for( var i = data.currentBattle.stageIndex; i < newTotalSize; ++i )
						data.stages[ i ] = new Campaign.Stage( playerSideSettings.stages[ i ] );
				}
			}
			// Still a placeholder: the game is saved under a unique file name and a confirmation
			// is shown whose close handler returns to the main menu. A failed save shows the error
			// message instead, with the same close handler.
			if( CurrentStage.mainBattle.battleSettings.sceneName == "Development" )
			{
				var save = new Save.Game( true );
				save.summaryInfo.slotName = "Last battle " + RuntimeVars.playerSide;
				try
				{
					save.Save( IOUtil.GetUniqueRandomFileName() );
					MonoBehaviourSingleton< BattleUIController >.instance.ShowConfirmation(
						"Development in progress\n\n" +
						"This is the last battle of Early Access campaign.\n" +
						"The game is automatically saved to continue when a new battle is added.", EButton.Ok,
						OnInDevelopmentClosed );
				}
				catch( Exception e )
				{
					Debug.LogWarning( e.Message );
					MonoBehaviourSingleton< BattleUIController >.instance.ShowConfirmation( e.Message, EButton.Ok, OnInDevelopmentClosed );
				}
			}
			else
			{
				UpdateStageData();
				CampAction();
			}
		}
	}

	private void OnInDevelopmentClosed( EButton button )
	{
		LevelManager.LoadMainMenu();
	}

	/// <summary>
	/// Ends one day of a multi-day battle. It starts fresh multi-day data and removes dead
	/// officers. Wounded officers move to the player's reserve. It refreshes supply and then
	/// reloads the same battle scene.
	/// </summary>
	public void FinishDayAction()
	{
		MultiDayController.Init( new MultiDayController.Data() );
		ArmyOrderController.instance.ClearCampaign();

		// Remove dead and wounded officers
		var playerCorps = ArmyOrderController.instance.PlayerCorps;
		for( var i = playerCorps.Count - 1; i >= 0; --i )
		{
			var batalions = playerCorps[ i ].divisions;
			for( var j = batalions.Count - 1; j >= 0; --j )
			{
				var batalion = batalions[ j ];
				if( batalion.officer == null )
					continue;

				if( batalion.officer.dead )
					batalion.officer = null;
				else if( batalion.officer.wounded )
				{
					PlayerController.instance.AddReserveOfficer( batalion.officer );
					batalion.officer = null;
				}
			}
		}
		// Refuel supply
		for( var side = ESide.South; side < ESide.NumSides; ++side )
		{
			var corpsList = ArmyOrderController.instance.GetSideCorps( side );
			for( var i = 0; i < corpsList.Count; ++i )
			{
				var corps = corpsList[ i ];
				for( var j = corps.units.Count - 1; j >= 0; --j )
				{
					var unitInitData = MultiDayController.instance.GetUnit( corps.units[ j ] ).initData;
					if( unitInitData is SupplyModelInitData )
					{
						corps.CreateDefaultSupply();
						break;
					}
				}
				corps.RefuelSupply();
			}
		}
		ContinueBattle();
	}

	/// <summary>
	/// Sums the army capacity rewards of all stages before the current one; on stage 2 that is
	/// stages 0 and 1.
	/// </summary>
	public ArmyCapacity CapacityBonus
	{
		get
		{
			var result = new ArmyCapacity();
			for( var i = 0; i < data.currentBattle.stageIndex; ++i )
				result += data.stages[ i ].reward.armyCapacity;

			return result;
		}
	}

	/// <summary>
	/// Every player corps gets default supply and a full refuel after a campaign battle.
	/// </summary>
	private void ResetSupply()
	{
		var playerCorps = ArmyOrderController.instance.PlayerCorps;
		for( var i = 0; i < playerCorps.Count; ++i )
		{
			var corps = playerCorps[ i ];
			corps.CreateDefaultSupply();
			corps.RefuelSupply();
		}
	}

	/// <summary>
	/// Adds to the pending rewards each battle reward whose result is Any or equals the actual
	/// result and whose difficulty mask shares a bit with the current difficulty. It then sums
	/// CommanderPoints over all pending rewards and adds the player's current points to find an
	/// earned medal. The medal is queued only if the player lacks it and it is not already pending.
	/// </summary>
	private void CalcBattleReward( Campaign.Battle battle, EBattleResult result )
	{
		var rewardSettings = battle.battleSettings.rewardSettings;
		if( rewardSettings == null )
			return;

		var rewards = rewardSettings.rewards;
		var rewardCount = rewards.Length;

		for( var i = 0; i < rewardCount; ++i )
		{
			var battleReward = rewards[ i ];
			if( ( battleReward.result != EBattleResult.Any ) && ( battleReward.result != result ) )
				continue;

			if( ( battleReward.difficultyOptions & RuntimeVars.difficultyLevel ) == 0 )
				continue;

			data.delayedReward.staticReward.Add( battleReward );
		}

		rewardCount = data.delayedReward.staticReward.Count;
		var prestige = 0;
		for( var i = 0; i < rewardCount; ++i )
		{
			var battleReward = data.delayedReward.staticReward[ i ];
			if( battleReward.item.Type == ERewardType.CommanderPoints )
				prestige += battleReward.Count;
		}

		var currentPoints = PlayerController.instance.CommanderPoints + prestige;
		var medal = GetMedal( currentPoints );
		if( ( medal != null )
		&&	!PlayerController.instance.HasMedal( medal )
		&&  !data.delayedReward.medals.Contains( medal ) )
			data.delayedReward.medals.Add( medal );
	}

	/// <summary>
	/// Scans the medal table in order and stops at the first cost not below the given points,
	/// returning the medal before it. With ascending costs 100, 200 and 300, 250 points yield the
	/// 200 medal and exactly 100 points yield null.
	/// </summary>
	private MedalTemplate GetMedal( int points )
	{
		var medalRewards = MedalRewards;
		var length = medalRewards.Length;
		if( length == 0 )
			return null;

		CampaignSettings.MedalRewardElement medal = null;
		for( var i = 0; i < length; ++i )
		{
			if( medalRewards[ i ].cost >= points )
				break;

			medal = medalRewards[ i ];
		}

		return medal != null ? medal.medal : null;
	}

	/// <summary>
	/// Picks at random, with Random.Range's exclusive upper bound, among the current stage's
	/// academy officers of the given rank whose asset path has not been issued before. The chosen
	/// path is recorded, so the same officer is never issued twice in a campaign. Returns null when
	/// no candidates remain.
	/// </summary>
	public GOAP.UnitOfficer CreateAcademyOfficer( EOfficerRank rank )
	{
		var academyOfficersSettings = CurrentStage.academyOfficers;
		var length = academyOfficersSettings.Length;

		var academyOfficers = new List< OfficerTemplate >();

		for( var i = 0; i < length; ++i )
		{
			var academyOfficer = academyOfficersSettings[ i ];
			if( ( academyOfficer.Rank == rank ) && !data.academyOfficers.Contains( academyOfficer.assetPath ) )
				academyOfficers.Add( academyOfficer );
		}

		length = academyOfficers.Count;
		if( length <= 0 )
			return null;

		var officer = academyOfficers[ Random.Range( 0, length ) ];
		data.academyOfficers.Add( officer.assetPath );
		return new GOAP.UnitOfficer( officer );
	}

	/// <summary>
	/// Matches level data names stage by stage, checking the main battle before the secondaries,
	/// and returns the first match. Logs an error and returns null when nothing matches.
	/// </summary>
	public Campaign.Battle GetBattle( string battleName )
	{
		for( int i = 0, stageCount = data.stages.Length; i < stageCount; ++i )
		{
			if( data.stages[ i ].mainBattle.battleSettings.levelDataName.Equals( battleName ) )
				return data.stages[ i ].mainBattle;

			for( int j = 0, secondaryBattleCount = data.stages[ i ].secondaryBattles.Length; j < secondaryBattleCount; ++j )
			{
				if( data.stages[ i ].secondaryBattles[ j ].battleSettings.levelDataName.Equals( battleName ) )
					return data.stages[ i ].secondaryBattles[ j ];
			}
		}

		Debug.LogError( "Unknown battle type " + battleName );
		return null;
	}

	/// <summary>
	/// None yields null, as does any unrecognised type after logging. Main and Secondary index into
	/// the given stage without bounds checks.
	/// </summary>
	public Campaign.Battle GetBattle( Campaign.BattleIndex index )
	{
		var stage = data.stages[ index.stageIndex ];
		switch( index.battleType )
		{
			case Campaign.EBattleType.Main:
				return stage.mainBattle;

			case Campaign.EBattleType.Secondary:
				return stage.secondaryBattles[ index.battleIndex ];

			case Campaign.EBattleType.None:
				return null;

			default:
				Debug.LogError( "Unknown battle type " + index.battleType );
				return null;
		}
	}

	/// <summary>
	/// Only isPlayerWin decides the result. A Victory in the last played battle yields
	/// PROGRESS_WIN, and any other result, or no played battles, yields PROGRESS_LOST.
	/// </summary>
	public ReportSettings.eReportType PlayerEfficiency
	{
		get
		{
			var playerEfficiency = 0;
			var enemyEfficiency = 0;
			var isPlayerWin = true;

			if( data.playedBattles.Count > 0 )
			{
				var battle = GetBattle( data.playedBattles[ data.playedBattles.Count - 1 ] );
				if( battle.result == EBattleResult.Victory )
				{
					playerEfficiency += 25;
					isPlayerWin = false;
				}

				var playerKills = battle.stats.Kills( RuntimeVars.playerSide, EUnitKind.Any );
				var playerLosses = battle.stats.HpLosses( RuntimeVars.playerSide, EUnitKind.Any );

				playerEfficiency += (int)( 75f * playerKills / playerLosses );
			}

			if( data.playedBattles.Count > 1 )
			{
				var battle = GetBattle( data.playedBattles[ data.playedBattles.Count - 2 ] );
				if( battle.result == EBattleResult.Victory )
					enemyEfficiency += 25;

				var enemyKills = battle.stats.Kills( RuntimeVars.playerSide, EUnitKind.Any );
				var enemyLosses = battle.stats.HpLosses( RuntimeVars.playerSide, EUnitKind.Any );

				enemyEfficiency += (int)( 75f * enemyKills / enemyLosses );
			}

			return isPlayerWin ? ReportSettings.eReportType.PROGRESS_LOST : ReportSettings.eReportType.PROGRESS_WIN;
		}
	}

	/// <summary>
	/// Loads a prefab from the LevelData folder under Resources. Unity returns null when no asset
	/// of that name and type exists.
	/// </summary>
	public static GameObject LoadLevelDataPrefab( string prefabName )
	{
		return Resources.Load< GameObject >( "LevelData/" + prefabName );
	}
}
