using System.Collections.Generic;
using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A battle's missions: the cut scene before a mission, and a campaign battle of two days.</summary>
public class MissionTests : EngineTest
{
	static BattleUIController BattleUI => BattleUIController.instance;

	/// <summary>Saves the battle from the battle menu, leaves for the main menu and loads the save from its tab of the load
	/// page; gives the test's log from the load on.</summary>
	internal static string SaveAndLoad(string tab, System.IO.StringWriter log)
	{
		int saved = log.ToString().Length;
		CampaignStartTests.Press(KeyCode.Escape);
		UI.Battle.Menu.RootController menu = BattleUI.windows.menu;
		Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
		Scenes.Click(menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>().saveButton);
		Frames(120);
		Assert.DoesNotContain("Exception", log.ToString().Substring(saved));
		Scenes.Click(menu.normalState.transform.Find("exitButton"));
		Scenes.Click(Object.FindObjectOfType<UI.Shared.Window.Confirmation.RootController>().transform.Find("Ok"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		MainMenuUIController main = MainMenuUIController.instance;
		Scenes.Click(main.rightPanel.contentGO.transform.Find("Load"));
		var load = main.pages.load.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		Scenes.Click(Scenes.Field<Button>(load, tab));
		Scenes.Click(load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>().Single());
		int loaded = log.ToString().Length;
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		Scenes.WaitForLoad(() => BattleUI != null && BattleUI.CurrentPage != BattleUIController.EPage.None);
		return log.ToString().Substring(loaded);
	}

	[Fact]
	public void ShilohAsTheConfederatesOpensOnItsCutSceneWhoseSkipStartsTheBattleAndALoadedSaveDoesNotShowItAgain()
	{
		BattleRunTests.StartShiloh("southButton");

		Assert.Equal(BattleUIController.EPage.CutScene, BattleUI.CurrentPage);
		CutSceneContent content = BattleLogic.instance.missionManager.CurrentMission.GetComponentInChildren<CutSceneContent>(true);
		Assert.True(content.gameObject.activeSelf);
		Assert.Equal(0f, BattleLogic.instance.GameSpeed);
		Scenes.Click(BattleUI.pages.cutScene.transform.Find("Skip"));
		Assert.Equal(BattleUIController.EPage.General, BattleUI.CurrentPage);
		Assert.True(content == null);
		Assert.Equal(UI.Battle.General.RootController.EMode.Battle, BattleUI.pages.general.Mode);

		string loaded = SaveAndLoad("historicalButton", log);
		Assert.Equal(BattleUIController.EPage.General, BattleUI.CurrentPage);
		Assert.DoesNotContain(BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<CutSceneContent>(true), scene => scene.gameObject.activeInHierarchy);
		Assert.DoesNotContain("Exception", loaded);
	}

	static Dictionary<string, (ESide Side, float Score)> Points()
	{
		return MapPoint.ObjectivesManager.instance.activePoints.ToDictionary(point => point.name, point => (point.Side, point.Score));
	}

	/// <summary>The points are those, each held by the side and with the score it had, within the tolerance.</summary>
	static void AssertPoints(Dictionary<string, (ESide Side, float Score)> points, IEnumerable<MapPoint.ObjectivePoint> now, float tolerance)
	{
		Assert.Equal(points.Keys.OrderBy(name => name), now.Select(point => point.name).OrderBy(name => name));
		Assert.All(now, point => { Assert.Equal(points[point.name].Side, point.Side); Assert.Equal(points[point.name].Score, point.Score, tolerance); });
	}

	/// <summary>Picks the unit by its flag and right-clicks the enemy's flag: the unit goes for it.</summary>
	static void Attack(UnitModel unit, UnitModel enemy)
	{
		Scenes.Click(Object.FindObjectsOfType<BaseHud>().Single(hud => hud.Unit == unit));
		Scenes.Click(Object.FindObjectsOfType<BaseHud>().Single(hud => hud.Unit == enemy).transform.position, 1);
	}

	[Fact]
	public void BullRunsFirstDayEndsAtItsHourAndTheNextMorningTheArmyFightsOnAsItStoodAndASaveOfTheSecondDayLoadsBackIntoIt()
	{
		CampaignCourseTests.NewCampaign(side: ESide.South);
		UnitModel[] army = CampaignCourseTests.Deploy();
		// The corps' area holds every brigade of its division, the battery in its row behind the infantry.
		Assert.Subset(army.Select(unit => unit.id).ToHashSet(), ArmyOrderController.instance.PlayerCorps.Single().divisions.SelectMany(division => division.units).ToHashSet());
		// The brigades charge the Union division: the division's officer may fall or be wounded in the melee.
		UnitModel enemy = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).Single(unit => unit.strID == "NorthFirstDivision");
		foreach (UnitModel brigade in army.Where(unit => unit.kind == EUnitKind.Infantry))
		{
			Attack(brigade, enemy);
			Scenes.Click(BattleUI.pages.general.unitActionsPanel.actionButtons.chargeButton);
		}
		RunUntil(() => BattleUI.windowsController.CurrentWindow != null, 400);

		Assert.Same(BattleUI.windows.missionFinished, BattleUI.windowsController.CurrentWindow);
		Assert.InRange(BattleLogic.instance.BattleTime, new System.DateTime(1861, 7, 21, 6, 20, 0), new System.DateTime(1861, 7, 21, 6, 20, 5));
		Assert.DoesNotContain("Exception", log.ToString());
		var hp = army.ToDictionary(unit => unit.id, unit => unit.hp);
		Assert.Contains(army, unit => unit.hp < unit.MaxHP);
		UnitOfficer officer = army.First(unit => unit.Division != null).Division.officer;
		bool dead = officer.dead, wounded = officer.wounded;
		// The Union's division fights as one unit over its brigades' data; the next morning they hold its men and its officer
		// as he stood.
		var union = (DivisionModel)enemy;
		float unionHp = union.hp;
		uint[] unionBrigades = union.brigades.Select(brigade => brigade.id).ToArray();
		bool[] unionOfficer = { union.officer.dead, union.officer.wounded };
		var points = Points();
		Scenes.Click(BattleUI.windows.missionFinished);
		Scenes.WaitForLoad(() => BattleUI != null && BattleUI.CurrentPage == BattleUIController.EPage.Deploy);

		// The next morning: the level again for its second mission, the corps of the day before on the deploy page.
		int morning = log.ToString().Length;
		Assert.Equal(1, BattleLogic.instance.missionManager.CurrentMissionIndex);
		DivisionController division = ArmyOrderController.instance.PlayerCorps.Single().divisions.Single();
		Assert.Equal(dead || wounded ? null : (uint?)officer.id, division.officer?.id);
		Assert.Equal(wounded, PlayerController.instance.ReserveOfficers.Any(reserve => reserve.id == officer.id));
		Assert.All(hp, unit => Assert.Equal(unit.Value, MultiDayController.instance.GetUnit(unit.Key).initData.hp));
		Assert.Equal(unionHp, unionBrigades.Sum(id => MultiDayController.instance.GetUnit(id).initData.hp), 0.01f);
		// The points stand the next morning as the first day left them.
		AssertPoints(points, Object.FindObjectsOfType<MapPoint.ObjectivePoint>(), 0.01f);
		UnitModel[] day2 = CampaignCourseTests.Deploy();
		UnitOfficer unionDay2 = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).First(unit => unionBrigades.Contains(unit.id)).Division.officer;
		Assert.Equal(unionOfficer, new[] { unionDay2.dead, unionDay2.wounded });
		Assert.InRange(BattleLogic.instance.BattleTime, new System.DateTime(1861, 7, 22, 6, 0, 0), new System.DateTime(1861, 7, 22, 6, 1, 0));
		// The corps' supply, empty on the first day and left in the camp, comes out on the second with the night's stock.
		Assert.Equal(hp.Keys.OrderBy(id => id), day2.Where(unit => unit.kind != EUnitKind.Supply).Select(unit => unit.id).OrderBy(id => id));
		Assert.DoesNotContain("Exception", log.ToString().Substring(morning));

		points = Points();
		string loaded = SaveAndLoad("campaignButton", log);
		Assert.Equal(1, BattleLogic.instance.missionManager.CurrentMissionIndex);
		Assert.Equal(new System.DateTime(1861, 7, 22), BattleLogic.instance.BattleTime.Date);
		Assert.All(UnitManager.instance.units.Take(UnitManager.instance.unitsCount).Where(unit => unit.side == ESide.South && unit.kind != EUnitKind.Supply), unit => Assert.True(unit.hp <= hp[unit.id]));
		// The save loads the points as they stood, but for the capture by the South's rear rows near Centreville in the frames
		// between this look and the save.
		AssertPoints(points, MapPoint.ObjectivesManager.instance.activePoints, 3f);
		Assert.DoesNotContain("Exception", loaded);
	}

