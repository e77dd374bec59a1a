using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A new campaign's course as the Union: its battles lost by a retreat off the field, the camp of the next stage with
/// the rewards that wait, the Map page that starts the next battle, and the campaign's end.</summary>
public class CampaignCourseTests : EngineTest
{
	static Camp2DUIController Camp => Camp2DUIController.instance;

	static void RunUntil(System.Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			FrameLoop.Step(0.25f);
		}
	}

	static void WaitForLoad(System.Func<bool> loaded)
	{
		for (int i = 0; i < 600 && (!loaded() || Object.FindObjectOfType<LoadingScreen>() != null); i++)
		{
			Frames(1);
		}
	}

	/// <summary>From the main menu into a new campaign as the Union under Grant: Bull Run's deploy page.</summary>
	static void NewCampaign()
	{
		CampaignStartTests.ToMainMenu();
		MainMenuUIController menu = CampaignStartTests.Menu;
		CampaignStartTests.ClickMenu("NewCampaign");
		menu.pages.campaignIntro.OnNextClick();
		menu.pages.chooseWestPointAcademy.OnNextClick();
		menu.pages.chooseMexicanWar.OnNextClick();
		menu.pages.choosePeaceTime.OnNextClick();
		menu.pages.chooseSideCampaign.OnNorthClick();
		menu.pages.chooseDifficultyCampaign.OnNormalClick();
		menu.pages.takeALead.nameField.text = "Grant";
		menu.pages.takeALead.OnNextClick();
		WaitForLoad(() => BattleUIController.instance != null);
	}

	/// <summary>Puts the corps into the deploy page's first slot, starts, begins the battle with the units where their
	/// area placed them, then zooms in and orders each of its units, picked by its flag, to retreat off the field: the
	/// side that has lost its brigades loses the battle. Runs until the battle-end window opens and closes that window,
	/// which leads on to the camp.</summary>
	static EBattleResult RetreatToTheEnd()
	{
		UI.Battle.Deploy.RootController deploy = BattleUIController.instance.pages.deploy;
		Scenes.Click(deploy.corpsPanel.GetComponentsInChildren<UI.Battle.Deploy.CorpsPanel.CorpsElement>().Single());
		Scenes.Click(deploy.mapPanel.GetComponentsInChildren<UI.Battle.Deploy.MapPanel.SlotElement>()[0]);
		Scenes.Click(Scenes.Field<Button>(deploy, "startButton"));
		Frames(30);
		Scenes.Click(BattleUIController.instance.pages.general.startBattleButton);
		Input.SetKey(UserControlsController.currentConfig.zoomIn, true);
		Frames(30);
		Input.SetKey(UserControlsController.currentConfig.zoomIn, false);
		foreach (BaseHud flag in Object.FindObjectsOfType<BaseHud>().Where(hud => hud.Unit.side == RuntimeVars.playerSide).ToArray())
		{
			Scenes.Click(flag);
			Assert.Equal(new[] { flag.Unit }, GameInputController.instance.selectedUnits);
			CampaignStartTests.Press(UserControlsController.currentConfig.retreat);
		}
		RunUntil(() => BattleUIController.instance.windowsController.CurrentWindow != null, 1000);
		Assert.DoesNotContain(GOAP.UnitManager.instance.units.Take(GOAP.UnitManager.instance.unitsCount), unit => unit.side == RuntimeVars.playerSide);
		EBattleResult result = BattleLogic.instance.BattleResult;
		Scenes.Click(BattleUIController.instance.windowsController.CurrentWindow.transform.Find("Close"));
		WaitForLoad(() => Camp != null);
		Assert.Equal("CAMP_2D", SceneManager.GetActiveScene().name);
		return result;
	}

	/// <summary>Takes the rewards that wait in the camp: a key closes the new medal, Ok the reward window.</summary>
	static void TakeRewards()
	{
		CampaignStartTests.Press(KeyCode.Space);
		Camp.windows.battleReward.OnOkClick();
		Assert.Null(Camp.windowsController.CurrentWindow);
	}

	/// <summary>Switches to the Map page, closes the poster with a key and starts the battle shown.</summary>
	static void StartTheNextBattle()
	{
		Camp.staticContent.modeSelector.OnPointerClick(CampaignStartTests.LeftClick(1));
		CampaignStartTests.Press(KeyCode.Space);
		Scenes.Field<UI.Camp2D.Map.CurrentBattleInfo.RootController>(Camp.pages.map, "currentBattleInfo").OnBattleClick();
		WaitForLoad(() => BattleUIController.instance != null);
	}

	[Fact]
	public void BullRunLostLeadsToTheCampOfShilohWithItsRewardsAndTheMapStartsShiloh()
	{
		NewCampaign();
		Assert.Equal(EBattleResult.Defeat, RetreatToTheEnd());
		Assert.Equal(1, CampaignController.instance.CurrentStageIndex);
		Assert.Equal(Camp2DUIController.EPage.Army, Camp.CurrentPage);
		int recruits = PlayerController.instance.Recruits;

		// The commander's points pass the first medal's cost: it shows first, and a key closes it.
		var medal = (UI.Camp2D.NewMedal.RootController)Camp.windowsController.CurrentWindow;
		Assert.Equal("Medal of Merit", Scenes.Field<Text>(medal, "medalName").text);
		CampaignStartTests.Press(KeyCode.Space);
		UI.Camp2D.BattleReward.RootController reward = Camp.windows.battleReward;
		Assert.Same(reward, Camp.windowsController.CurrentWindow);
		Assert.Equal("Bull Run: Union army", Scenes.Field<Text>(reward, "battleNameText").text);
		Assert.Equal("Defeat", Scenes.Field<Text>(reward, "resultText").text);
		// A defeat's recruits and one commander point; no gold and no reputation.
		int recruited = int.Parse(Scenes.Field<Text>(reward, "recruitsText").text);
		Assert.True(recruited >= 200);
		Assert.Equal("0", Scenes.Field<Text>(reward, "goldText").text);
		Assert.Equal("0", Scenes.Field<Text>(reward, "reputationText").text);
		Assert.Equal("1", Scenes.Field<Text>(reward, "commanderPointsText").text);
		reward.OnOkClick();
		Assert.Equal(recruits + recruited, PlayerController.instance.Recruits);
		Assert.True(CampaignController.instance.delayedReward.IsEmpty);

		// The Map page opens with the enemy's poster, and shows the next stage's battle.
		Camp.staticContent.modeSelector.OnPointerClick(CampaignStartTests.LeftClick(1));
		Assert.Equal(Camp2DUIController.EPage.Map, Camp.CurrentPage);
		Assert.Same(Camp.windows.poster, Camp.windowsController.CurrentWindow);
		Assert.Contains("Grant", Camp.windows.poster.GetComponentsInChildren<UI.Camp2D.Poster.Element>().First().GetComponentsInChildren<Text>().Select(text => text.text).Aggregate((a, b) => a + b));
		CampaignStartTests.Press(KeyCode.Space);
		Assert.Null(Camp.windowsController.CurrentWindow);
		var info = Scenes.Field<UI.Camp2D.Map.CurrentBattleInfo.RootController>(Camp.pages.map, "currentBattleInfo");
		Assert.True(info.gameObject.activeInHierarchy);
		Assert.Equal("Shiloh", Camp.pages.map.CurrentMarker.Battle.battleSettings.sceneName);
		var header = Scenes.Field<UI.Camp2D.Map.CurrentBattleInfo.Header>(info, "header");
		Assert.Equal("06 APRIL 1862", Scenes.Field<Text>(header, "dateText").text);
		Assert.DoesNotContain("Exception", log.ToString().Substring(log.ToString().IndexOf("Camp2DUIController")));

		info.OnBattleClick();
		WaitForLoad(() => BattleUIController.instance != null);
		Assert.Equal("Shiloh", SceneManager.GetActiveScene().name);
		Assert.Equal("Shiloh_North", CampaignController.instance.CurrentBattle.battleSettings.levelDataName);
		Assert.Equal(BattleUIController.EPage.Deploy, BattleUIController.instance.CurrentPage);
	}

	static T Offer<T>(UI.Camp2D.Army.FameShop.Element offer, string field)
	{
		return (T)typeof(UI.Camp2D.Army.FameShop.Element).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(offer);
	}

	[Fact]
	public void TheFameShopOfTheSecondStageOffersItsItemsButNoneBelowTheReputationKept()
	{
		NewCampaign();
		RetreatToTheEnd();
		TakeRewards();
		UI.Camp2D.Army.FameShop.RootController shop = Camp.pages.army.fameShop;
		Scenes.Field<Button>(Camp.staticContent.resPanel, "fameShopButton").onClick.Invoke();
		Assert.True(shop.gameObject.activeInHierarchy);
		UI.Camp2D.Army.FameShop.Element[] offers = shop.GetComponentsInChildren<UI.Camp2D.Army.FameShop.Element>();
		Assert.Equal(new[] { "10", "15", "20" }, offers.Select(offer => Offer<Text>(offer, "costText").text).OrderBy(cost => cost));
		// Twenty reputation is all the shop keeps back: no offer can be bought.
		Assert.Equal(20, PlayerController.instance.Reputation);
		Assert.All(offers, offer => Assert.True(Offer<GameObject>(offer, "disableGo").activeSelf));
		offers.OfType<UI.Camp2D.Army.FameShop.RecruitsElement>().Single().OnPointerClick(CampaignStartTests.LeftClick(1));
		Assert.Null(shop.SelectedElement);
		Assert.False(Scenes.Field<Button>(shop, "orderButton").interactable);
	}

	[Fact]
	public void TheLastStagesMainBattleLostEndsTheCampaignOnItsLossPage()
	{
		NewCampaign();
		RetreatToTheEnd();
		TakeRewards();
		StartTheNextBattle();
		Assert.Equal(EBattleResult.Defeat, RetreatToTheEnd());
		Assert.Equal(2, CampaignController.instance.CurrentStageIndex);
		TakeRewards();
		StartTheNextBattle();
		Assert.Equal("BullRun", SceneManager.GetActiveScene().name);

		Assert.Equal(EBattleResult.Defeat, RetreatToTheEnd());
		Assert.Equal(Camp2DUIController.EPage.CampaignLoss, Camp.CurrentPage);
		Assert.False(Camp.staticContent.gameObject.activeSelf);
		Assert.Equal("Grant", Scenes.Field<Text>(Camp.pages.campaignLoss, "commanderName").text);
		Camp.pages.campaignLoss.OnMainMenuClick();
		WaitForLoad(() => MainMenuUIController.instance != null);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Null(CampaignController.instance);
	}
}
