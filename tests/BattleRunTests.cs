/*
 * Drives the real game through its menus and scenes to check a historical battle from start to
 * finish. StartShiloh boots to the main menu, clicks through the battle, side and difficulty pages
 * until the battle UI exists, and every test begins with it. Units, Charge and helpers from other
 * test classes then read or steer the live UnitManager, while Frames and RunUntil advance the
 * simulation between assertions. Tests check unit stats, mission points, saves and scene changes,
 * and each ends by checking the captured log for exception text. StartShiloh must run before any
 * test touches the UnitManager or BattleLogic singletons.
 */
using System.Linq;
using GOAP;
using GOAP.AI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A historical battle started from the main menu (Shiloh, as the Union) that runs by itself: the units'
/// planners and the AI commander, the mission's points and reinforcements, the battle's end, and its save and load.</summary>
public class BattleRunTests : EngineTest
{
	/// <summary>Chooses Shiloh on normal from the main menu, as the Union or the side whose button is named, and starts the
	/// battle from the deploy page (or stays there).</summary>
	internal static void StartShiloh(string sideButton = "northButton", bool start = true)
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		var page = menu.pages.chooseHistoricalBattle;
		// Index 1 picks the second scene element in child order, so reordering the page's entries
		// changes which battle starts.
		Scenes.Click(page.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>()[1]);
		Scenes.Click(Scenes.Field<Button>(page, "continueButton"));
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, sideButton));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		// Loading is complete once the battle UI singleton exists; the battle then waits on its
		// deploy page until Start is clicked.
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		// Passing start as false leaves the battle on the deploy page, so a caller can seed the
		// random state before clicking Start itself.
		if (start)
		{
			Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		}
	}

	internal static UnitModel[] Units()
	{
		// Only the first unitsCount entries of the units array are live. ToArray takes a snapshot,
		// so units that arrive later, such as reinforcements, need a fresh call.
		return UnitManager.instance.units.Take(UnitManager.instance.unitsCount).ToArray();
	}

	/// <summary>Charges the unit at the target: its flag clicked, the target's aimed at with the right button, then the
	/// actions panel's charge.</summary>
	internal static void Charge(UnitModel unit, UnitModel target)
	{
		CampaignCourseTests.Select(unit);
		// Button 1 is the right button, clicked at the screen position of the target's HUD to aim
		// the order at it.
		Scenes.Click(Object.FindObjectsOfType<BaseHud>().First(hud => hud.Unit == target).transform.position, 1);
		Scenes.Click(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.chargeButton);
	}

	[Fact]
	public void BothArmiesFightByThemselvesTheAiCommandingTheConfederatesAndEachSideSeesOnlyWhatItsUnitsSee()
	{
		StartShiloh();
		UnitModel[] start = Units();
		// Hit points and ammunition are recorded per unit before anything runs, so later
		// comparisons show losses against the opening values.
		var hp = start.ToDictionary(unit => unit, unit => unit.hp);
		var ammunition = start.ToDictionary(unit => unit, unit => unit.ammunitionCurrentCost);
		UnitModel southInfantry = start.Single(unit => unit.side == ESide.South && unit.kind == EUnitKind.Infantry);
		UnitModel northDivision = start.Single(unit => unit.strID == "NorthFirstDivision");
		// This precondition matters: the Confederate infantry starts out of range, so any shot it
		// fires must follow its own advance.
		Assert.False(southInfantry.InArea(northDivision, ERange.InRangeAttackArea));
		// The AI's infantry closes in on the Union line until it is in range, and fires.
		RunUntil(() => southInfantry.ammunitionCurrentCost < ammunition[southInfantry], 200);
		Assert.True(southInfantry.InArea(northDivision, ERange.InRangeAttackArea));
		Assert.True(southInfantry.ammunitionCurrentCost < ammunition[southInfantry]);
		Assert.Equal(ESide.North, southInfantry.Target.side);

		// This refreshed list includes units spawned since the start, such as the reinforcement,
		// which the start snapshot lacks.
		UnitModel[] units = Units();
		// Guards against broken arithmetic anywhere in the stats, not only in the units that
		// fought.
		Assert.DoesNotContain(units, unit => float.IsNaN(unit.hp) || float.IsNaN(unit.morale) || float.IsNaN(unit.Condition) || float.IsInfinity(unit.currentData.stamina));
		UnitModel[] south = units.Where(unit => unit.side == ESide.South).ToArray();
		// ContainsKey limits the pick to units present at the start, so the ammunition lookup
		// below cannot throw KeyNotFoundException.
		UnitModel northInfantry = units.First(unit => unit.side == ESide.North && unit.kind == EUnitKind.Infantry && hp.ContainsKey(unit));
		UnitModel reinforcement = units.Single(unit => unit.strID == "NorthThirdBrigade");
		// The commander sends its troops to kill the weaker Union guns within reach.
		Goal goal = south.Select(unit => unit.aiData?.assignedGoal).First(g => g != null);
		Assert.Equal(EGoalState.InExecution, goal.state);
		Assert.Equal(EGoalResolutionType.Kill, goal.goalResolutionType);
		Assert.Equal(EUnitKind.Artillery, ((UnitModel)goal.goalObject).kind);
		// Assert.Single returns the goal's only action, which must be an AttackGoal.
		Assert.IsType<GOAP.AI.Action.AttackGoal>(Assert.Single(goal.actions));
		Assert.True(northInfantry.ammunitionCurrentCost < ammunition[northInfantry]);
		// These checks search start rather than units, because the hp dictionary only has keys for
		// the original units.
		Assert.Contains(start, unit => unit.side == ESide.North && unit.hp < hp[unit]);
		Assert.Contains(start, unit => unit.side == ESide.South && unit.hp < hp[unit]);
		Assert.Contains(units, unit => unit.side == ESide.North && unit.morale < 1f);
		Assert.Contains(south, unit => unit.morale < 1f);
		// A Condition below 1 shows the reinforcement has tired since it arrived.
		Assert.True(reinforcement.Condition < 1f);
		Assert.True(south.Single(unit => unit.kind == EUnitKind.Infantry).State(EUnitState.VisibleToLOS));
		Assert.True(northInfantry.State(EUnitState.VisibleToEnemy));
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheUnionDivisionChargedFromTheActionsPanelMeetsTheConfederatesInMeleeAndBothLoseMenToIt()
	{
		StartShiloh();
		UnitModel north = Units().Single(unit => unit.strID == "NorthFirstDivision"), south = Units().Single(unit => unit.strID == "SouthFirstDivision");
		// Melee values are read before any fighting so the later growth check has a baseline.
		float northMelee = north.currentData.melee, southMelee = south.currentData.melee;
		// The battle is left to settle for a few frames after Start before the division is
		// selected.
		Frames(10);
		Charge(north, south);
		// One frame is enough for the charge order to set the Charging flag and the target.
		Frames(1);
		Assert.True(north.flags[(int)EUnitState.Charging]);
		Assert.Same(south, north.Target);

		RunUntil(() => north.flags[(int)EUnitState.MeleeCombat], 100);
		// Hit points are taken at the moment of contact, so any loss measured after the wait comes
		// from the melee itself.
		float northHp = north.hp, southHp = south.hp;
		// A condition that is never true makes RunUntil use its whole count, so it serves here as
		// a fixed wait.
		RunUntil(() => false, 10);
		Assert.True(north.flags[(int)EUnitState.MeleeCombat] && south.flags[(int)EUnitState.MeleeCombat]);
		Assert.True(north.hp < northHp && south.hp < southHp);
		// Each side's melee grows only with the men it cuts down in melee.
		Assert.True(north.currentData.melee > northMelee && south.currentData.melee > southMelee);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheUnionTakesAndHoldsTheLandingItsReinforcementComesWhenDueTheDepotRefillsItsGunsAndTheSignalStationIsItsToo()
	{
		StartShiloh();
		MapPoint.ObjectivePoint landing = MapPoint.ObjectivesManager.instance.activePoints.Single(point => point.name == "Pittsburg Landing");
		// Single also asserts that the mission has exactly one supply point and one boost point.
		MapPoint.SupplyPoint depot = MapPoint.SupplyManager.instance.activePoints.Single();
		MapPoint.BoostPoint station = MapPoint.BoostManager.instance.activePoints.Single();
		Assert.Equal(ESide.Neutral, landing.Side);
		// The reinforcement is not on the field at the start; it only appears once it falls due.
		Assert.DoesNotContain(Units(), unit => unit.strID == "NorthThirdBrigade");

		RunUntil(() => Units().Any(unit => unit.strID == "NorthThirdBrigade"), 100);
		// The reinforcement must arrive within ten seconds of its scheduled battle time.
		Assert.InRange(BattleLogic.instance.BattleTime, new System.DateTime(1862, 4, 6, 5, 2, 0), new System.DateTime(1862, 4, 6, 5, 2, 10));
		UnitModel reinforcement = Units().Single(unit => unit.strID == "NorthThirdBrigade");
		Assert.Equal(ESide.North, reinforcement.side);

		RunUntil(() => landing.Side == ESide.North, 100);
		Assert.Equal(ESide.North, landing.Side);
		// After the capture, a further fixed wait checks that the Union holds the landing rather
		// than only touching it.
		RunUntil(() => false, 60);
		Assert.Equal(ESide.North, landing.Side);
		Assert.Equal(ESide.North, station.Side);
		// The guns fire, and the depot fills them up again.
		UnitModel guns = Units().Single(unit => unit.side == ESide.North && unit.kind == EUnitKind.Artillery);
		RunUntil(() => guns.ammunitionCurrentCost < guns.ammunitionTotalCost, 100);
		Assert.True(guns.ammunitionCurrentCost < guns.ammunitionTotalCost);
		// The depot's supply is read before the refill, so its drop shows the depot paid for the
		// ammunition.
		float supply = depot.CurrentSupplyCost;
		RunUntil(() => guns.ammunitionCurrentCost == guns.ammunitionTotalCost, 20);
		Assert.Equal(guns.ammunitionTotalCost, guns.ammunitionCurrentCost);
		Assert.True(depot.CurrentSupplyCost < supply);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheBattleMenuSavesTheBattleAndTheMainMenusLoadPageLoadsItBackWithTheUnitsWhereTheyStood()
	{
		StartShiloh();
		RunUntil(() => false, 20);
		UI.Battle.Menu.RootController menu = BattleUIController.instance.windows.menu;
		// Escape opens the menu, closes it and opens it again.
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.Same(menu, BattleUIController.instance.windowsController.CurrentWindow);
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.Null(BattleUIController.instance.windowsController.CurrentWindow);
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.Same(menu, BattleUIController.instance.windowsController.CurrentWindow);
		// Positions are keyed by strID because loading creates new unit objects, and the old
		// references will not match them.
		var positions = Units().ToDictionary(unit => unit.strID, unit => unit.position);
		System.DateTime time = BattleLogic.instance.BattleTime;

		Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
		var save = menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>();
		Scenes.Click(save.saveButton);
		// Single assumes the historical-battle save folder starts empty, so this save must be the
		// only file in it.
		string[] files = System.IO.Directory.GetFiles(RuntimeVars.savedGameFolder + "HistoricalBattle");
		Assert.Single(files);
		Assert.Equal("Shiloh: Union army", Save.Game.LoadSummary(files[0]).slotName);

		// Gives the save time to finish and the menu time to return to its Normal state.
		Frames(120);
		Assert.Equal(UI.Battle.Menu.RootController.EState.Normal, menu.State);
		Assert.DoesNotContain("Exception", log.ToString());
		// Leaving the battle, no camera's render callback (the game's OnPostRender) meets an object that the exit destroyed.
		var rendering = new System.Collections.Generic.List<string>();
		// Only exceptions whose stack trace passes through an OnPostRender call are collected; the
		// handler is attached just around the exit and removed afterwards.
		Application.LogCallback logged = (message, stackTrace, type) =>
		{
			if (type == LogType.Exception && stackTrace.Contains(".OnPostRender("))
			{
				rendering.Add(message + "\n" + stackTrace);
			}
		};
		Application.logMessageReceived += logged;
		Scenes.Click(menu.normalState.transform.Find("exitButton"));
		// Exiting asks for confirmation, and its Ok button is what unloads the battle.
		Scenes.Click(Object.FindObjectOfType<UI.Shared.Window.Confirmation.RootController>().transform.Find("Ok"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		Application.logMessageReceived -= logged;
		Assert.Empty(rendering);
		MainMenuUIController main = MainMenuUIController.instance;
		Scenes.Click(main.rightPanel.contentGO.transform.Find("Load"));
		var load = main.pages.load.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		Scenes.Click(Scenes.Field<Button>(load, "historicalButton"));
		var rows = load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>();
		Assert.Equal(new[] { "Shiloh: Union army" }, rows.Select(row => row.Summary.slotName));
		// The row shows the battle's date, which the save's summary holds.
		Assert.Equal(time.ToString("d MMM yyyy"), Scenes.Field<Text>(rows[0], "inGameTime").text);
		// Load does nothing before a save is picked.
		int loaded = log.ToString().Length;
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		Assert.DoesNotContain("Exception", log.ToString().Substring(loaded));
		Scenes.Click(rows[0]);
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		// Polls for up to 600 frames until the new battle UI reaches its General page. The loop
		// does not fail on timeout, so the assertions below catch a load that never finished.
		for (int i = 0; i < 600 && (BattleUIController.instance == null || BattleUIController.instance.CurrentPage != BattleUIController.EPage.General); i++)
		{
			Frames(1);
		}

		Assert.Equal("Shiloh", SceneManager.GetActiveScene().name);
		Assert.Equal(EStartMode.HistoricalBattle, RuntimeVars.startMode);
		Assert.Equal(BattleUIController.EPage.General, BattleUIController.instance.CurrentPage);
		// The loaded battle time may run up to a second past the saved time because of the frames
		// already stepped.
		Assert.InRange(BattleLogic.instance.BattleTime, time, time.AddSeconds(1));
		foreach (UnitModel unit in Units())
		{
			Vector3 saved = positions[unit.strID];
			// Only x and z are compared, so a height difference after loading does not fail the
			// check; each unit must stand within one unit of its saved spot.
			Assert.True(Vector2.Distance(new Vector2(saved.x, saved.z), new Vector2(unit.position.x, unit.position.z)) < 1f, unit.strID + " at " + unit.position + ", saved at " + saved);
		}
		// The count check ensures the load added no units, since the loop above would not notice
		// extras.
		Assert.Equal(positions.Count, Units().Length);
		Frames(60);
		Assert.DoesNotContain("Exception", log.ToString().Substring(loaded));
	}

	[Fact]
	public void ABattleSavedWhileTheUnionGeneralLivesWithNoDotsLeftLoadsFromTheBattleMenuWithHimOnTheField()
	{
		StartShiloh(start: false);
		// Seeding Unity's random state before Start makes the fire that wears the general down
		// repeatable.
		Random.InitState(1);
		Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		Frames(10);
		// Sent up to the Confederate division, the general is shot down to his last men: no dot is left of him.
		UnitModel general = Units().Single(unit => unit.strID == "NorthFirstCorpsGeneral");
		CampaignCourseTests.Select(general);
		// The move target sits 60 units from the Confederate division on the z axis, putting the
		// general within its fire.
		CampaignCourseTests.MoveTo(Units().Single(unit => unit.strID == "SouthFirstDivision").position + new Vector3(0f, 0f, -60f));
		// Frames of a tenth of a second: a quarter second's fire can take him from his last dot to his death at once.
		for (int i = 0; i < 500 && general.aliveDots > 0; i++)
		{
			FrameLoop.Step(0.1f);
		}
		// This is the state under test: no dots are left, yet some hit points remain.
		Assert.Equal(0, general.aliveDots);
		Assert.True(general.hp > 0f);
		float hp = general.hp;

		UI.Battle.Menu.RootController menu = BattleUIController.instance.windows.menu;
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
		Scenes.Click(menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>().saveButton);
		Frames(120);
		Assert.DoesNotContain("Exception", log.ToString());
		Scenes.Click(menu.normalState.transform.Find("loadButton"));
		var load = menu.loadState.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		Scenes.Click(Scenes.Field<Button>(load, "historicalButton"));
		Scenes.Click(load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>().Single());
		// The current instance is kept so the wait below can tell the reloaded battle apart from
		// the one being replaced.
		BattleUIController battle = BattleUIController.instance;
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		// Loading from inside a running battle asks for confirmation first.
		BattleScreenTests.ConfirmOk();
		Scenes.WaitForLoad(() => BattleUIController.instance != null && BattleUIController.instance != battle && BattleUIController.instance.CurrentPage == BattleUIController.EPage.General);

		int loaded = log.ToString().Length;
		general = Units().Single(unit => unit.strID == "NorthFirstCorpsGeneral");
		// The general's hit points must come back within 0.01 of the saved value, still with no
		// dots.
		Assert.Equal(hp, general.hp, 0.01f);
		Assert.Equal(0, general.aliveDots);
		Frames(10);
		Assert.DoesNotContain("Exception", log.ToString().Substring(loaded));
	}

	[Fact]
	public void TheChurchNotTakenByTheEndOfTheDayIsADefeatAndTheBattleEndWindowLeadsBackToTheMainMenu()
	{
		StartShiloh();
		// Waits until any window opens. The cast below throws if the first window is not the
		// battle end window.
		RunUntil(() => BattleUIController.instance.windowsController.CurrentWindow != null, 1000);

		var window = (UI.Battle.Window.BattleEnd.RootController)BattleUIController.instance.windowsController.CurrentWindow;
		Assert.Equal(EBattleResult.Defeat, BattleLogic.instance.BattleResult);
		Assert.Equal(new System.DateTime(1862, 4, 6, 6, 0, 0), BattleLogic.instance.BattleTime);
		Assert.True(Scenes.Field<GameObject>(window, "defeatGO").activeSelf);
		Assert.False(Scenes.Field<GameObject>(window, "winGO").activeSelf);
		Assert.DoesNotContain("Exception", log.ToString());

		Scenes.Click(window.transform.Find("Close"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.NotNull(MainMenuUIController.instance);
		// Going back to the main menu tears down the battle, so its singleton is null.
		Assert.Null(BattleLogic.instance);
	}
}
