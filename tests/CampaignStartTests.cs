using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>From the main menu into a new campaign's first battle, and into the camp of an own battle, a custom scenario and a saved game.</summary>
public class CampaignStartTests : EngineTest
{
	internal static MainMenuUIController Menu => MainMenuUIController.instance;

	/// <summary>Boots to the main menu and waits for the loading screen to hide.</summary>
	internal static void ToMainMenu()
	{
		Scenes.Boot();
		Frames(120);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
	}

	internal static void ClickMenu(string button)
	{
		Scenes.Click(Menu.rightPanel.contentGO.transform.Find(button));
	}

	/// <summary>Own Battle (after the boot unless told not to), the first battle of the list, the North side, Normal: the custom scenario page is open.</summary>
	internal static void ChooseOwnBattle(bool boot = true)
	{
		if (boot)
		{
			ToMainMenu();
		}
		ClickMenu("OwnBattle");
		UIPage_MainMenu_ChooseOwnBattle page = Menu.pages.chooseOwnBattle;
		Assert.Equal(new[] { "Bull Run", "Shiloh" }, page.GetComponentsInChildren<UIPage_MainMenu_ChooseOwnBattle_SceneElement>().Select(row => row.battle.BattleName));
		Scenes.Click(page.GetComponentsInChildren<UIPage_MainMenu_ChooseOwnBattle_SceneElement>().First());
		Scenes.Click(Scenes.Field<Button>(page, "continueButton"));
		Assert.Equal(MainMenuUIController.EPage.ChooseSideBasic, Menu.CurrentPage);
		Scenes.Click(Scenes.Field<Button>(Menu.pages.chooseSideBasic, "northButton"));
		Scenes.Click(Menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		Assert.Equal(MainMenuUIController.EPage.ChooseCustomScenario, Menu.CurrentPage);
	}

	/// <summary>New Campaign, the intro's Next, the first choice of each path page, the side and Normal: the take-a-lead page is open.</summary>
	internal static void ChooseCampaign(ESide side)
	{
		ToMainMenu();
		ClickMenu("NewCampaign");
		Scenes.Click(Menu.pages.campaignIntro.transform.Find("OnNextClick"));
		ChoosePaths();
		Scenes.Click(Menu.pages.chooseSideCampaign.transform.Find(side == ESide.North ? "OnNorthClick" : "OnSouthClick"));
		Scenes.Click(Menu.pages.chooseDifficultyCampaign.transform.Find("OnNormalClick"));
	}

	/// <summary>Clicks the first choice of each campaign path page (the academy, the Mexican War, peace time).</summary>
	internal static void ChoosePaths()
	{
		foreach (UIPage_MainMenu_ChooseAncestry path in new[] { Menu.pages.chooseWestPointAcademy, Menu.pages.chooseMexicanWar, Menu.pages.choosePeaceTime })
		{
			Scenes.Click(path.GetComponentsInChildren<UIPage_MainMenu_ChooseAncestry_Element>().Single(choice => choice.choice == 0));
		}
	}

	void AssertCampWithStartCorps(int academyOfficers)
	{
		Frames(120);
		Assert.Equal("CAMP_2D", SceneManager.GetActiveScene().name);
		Assert.True(Camp2DUIController.instance);
		var corps = ArmyOrderController.instance.PlayerCorps.Single();
		Assert.Equal("NorthGeneral", corps.strID);
		Assert.Equal(3, corps.divisions.Single().units.Count);
		Assert.Equal(5, PlayerController.instance.GetBrigades().Count);
		// Brigades without a name or officer take theirs from the language's unit names.
		Assert.Equal("1st Battery", PlayerController.instance.GetBrigade("NorthBattery").name);
		Assert.Equal(academyOfficers, PlayerController.instance.AcademyOfficers.Count);
		// The army page, open first, shows the corps and its commander, the player.
		Assert.Equal(PlayerController.instance.CommanderName, corps.Commander.officer.LastName);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void ANamedCommanderLeadsTheNewCampaignIntoItsFirstBattle()
	{
		ChooseCampaign(ESide.South);
		// The main menu, as the battle below, starts its sound: the lobby's ambience.
		AudioSource ambience = GlobalSoundManager.instance.transform.Find("Ambient").GetComponent<AudioSource>();
		Assert.Same(Resources.Load<AudioClip>("Sounds/Ambient/Lobby"), ambience.clip);
		Assert.True(ambience.isPlaying);
		UIPage_MainMenu_TakeALead lead = Menu.pages.takeALead;
		// The page shows the difficulty's rank and the side's flag, and the commander that the three paths' choices
		// sum to, with the game settings' bonuses for those points.
		Assert.Same(Menu.pages.chooseDifficultyCampaign.rankSouth[1], lead.rankImg.sprite);
		Assert.Same(lead.southFlag, lead.sideFlag.sprite);
		Assert.Equal("2", lead.training.valueText.text);
		Assert.Equal("-6%", lead.veteranCostValueText.text);
		Assert.Equal("5%", lead.unitRestoreValueText.text);
		Assert.Equal("0%", lead.discountValueText.text);
		Assert.Equal("5 %", lead.ammoValueText.text);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Shared/CommanderBonus/EnemyInfoNone"), lead.enemyInfoValueText.text);
		// Without a name there is nothing to apply.
		Assert.False(lead.applyButton.gameObject.activeSelf);
		BugReporterTests.Type(lead.nameField, "Longstreet");
		Assert.True(lead.applyButton.gameObject.activeSelf);
		Scenes.Click(lead.applyButton);
		Frames(120);
		// The deployment's paused frames bring in the army's ambience.
		Frames(200);
		Assert.Same(Resources.Load<AudioClip>("Sounds/Ambient/Army"), ambience.clip);
		Assert.True(ambience.isPlaying);

		Assert.Equal("BullRun", SceneManager.GetActiveScene().name);
		Assert.Equal(Campaign.EBattleType.Main, CampaignController.instance.GetData().currentBattle.battleType);
		Assert.Equal("BullRun_South", CampaignController.instance.CurrentBattle.battleSettings.levelDataName);
		Assert.Equal(3, CampaignController.instance.Stages.Length);
		Assert.Equal("Longstreet", PlayerController.instance.CommanderName);
		Assert.Equal("SouthGeneral", ArmyOrderController.instance.PlayerCorps.Single().strID);
		Assert.Equal(5, PlayerController.instance.GetBrigades().Count);
	}

	[Fact]
	public void AnOwnBattleOpensTheCampWithTheStartCorps()
	{
		ChooseOwnBattle();
		Scenes.Click(Menu.pages.chooseCustomScenario.transform.Find("OnScenarioClick"));
		AssertCampWithStartCorps(1);
		Assert.Equal(1000, PlayerController.instance.Gold);
	}

	[Fact]
	public void ACustomScenarioOpensTheCampWithItsOwnCampAndTheAcademyOfficers()
	{
		ChooseOwnBattle();
		Scenes.Click(Menu.pages.chooseCustomScenario.transform.Find("OnCustomClick"));
		// The stage offers four officers and the custom scenario four more.
		AssertCampWithStartCorps(8);
		Assert.Equal(15000, PlayerController.instance.Gold);
		// The custom camp's capacity lets the corps form a second division below the first.
		UI.Camp2D.Army.RootController army = Camp2DUIController.instance.pages.army;
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>().Last());
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		CorpsController corps = ArmyOrderController.instance.PlayerCorps.Single();
		Assert.Equal(2, corps.divisions.Count);
		Assert.NotNull(corps.divisions[1].officer);

		// Help opens from the camp's button and closes.
		HelpManager help = Camp2DUIController.instance.helpManager;
		Scenes.Click(Camp2DUIController.instance.staticContent.transform.Find("helpButton"));
		Assert.True(help.gameObject.activeInHierarchy);
		Frames(1);
		Assert.Equal(help.root + "camp.html", help.browser.Url);
		Scenes.Click(help.transform.Find("closeButton"));
		Assert.False(help.gameObject.activeInHierarchy);
		// The same battle's Scenario, after Custom, opens the scenario's camp.
		ExitCamp();
		ChooseOwnBattle(false);
		Scenes.Click(Menu.pages.chooseCustomScenario.transform.Find("OnScenarioClick"));
		AssertCampWithStartCorps(1);
		Assert.Equal(1000, PlayerController.instance.Gold);
	}

	/// <summary>The camp menu's button opens it, its Exit and the confirmation's Ok go back to the main menu.</summary>
	static void ExitCamp()
	{
		UI.Camp2D.Menu.RootController campMenu = Camp2DUIController.instance.menu;
		Scenes.Click(Camp2DUIController.instance.staticContent.menuPanel.transform.Find("OnMenuClick"));
		Assert.Equal(UI.Camp2D.Menu.RootController.EState.Normal, campMenu.State);
		Scenes.Click(campMenu.normalState.transform.Find("OnExitClick"));
		Scenes.Click(Camp2DUIController.instance.windowsController.CurrentWindow.transform.Find("Ok"));
		Frames(120);
	}

	/// <summary>Presses a key for one frame.</summary>
	internal static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(1);
	}