	/// <summary>Bull Run as the Confederates from the historical battles: the corps' supply retreats late on the first day, so that
	/// it stands outside the field at the day's end; at the second day's Start its spawn point brings it in by a reinforcement,
	/// and the battle goes on.</summary>
	[Fact]
	public void BullRunsSecondDayStartsWithAUnitThatStoodOutsideTheFieldAtTheFirstDaysEnd()
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		Scenes.Click(menu.pages.chooseHistoricalBattle.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>()[0]);
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseHistoricalBattle, "continueButton"));
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, "southButton"));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		Scenes.WaitForLoad(() => BattleUI != null);
		Random.InitState(23);
		Scenes.Click(BattleUI.pages.deploy.transform.Find("Start"));
		UnitModel supply = BattleRunTests.Units().Single(unit => unit.side == ESide.South && unit.kind == EUnitKind.Supply);
		RunUntil(() => BattleLogic.instance.BattleTime >= new System.DateTime(1861, 7, 21, 6, 16, 20), 400);
		CampaignCourseTests.Select(supply);
		CampaignStartTests.Press(UserControlsController.currentConfig.retreat);
		RunUntil(() => BattleUI.windowsController.CurrentWindow != null, 400);
		Assert.Same(BattleUI.windows.missionFinished, BattleUI.windowsController.CurrentWindow);
		Assert.True(supply.IsAlive && !supply.InBounds);

		Scenes.Click(BattleUI.windows.missionFinished);
		Scenes.WaitForLoad(() => BattleUI != null && BattleUI.CurrentPage == BattleUIController.EPage.Deploy);
		int morning = log.ToString().Length;
		Scenes.Click(BattleUI.pages.deploy.transform.Find("Start"));
		Frames(30);
		Assert.Equal(BattleUIController.EPage.General, BattleUI.CurrentPage);
		Assert.Equal(5f, BattleLogic.instance.GameSpeed);
		// It comes back onto the field from where it stood.
		UnitModel back = BattleRunTests.Units().Single(unit => unit.id == supply.id);
		RunUntil(() => back.InBounds, 100);
		Assert.True(back.InBounds);
		Assert.DoesNotContain("Exception", log.ToString().Substring(morning));
	}
}
