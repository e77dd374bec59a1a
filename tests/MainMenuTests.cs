using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EPage = MainMenuUIController.EPage;

/// <summary>The main menu's pages as the menu scene joins them, without the scene's art and the globe.</summary>
public class MainMenuTests : EngineTest
{
	readonly MainMenuUIController menu;
	readonly Transform unbuilt = new GameObject("Unbuilt").transform;

	public MainMenuTests()
	{
		unbuilt.gameObject.SetActive(false);
		var go = new GameObject("MainMenu");
		go.SetActive(false);
		menu = go.AddComponent<MainMenuUIController>();
		MainMenuUIController.instance = menu;
		menu.rightPanel = Page<UIPage_MainMenu_RightPanel>();
		menu.rightPanel.contentGO = new GameObject("Content");
		menu.pages.campaignIntro = Page<UIPage_MainMenu_CampaignIntro>();
		menu.pages.chooseWestPointAcademy = Ancestry(EPage.CampaignIntro, EPage.MexicanWar, new PlayerController.CommanderData { politics = 1, economy = 2, reconnaissance = 2 });
		menu.pages.chooseMexicanWar = Ancestry(EPage.WestPointAcademy, EPage.PeaceTime, new PlayerController.CommanderData { economy = 1, medicine = 1, reconnaissance = 1 });
		menu.pages.choosePeaceTime = Ancestry(EPage.MexicanWar, EPage.ChooseSideCampaign, new PlayerController.CommanderData { politics = 1, training = 2, logistics = 1 });
		menu.pages.chooseSideCampaign = Page<UIPage_MainMenu_ChooseSideCampaign>();
		var difficulty = menu.pages.chooseDifficultyCampaign = Page<UIPage_MainMenu_ChooseDifficultyCampaign>();
		difficulty.rankImage = new[] { Part<Image>(), Part<Image>(), Part<Image>() };
		difficulty.rankNorth = new[] { Rank(), Rank(), Rank() };
		difficulty.rankSouth = new[] { Rank(), Rank(), Rank() };
		difficulty.toggle = Part<Toggle>();
		difficulty.noAdaptationToggle = Part<Toggle>();
		// The pages below fill themselves from the scene's art when shown: they stay under an inactive parent.
		menu.pages.takeALead = Page<UIPage_MainMenu_TakeALead>(unbuilt);
		menu.pages.takeALead.rankImg = Part<Image>();
		menu.pages.chooseHistoricalBattle = Page<UIPage_MainMenu_ChooseHistoricalBattle>(unbuilt);
		menu.pages.chooseOwnBattle = Page<UIPage_MainMenu_ChooseOwnBattle>(unbuilt);
		menu.pages.load = Page<UI.MainMenu.Load.RootController>(unbuilt);
		menu.pages.credits = Page<UIPage_MainMenu_Credits>(unbuilt);
		RuntimeVars.startMode = EStartMode.DebugStart;
	}

	public override void Dispose()
	{
		MainMenuUIController.instance = null;
		base.Dispose();
	}

	static Sprite Rank()
	{
		return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
	}

	static T Part<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static T Page<T>(Transform parent = null) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.SetParent(parent);
		return go.AddComponent<T>();
	}

	static UIPage_MainMenu_ChooseAncestry Ancestry(EPage previous, EPage next, PlayerController.CommanderData commander)
	{
		var page = Page<UIPage_MainMenu_ChooseAncestry>();
		page.previousPage = previous;
		page.nextPage = next;
		page.defaultElement = Part<UIPage_MainMenu_ChooseAncestry_Element>();
		page.defaultElement.commander = commander;
		return page;
	}

	/// <summary>The take-a-lead page's art: its name field, stats and bonus texts.</summary>
	void BuildTakeALead()
	{
		var page = menu.pages.takeALead;
		page.transform.SetParent(null);
		page.nameField = Part<InputField>();
		page.applyButton = Part<Button>();
		page.advicerToggle = Part<Toggle>();
		page.sideFlag = Part<Image>();
		page.northFlag = Rank();
		page.southFlag = Rank();
		foreach (var field in typeof(UIPage_MainMenu_TakeALead).GetFields())
		{
			if (field.FieldType == typeof(UIPage_MainMenu_TakeALead_StatElement))
			{
				var stat = Part<UIPage_MainMenu_TakeALead_StatElement>();
				stat.valueText = Part<Text>();
				stat.valueGO = new GameObject[0];
				field.SetValue(page, stat);
			}
			else if (field.FieldType == typeof(Text))
			{
				field.SetValue(page, Part<Text>());
			}
		}
	}

	[Fact]
	public void ANewCampaignLeadsThroughTheIntroAncestrySideAndDifficultyToTakingTheLead()
	{
		Config.gameSettings = GameSettings.Load();
		BuildTakeALead();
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
		// The commander sums the three ancestry choices; the page shows the settings' bonuses for those points.
		var lead = menu.pages.takeALead;
		Assert.Equal("3", lead.economy.valueText.text);
		Assert.Equal("10%", lead.incomeValueText.text);
		Assert.Equal("9%", lead.discountValueText.text);
		Assert.Equal("-6%", lead.veteranCostValueText.text);
		Assert.Equal("5 %", lead.ammoValueText.text);
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Shared/CommanderBonus/EnemyInfoTrivial"), lead.enemyInfoValueText.text);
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