	[Fact]
	public void AGameSavedAtTheCampLoadsBackIntoTheCampFromTheMainMenu()
	{
		ChooseOwnBattle();
		Scenes.Click(Menu.pages.chooseCustomScenario.transform.Find("OnScenarioClick"));
		Frames(120);
		UI.Camp2D.Menu.RootController campMenu = Camp2DUIController.instance.menu;
		Press(KeyCode.Escape);
		Scenes.Click(campMenu.normalState.transform.Find("OnSaveClick"));
		var save = campMenu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>();
		BugReporterTests.Type(Scenes.Field<InputField>(Scenes.Field<UI.Shared.SaveGame.NewElement>(save, "newElement"), "nameInput"), "Before Bull Run");
		// Enter in the name field saves, as the Save button does.
		Press(KeyCode.Return);
		// The saved message leads back to the menu's buttons.
		Frames(120);
		Assert.Equal(UI.Camp2D.Menu.RootController.EState.Normal, campMenu.State);
		ExitCamp();

		ClickMenu("Load");
		var load = Menu.pages.load.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		Scenes.Click(Scenes.Field<Button>(load, "customButton"));
		// A double click on the row loads it.
		UI.Shared.LoadGame.SlotElement row = load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>().Single();
		Scenes.Click(row);
		Scenes.Click(row);
		AssertCampWithStartCorps(1);
		Assert.Equal("North", CampaignController.instance.CampSettings.name);
		Assert.Equal(1000, PlayerController.instance.Gold);
		// The ids go on from the saved ones: a new one is none of the army's.
		Assert.True(IDManager.instance.ReserveID() > PlayerController.instance.GetBrigades().Max(brigade => brigade.ID));
	}
}
