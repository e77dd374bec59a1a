/*
 * Boots to the main menu before each test, then drives its pages by clicking child objects named
 * after their handlers and checks CurrentPage, the right panel's visibility, RuntimeVars and the
 * stack panel after each step. CampaignStartTests supplies the clicks on the right panel's
 * buttons, the path choices and key presses. Dispose clears the menu singleton before the base
 * cleanup.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EPage = MainMenuUIController.EPage;

/// <summary>The main menu's pages, behind the boot.</summary>
public class MainMenuTests : EngineTest
{
	readonly MainMenuUIController menu;

	public MainMenuTests()
	{
		menu = Scenes.BootToMainMenu();
		// DebugStart is set after the boot, so a later assert can tell whether a menu button
		// changed startMode.
		RuntimeVars.startMode = EStartMode.DebugStart;
	}

	public override void Dispose()
	{
		// The static menu instance is cleared so no later test reaches this test's menu through
		// it.
		MainMenuUIController.instance = null;
		base.Dispose();
	}

	static void Click(Component page, string handler)
	{
		// Handler buttons are child objects named after their click methods, such as OnBackClick.
		Scenes.Click(page.transform.Find(handler));
	}

	[Fact]
	public void TheDifficultyTogglesChooseTheNoAdaptationLevelsAndBackStepsReturnAlongTheWay()
	{
		CampaignStartTests.ClickMenu("NewCampaign");
		Click(menu.pages.campaignIntro, "OnNextClick");
		CampaignStartTests.ChoosePaths();
		Click(menu.pages.chooseSideCampaign, "OnNorthClick");
		var difficulty = menu.pages.chooseDifficultyCampaign;
		// Before a difficulty is picked, the first rank image shows the North's first rank sprite.
		Assert.Same(difficulty.rankNorth[0], difficulty.rankImage[0].sprite);
		// The stack panel shows the paths, the side and the rank chosen so far.
		StackPanel stack = Object.FindObjectOfType<StackPanel>();
		// After the path choices the first three choice texts read Tactics, Artillery and Army,
		// and choice4 holds the North flag sprite from the take-a-lead page.
		Assert.Equal(new[] { "Tactics", "Artillery", "Army" }, new[] { 1, 2, 3 }.Select(i => Scenes.Field<Text>(stack, "choice" + i + "Text").text));
		Assert.Same(menu.pages.takeALead.northFlag, Scenes.Field<Image>(stack, "choice4Image").sprite);

		// Each difficulty click reads the no-adaptation state at that moment: Easy after
		// noAdaptationToggle gives EasyNoAdaptation, Hard after a Back gives plain Hard, and Hard
		// after clicking toggle gives HardNoAdaptation.
		Scenes.Click(difficulty.noAdaptationToggle);
		Click(difficulty, "OnEasyClick");
		Assert.Equal(EDifficulty.EasyNoAdaptation, RuntimeVars.difficultyLevel);
		// The chosen rank's sprite also fills choice5 in the stack panel.
		Assert.Same(difficulty.rankNorth[0], Scenes.Field<Image>(stack, "choice5Image").sprite);
		// A difficulty click moves on to the take-a-lead page, whose Back returns to the
		// difficulty page.
		Click(menu.pages.takeALead, "OnBackClick");
		Click(difficulty, "OnHardClick");
		Assert.Equal(EDifficulty.Hard, RuntimeVars.difficultyLevel);
		Click(menu.pages.takeALead, "OnBackClick");
		Scenes.Click(difficulty.toggle);
		Click(difficulty, "OnHardClick");
		Assert.Equal(EDifficulty.HardNoAdaptation, RuntimeVars.difficultyLevel);

		// Back walks the campaign's pages in reverse, difficulty, side, the three path pages, then
		// the intro, and by the intro all five stack choices are hidden again.
		Click(menu.pages.takeALead, "OnBackClick");
		Assert.Equal(EPage.ChooseDifficultyCampaign, menu.CurrentPage);
		Click(difficulty, "OnBackClick");
		Assert.Equal(EPage.ChooseSideCampaign, menu.CurrentPage);
		Click(menu.pages.chooseSideCampaign, "OnBackClick");
		Assert.Equal(EPage.PeaceTime, menu.CurrentPage);
		Click(menu.pages.choosePeaceTime, "OnBackClick");
		Click(menu.pages.chooseMexicanWar, "OnBackClick");
		Click(menu.pages.chooseWestPointAcademy, "OnBackClick");
		Assert.Equal(EPage.CampaignIntro, menu.CurrentPage);
		Assert.DoesNotContain(new[] { 1, 2, 3, 4, 5 }, i => Scenes.Field<GameObject>(stack, "choice" + i).activeSelf);
		// Escape is the intro's back button.
		Input.SetKey(KeyCode.Escape, true);
		Frames(1);
		Assert.Equal(EPage.None, menu.CurrentPage);
		// Both the panel and its button content must be active after leaving the intro.
		Assert.True(menu.rightPanel.gameObject.activeSelf);
		Assert.True(menu.rightPanel.contentGO.activeSelf);
	}

	[Fact]
	public void BattleListsAndLoadKeepTheRightPanelFrameOnlyAndOnlyBattlesSetTheStartMode()
	{
		// The historical battle list sets its start mode and keeps the right panel's frame while
		// hiding its button content.
		CampaignStartTests.ClickMenu("HistoricalBattle");
		Assert.Equal(EStartMode.HistoricalBattle, RuntimeVars.startMode);
		Assert.Equal(EPage.ChooseHistoricalBattle, menu.CurrentPage);
		Assert.True(menu.rightPanel.gameObject.activeSelf);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		// Escape goes back to the right panel's buttons, as Back does.
		CampaignStartTests.Press(KeyCode.Escape);

		// The own battle list likewise sets its start mode and hides only contentGO.
		CampaignStartTests.ClickMenu("OwnBattle");
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.True(menu.pages.chooseOwnBattle.gameObject.activeSelf);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		// Back steps from the custom scenario page along the own battle's pages to the right panel's buttons.
		Scenes.Click(menu.pages.chooseOwnBattle.GetComponentInChildren<UIPage_MainMenu_ChooseOwnBattle_SceneElement>());
		Scenes.Click(Scenes.Field<UnityEngine.UI.Button>(menu.pages.chooseOwnBattle, "continueButton"));
		Scenes.Click(Scenes.Field<UnityEngine.UI.Button>(menu.pages.chooseSideBasic, "northButton"));
		// Normal difficulty on the own battle path opens the custom scenario page, whose Back is
		// clicked next.
		Click(menu.pages.chooseDifficultyBasic, "OnNormalClick");
		Click(menu.pages.chooseCustomScenario, "OnBackClick");
		Click(menu.pages.chooseDifficultyBasic, "OnBackClick");
		Click(menu.pages.chooseSideBasic, "OnBackClick");
		Assert.Equal(EPage.ChooseOwnBattle, menu.CurrentPage);
		Click(menu.pages.chooseOwnBattle, "OnBackClick");
		// Back from the own battle list leaves no page open.
		Assert.Equal(EPage.None, menu.CurrentPage);

		CampaignStartTests.ClickMenu("Load");
		Assert.Equal(EPage.Load, menu.CurrentPage);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		// The Load page holds a single OnBackClick button, the one inside the shared load screen
		// clicked next.
		Assert.Single(menu.pages.load.GetComponentsInChildren<Button>(), button => button.name == "OnBackClick");
		Click(menu.pages.load.GetComponentInChildren<UI.Shared.LoadGame.RootController>(), "OnBackClick");
		CampaignStartTests.ClickMenu("Credits");
		// Load and Credits leave startMode as the own battle list set it, so only the battle lists
		// change it.
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.True(menu.pages.credits.gameObject.activeSelf);
		// Credits hides the whole right panel, not just its content, and its Back shows the
		// buttons again.
		Assert.False(menu.rightPanel.gameObject.activeSelf);
		Click(menu.pages.credits, "OnBackClick");
		Assert.True(menu.rightPanel.contentGO.activeSelf);
	}

	[Fact]
	public void HelpOpensFromTheMainMenuMutedAndClosesWithTheVolumesBack()
	{
		Scenes.Click(menu.transform.Find("helpButton"));
		Assert.True(menu.helpManager.gameObject.activeInHierarchy);
		// Opening help mutes the music; closing it must bring back the default 0.6.
		Assert.Equal(0f, SoundController.musicLevel);
		Frames(1);
		// The browser's URL is read a frame later and must be the help root followed by
		// mainmenu.html.
		Assert.Equal(menu.helpManager.root + "mainmenu.html", menu.helpManager.browser.Url);
		Scenes.Click(menu.helpManager.transform.Find("closeButton"));
		Assert.False(menu.helpManager.gameObject.activeInHierarchy);
		Assert.Equal(0.6f, SoundController.musicLevel);
	}
}
