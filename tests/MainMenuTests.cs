using UnityEngine;
using Xunit;
using EPage = MainMenuUIController.EPage;

/// <summary>The main menu's pages, behind the boot.</summary>
public class MainMenuTests : EngineTest
{
	readonly MainMenuUIController menu;

	public MainMenuTests()
	{
		Scenes.Boot();
		Frames(90);
		menu = MainMenuUIController.instance;
		RuntimeVars.startMode = EStartMode.DebugStart;
	}

	public override void Dispose()
	{
		MainMenuUIController.instance = null;
		base.Dispose();
	}

	[Fact]
	public void ANewCampaignLeadsThroughTheIntroAncestrySideAndDifficultyToTakingTheLead()
	{
		menu.rightPanel.OnNewCampaignClick();
		Assert.Equal(EStartMode.CampaignBattle, RuntimeVars.startMode);
		Assert.Equal(EPage.CampaignIntro, menu.CurrentPage);
		Assert.True(menu.pages.campaignIntro.gameObject.activeSelf);
		Assert.False(menu.rightPanel.gameObject.activeSelf);

		menu.pages.campaignIntro.OnNextClick();
		menu.pages.chooseWestPointAcademy.OnNextClick();
		menu.pages.chooseMexicanWar.OnNextClick();
		menu.pages.choosePeaceTime.OnNextClick();
		Assert.Equal(EPage.ChooseSideCampaign, menu.CurrentPage);
		Assert.False(menu.pages.choosePeaceTime.gameObject.activeSelf);

		menu.pages.chooseSideCampaign.OnSouthClick();
		Assert.Equal(ESide.South, RuntimeVars.playerSide);
		Assert.Equal(EPage.ChooseDifficultyCampaign, menu.CurrentPage);
		var difficulty = menu.pages.chooseDifficultyCampaign;
		Assert.Same(difficulty.rankSouth[2], difficulty.rankImage[2].sprite);

		difficulty.OnNormalClick();
		Assert.Equal(EDifficulty.Normal, RuntimeVars.difficultyLevel);
		Assert.Equal(EPage.TakeALead, menu.CurrentPage);
		Assert.Same(difficulty.rankSouth[1], menu.pages.takeALead.rankImg.sprite);
		Assert.True(menu.pages.takeALead.gameObject.activeSelf);
		Assert.False(difficulty.gameObject.activeSelf);
		// The commander sums the three paths' first choices; the page shows the game settings' bonuses for those points.
		var lead = menu.pages.takeALead;
		Assert.Equal("2", lead.training.valueText.text);
		Assert.Equal("-6%", lead.veteranCostValueText.text);
		Assert.Equal("5%", lead.unitRestoreValueText.text);
		Assert.Equal("0%", lead.discountValueText.text);
		Assert.Equal("5 %", lead.ammoValueText.text);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Shared/CommanderBonus/EnemyInfoNone"), lead.enemyInfoValueText.text);
		Assert.Same(lead.southFlag, lead.sideFlag.sprite);
	}

	[Fact]
	public void TheDifficultyTogglesChooseTheNoAdaptationLevelsAndBackStepsReturnAlongTheWay()
	{
		menu.rightPanel.OnNewCampaignClick();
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
		menu.rightPanel.OnHistoricalBattleClick();
		Assert.Equal(EStartMode.HistoricalBattle, RuntimeVars.startMode);
		Assert.Equal(EPage.ChooseHistoricalBattle, menu.CurrentPage);
		Assert.True(menu.rightPanel.gameObject.activeSelf);
		Assert.False(menu.rightPanel.contentGO.activeSelf);

		menu.rightPanel.OnOwnBattleClick();
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.False(menu.pages.chooseHistoricalBattle.gameObject.activeSelf);
		Assert.True(menu.pages.chooseOwnBattle.gameObject.activeSelf);

		menu.rightPanel.OnLoadClick();
		Assert.Equal(EPage.Load, menu.CurrentPage);
		Assert.False(menu.rightPanel.contentGO.activeSelf);
		menu.rightPanel.OnCreditsClick();
		Assert.Equal(EStartMode.OwnBattle, RuntimeVars.startMode);
		Assert.True(menu.pages.credits.gameObject.activeSelf);
		Assert.False(menu.rightPanel.gameObject.activeSelf);
	}
}
