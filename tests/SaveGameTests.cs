/*
 * Tests reading and writing saved games for a Hard-difficulty historical battle played as the
 * South. The constructor writes a level JSON under a temporary resources root, points the save
 * folder at persistent data, sets up the AI army for Hard and the South, and then initialises the
 * controllers whose data a new Game captures. Warnings logged through Unity go into a list, so
 * each test can check the exact refusal messages in the order they were logged. The tests save
 * games with SaveNew or write the byte layout by hand, then load them back through Game.Load and
 * Game.LoadSummary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Game = Save.Game;

/// <summary>A historical battle's campaign state, set up as LevelManager starts one, saved and loaded through Save.Game.</summary>
public class SaveGameTests : EngineTest
{
	/// <summary>
	/// Warnings in the order they were logged; tests compare exact ranges, so each failed load must
	/// log exactly where expected.
	/// </summary>
	readonly List<string> warnings = new List<string>();

	public SaveGameTests()
	{
		Application.logMessageReceived += Logged;
		string levelData = Path.Combine(dataFolder, "Resources", "LevelData");
		Directory.CreateDirectory(levelData);
		// The file name matches battle.scene below, so the battle can find this start time when a
		// Game is built.
		File.WriteAllText(Path.Combine(levelData, "Gettysburg.json"), "{ \"prefab\": { \"components\": [ { \"type\": \"BattleLogic\", "
			+ "\"fields\": { \"startTime\": { \"year\": 1863, \"month\": 7, \"day\": 1, \"hour\": 5 } } } ] } }");
		// The root is the parent of LevelData, and the campaign-template test creates its Campaign
		// folder under the same root.
		Resources.root = Path.GetDirectoryName(levelData);

		RuntimeVars.savedGameFolder = Application.persistentDataPath + "/Save/";
		RuntimeVars.playerSide = ESide.South;
		RuntimeVars.startMode = EStartMode.HistoricalBattle;
		RuntimeVars.difficultyLevel = EDifficulty.Hard;
		var army = ScriptableObject.CreateInstance<EnemyArmySettings>();
		// Twelve is the aiSize the version-four test expects to be rebuilt on load.
		army.initialSize = 12;
		army.initialExp = 0.25f;
		army.initialTech = 0.75f;
		Config.gameSettings = ScriptableObject.CreateInstance<GameSettings>();
		// Only one difficulty entry exists, and it matches RuntimeVars.difficultyLevel, so the
		// Hard lookup for the South finds this army.
		Config.gameSettings.difficulties = new[] { new GameSettings.DifficultySetting { difficulty = EDifficulty.Hard, aiArmySettingsSouth = army } };
		var battle = ScriptableObject.CreateInstance<HistoricalBattleSettings>();
		battle.scene = battle.southPrefab = "Gettysburg";
		battle.sceneMarker = battle.steamIDUnion = battle.steamIDCSA = "";

		IDManager.Init(new IDManager.Data());
		ArmyOrderController.Init(new ArmyOrderController.Data());
		EnemyArmyController.Init(new EnemyArmyController.Data());
		CampaignController.Init(new CampaignController.Data(battle));
		var player = new PlayerController.Data();
		player.commanderName = "Longstreet";
		PlayerController.Init(player);
	}

	void Logged(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Warning)
		{
			warnings.Add(message);
		}
	}

	public override void Dispose()
	{
		// Unsubscribing stops later tests from logging into this disposed instance's list.
		Application.logMessageReceived -= Logged;
		base.Dispose();
	}

	static string SaveNew(string slotName)
	{
		var game = new Game(false);
		game.summaryInfo.slotName = slotName;
		// The load-screen test finds these files, so the random names must lie in the saved-game
		// folder.
		string file = IOUtil.GetUniqueRandomFileName();
		game.Save(file);
		return file;
	}

	[Fact]
	public void FilesWithoutTheHeaderAreRefused()
	{
		string foreign = Path.Combine(dataFolder, "foreign.bin");
		string empty = Path.Combine(dataFolder, "empty.bin");
		// BinaryReader reads the leading 5 as a string length, so the header it reads is "Hello",
		// which is refused.
		File.WriteAllText(foreign, "\u0005Hello, not a saved game");
		File.WriteAllBytes(empty, new byte[0]);

		foreach (string file in new[] { foreign, empty })
		{
			Assert.Null(Game.LoadSummary(file));
			Assert.Null(Game.Load(file));
		}
		// Each call on the foreign file logs once, so the first three warnings are foreign,
		// foreign, empty.
		Assert.Equal(new[] { foreign + ": Wrong file header", foreign + ": Wrong file header", empty + ": Wrong file header" }, warnings.GetRange(0, 3));
	}

	[Fact]
	public void UnsupportedVersionsAreRefused()
	{
		string file = SaveNew("Slot");
		byte[] saved = File.ReadAllBytes(file);
		// After the header string (a length byte and 12 characters): the game's version, then the summary's.
		foreach (int offset in new[] { 13, 15 })
		{
			// Clone the bytes so that each pass corrupts only one version field.
			byte[] bytes = (byte[])saved.Clone();
			// Only the low byte of the little-endian ushort changes; the high byte of a valid
			// version is zero, so the field reads 5.
			bytes[offset] = 5;
			File.WriteAllBytes(file, bytes);
			Assert.Null(Game.LoadSummary(file));
			Assert.Null(Game.Load(file));
		}
		// A bad game version makes LoadSummary and Load log different type names, while a bad
		// summary version gives the same message from both; 14 is the length of "Not supported ".
		Assert.Equal(new[] { "save version 5", "Save.Game version 5", "Save.SummaryInfo version 5", "Save.SummaryInfo version 5" },
			warnings.ConvertAll(w => w.Substring(w.IndexOf("Not supported ") + 14)));
	}

	[Fact]
	public void VersionFourSaveGetsItsEnemyArmyFromTheSummary()
	{
		RuntimeVars.startMode = EStartMode.CampaignBattle;
		// This Game only supplies the data blocks that are written in the old version-four layout
		// below.
		Game game = new Game(true);
		string file = Path.Combine(Application.persistentDataPath, "old.sav");
		using (var w = new BinaryWriter(File.Create(file)))
		{
			w.Write("CIV_CAMPAIGN");
			w.Write((ushort)4);
			game.summaryInfo.Write(w);
			// The stream has no enemyArmyControllerData, and the reader must consume the fields in
			// exactly this order.
			w.Write((ushort)5);
			w.Write((int)game.campaign.playerSide);
			w.Write((int)game.campaign.startMode);
			game.campaign.idManagerData.Write(w);
			game.campaign.campaignControllerData.Write(w);
			game.campaign.playerControllerData.Write(w);
			game.campaign.armyOrderControllerData.Write(w);
			w.Write(false);
			w.Write(false);
		}

		// The slot name was never set, so the summary keeps "Unnamed".
		Assert.Equal("Unnamed", Game.LoadSummary(file).slotName);
		Game loaded = Game.Load(file);
		Assert.Equal(12, loaded.campaign.enemyArmyControllerData.aiSize);
		Assert.Equal("Longstreet", loaded.campaign.playerControllerData.commanderName);
	}

	[Fact]
	public void DevelopmentStageIsRefusedOrUpgradedFromTheSidesTemplate()
	{
		string templates = Path.Combine(Resources.root, "Campaign");
		Directory.CreateDirectory(templates);
		File.WriteAllText(Path.Combine(templates, "South.json"), "{ \"stages\": [ { }, { \"mainBattle\": { \"sceneName\": \"Development\" } } ] }");
		File.WriteAllText(Path.Combine(templates, "North.json"), "{ \"stages\": [ { \"mainBattle\": { \"sceneName\": \"Antietam\" } }, "
			+ "{ \"mainBattle\": { \"sceneName\": \"Fredericksburg\" } }, { \"mainBattle\": { \"sceneName\": \"Chancellorsville\" } } ] }");
		RuntimeVars.startMode = EStartMode.CampaignBattle;
		var loaded = new List<Game>();
		foreach (ESide side in new[] { ESide.South, ESide.North })
		{
			RuntimeVars.playerSide = side;
			var game = new Game(true);
			CampaignController.Data data = game.campaign.campaignControllerData;
			// Stage 1 is replaced by a blank stage and made current, so on load only the side's
			// template can say what it is.
			data.stages = new[] { data.stages[0], new Campaign.Stage() };
			data.currentBattle.stageIndex = 1;
			string file = IOUtil.GetUniqueRandomFileName();
			game.Save(file);
			loaded.Add(Game.Load(file));
		}

		// For the South, template stage 1 is "Development", so the load is refused; for the North,
		// stage 0 is kept and the later stages come from the template.
		Assert.True(loaded[0].CheckForDevelopment());
		Assert.False(loaded[0].developmentUpgrade);
		Assert.False(loaded[1].CheckForDevelopment());
		Assert.True(loaded[1].developmentUpgrade);
		Assert.Equal(new[] { "Gettysburg", "Fredericksburg", "Chancellorsville" },
			Array.ConvertAll(loaded[1].campaign.campaignControllerData.stages, s => s.mainBattle.battleSettings.sceneName));
	}

	[Fact]
	public void LoadScreenListsTheReadableSavesNewestFirst()
	{
		File.SetLastWriteTime(SaveNew("Oldest"), DateTime.Now.AddHours(-2));
		SaveNew("Newest");
		File.SetLastWriteTime(SaveNew("Older"), DateTime.Now.AddHours(-1));
		// A file that cannot be read must be left out, which is why only three rows are expected.
		File.WriteAllText(IOUtil.GetUniqueRandomFileName(), "junk");
		var scene = new GameObject("Scene");
		// Components added while the object is inactive wait to run Awake and OnEnable, so
		// slotPrefab is set before anything uses it.
		scene.SetActive(false);
		var page = (UI.Shared.LoadGame.RootController)Scenes.Part(typeof(UI.Shared.LoadGame.RootController), scene.transform);
		var slot = Scenes.Part(typeof(UI.Shared.LoadGame.SlotElement), scene.transform);
		typeof(UI.Shared.LoadGame.RootController).GetField("slotPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, slot.transform);
		scene.SetActive(true);

		// Setting GameType fills the rows; write times of -2h, now and -1h give the order Newest,
		// Older, Oldest.
		page.GameType = EStartMode.HistoricalBattle;
		var rows = Scenes.Field<List<UI.Shared.LoadGame.SlotElement>>(page, "elements");
		Assert.Equal(new[] { "Newest", "Older", "Oldest" }, rows.ConvertAll(row => row.Summary.slotName));
		Assert.True(rows.TrueForAll(row => row.gameObject.activeSelf));
	}
}
