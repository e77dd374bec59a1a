using UnityEngine;
using Xunit;
using EPage = MainMenuUIController.EPage;

/// <summary>The main menu's pages, behind the boot.</summary>
public class MainMenuTests : EngineTest
{
	readonly MainMenuUIController menu;

	public MainMenuTests()
	{
		menu = Scenes.BootToMainMenu();
		RuntimeVars.startMode = EStartMode.DebugStart;
	}

	public override void Dispose()
	{
		MainMenuUIController.instance = null;
		base.Dispose();
	}

	[Fact]
	public void TheDifficultyTogglesChooseTheNoAdaptationLevelsAndBackStepsReturnAlongTheWay()
	{
		CampaignStartTests.ClickMenu("NewCampaign");
		menu.pages.chooseSideCampaign.OnNorthClick();
		var difficulty = menu.pages.chooseDifficultyCampaign;
		Assert.Same(difficulty.rankNorth[0], difficulty.rankImage[0].sprite);

		difficulty.noAdaptationToggle.isOn = true;
		difficulty.OnEasyClick();
		Assert.Equal(EDifficulty.EasyNoAdaptation, RuntimeVars.difficultyLevel);
		menu.pages.takeALead.OnBackClick();
		difficulty.toggle.isOn = false;
		difficulty.OnHardClick();
		Assert.Equal(EDifficulty.Hard, RuntimeVars.difficultyLevel);
		difficulty.toggle.isOn = true;
		menu.pages.takeALead.OnBackClick();
		difficulty.OnHardClick();
		Assert.Equal(EDifficulty.HardNoAdaptation, RuntimeVars.difficultyLevel);

		menu.pages.takeALead.OnBackClick();
		Assert.Equal(EPage.ChooseDifficultyCampaign, menu.CurrentPage);
		difficulty.OnBackClick();
		Assert.Equal(EPage.ChooseSideCampaign, menu.CurrentPage);
		menu.pages.chooseSideCampaign.OnBackClick();
		menu.pages.choosePeaceTime.OnBackClick();
		menu.pages.chooseMexicanWar.OnBackClick();
		menu.pages.chooseWestPointAcademy.OnBackClick();
		Assert.Equal(EPage.CampaignIntro, menu.CurrentPage);
		// Escape is the intro's back button.
		Input.SetKey(KeyCode.Escape, true);
		Frames(1);
		Assert.Equal(EPage.None, menu.CurrentPage);
		Assert.True(menu.rightPanel.gameObject.activeSelf);
		Assert.True(menu.rightPanel.contentGO.activeSelf);
	}

	[Fact]
	public void BattleListsAndLoadKeepTheRightPanelFrameOnlyAndOnlyBattlesSetTheStartMode()
	{
		CampaignStartTests.ClickMenu("HistoricalBattle");
		Assert.Equal(EStartMode.HistoricalBattle, RuntimeVars.startMode);
		Assert.Equal(EPage.ChooseHistoricalBattle, menu.CurrentPage);
		Assert.True(menu.rightPanel.gameObject.activeSelf);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		// Escape goes back to the right panel's buttons from each page.
		CampaignStartTests.Press(KeyCode.Escape);

		CampaignStartTests.ClickMenu("OwnBattle");
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.True(menu.pages.chooseOwnBattle.gameObject.activeSelf);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		CampaignStartTests.Press(KeyCode.Escape);

		CampaignStartTests.ClickMenu("Load");
		Assert.Equal(EPage.Load, menu.CurrentPage);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		CampaignStartTests.Press(KeyCode.Escape);
		CampaignStartTests.ClickMenu("Credits");
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.True(menu.pages.credits.gameObject.activeSelf);
		Assert.False(menu.rightPanel.gameObject.activeSelf);
	}
}
