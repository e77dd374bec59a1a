using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A new campaign's course as the Union: its battles lost by a retreat off the field or won by taking the
/// enemy's point, the camp of the next stage with the rewards that wait, the fame shop, the Map page that starts the
/// next battle, and the campaign's end.</summary>
public class CampaignCourseTests : EngineTest
{
	static Camp2DUIController Camp => Camp2DUIController.instance;

	/// <summary>From the main menu into a new campaign as the Union under Grant (or the Confederates under Beauregard), the
	/// adviser's toggle clicked on or left off: Bull Run's deploy page.</summary>
	internal static void NewCampaign(bool advicer = false, ESide side = ESide.North)
	{
		CampaignStartTests.ChooseCampaign(side);
		MainMenuUIController menu = CampaignStartTests.Menu;
		menu.pages.takeALead.nameField.text = side == ESide.North ? "Grant" : "Beauregard";
		if (advicer)
		{
			Scenes.Click(menu.pages.takeALead.advicerToggle);
		}
		Scenes.Click(menu.pages.takeALead.applyButton);
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
	}

	/// <summary>Puts each corps into the deploy page's slot of the same place (the first into the first), starts, begins
	/// the battle with the units where their area placed them, and zooms in on them.</summary>
	internal static UnitModel[] Deploy()
	{
		UI.Battle.Deploy.RootController deploy = BattleUIController.instance.pages.deploy;
		UI.Battle.Deploy.CorpsPanel.CorpsElement[] corps = deploy.corpsPanel.GetComponentsInChildren<UI.Battle.Deploy.CorpsPanel.CorpsElement>();
		for (int i = 0; i < corps.Length; i++)
		{
			Scenes.Click(corps[i]);
			Scenes.Click(deploy.mapPanel.GetComponentsInChildren<UI.Battle.Deploy.MapPanel.SlotElement>()[i]);
		}
		Scenes.Click(Scenes.Field<Button>(deploy, "startButton"));
		Frames(30);
		Scenes.Click(BattleUIController.instance.pages.general.startBattleButton);
		Input.SetKey(UserControlsController.currentConfig.zoomIn, true);
		Frames(30);
		Input.SetKey(UserControlsController.currentConfig.zoomIn, false);
		return UnitManager.instance.units.Take(UnitManager.instance.unitsCount).Where(unit => unit.side == RuntimeVars.playerSide).ToArray();
	}

	/// <summary>Picks the unit by its flag, once the flag has come up to it: a flag trails its unit at 20 a second of game time,
	/// so one that its area placed in a rear row is still on its way.</summary>
	internal static void Select(UnitModel unit)
	{
		BaseHud flag = Object.FindObjectsOfType<BaseHud>().Single(hud => hud.Unit == unit);
		var flagPosition = typeof(BaseHud).GetField("lastFlag3DPos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		RunUntil(() => Vector2.Distance(((Vector3)flagPosition.GetValue(flag)).ConvertPos(), unit.rect.center) < 5f, 100);
		Scenes.Click(flag);
		Assert.Equal(new[] { unit }, GameInputController.instance.selectedUnits);
	}

	/// <summary>Orders each of the army's units to retreat off the field: the side that has lost its brigades loses the
	/// battle. Closing the battle-end window leads on to the camp.</summary>
	internal static void RetreatToTheEnd()
	{
		// The rear rows go first, so that no one retreats over a flag still to be picked.
		foreach (UnitModel unit in Deploy().OrderByDescending(unit => Mathf.Abs(unit.Position.z)))
		{
			Select(unit);
			CampaignStartTests.Press(UserControlsController.currentConfig.retreat);
		}
		RunUntil(() => BattleUIController.instance.windowsController.CurrentWindow != null, 1000);
		Assert.Equal(EBattleResult.Defeat, BattleLogic.instance.BattleResult);
		Assert.DoesNotContain(UnitManager.instance.units.Take(UnitManager.instance.unitsCount), unit => unit.side == RuntimeVars.playerSide);
		ToTheCamp();
	}

	/// <summary>Sends the general out to the east flank where the enemy sees him, and once the enemy has gone after him
	/// and left the point, the army's brigades at the run onto the point: they take it and hold it for the mission's
	/// time, and the battle is won. Closing the battle-end window leads on to the camp.</summary>
	static void TakeThePointToTheEnd()
	{
		UnitModel[] army = Deploy();
		MapPoint.ObjectivePoint point = MapPoint.ObjectivesManager.instance.activePoints.Single(p => p.Side == RuntimeVars.playerSide.Opposite());
		Select(army.Single(unit => unit.kind == EUnitKind.General));
		MoveTo(new Vector3(250, 0, 60));
		RunUntil(() => false, 40);
		foreach (UnitModel unit in army.Where(unit => unit.kind != EUnitKind.General))
		{
			Select(unit);
			CampaignStartTests.Press(UserControlsController.currentConfig.movementMode);
			MoveTo(point.Position + new Vector3(unit.Position.x / 4, 0, 0));
		}
		RunUntil(() => BattleUIController.instance.windowsController.CurrentWindow != null, 1000);
		Assert.Equal(EBattleResult.Victory, BattleLogic.instance.BattleResult);
		Assert.Equal(RuntimeVars.playerSide, point.Side);
		ToTheCamp();
	}

	/// <summary>Right-clicks the ground at the position: the selected unit moves there.</summary>
	internal static void MoveTo(Vector3 position)
	{
		Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(position), 1);
	}

	static void ToTheCamp()
	{
		Scenes.Click(BattleUIController.instance.windowsController.CurrentWindow.transform.Find("Close"));
		Scenes.WaitForLoad(() => Camp != null);
		Assert.Equal("CAMP_2D", SceneManager.GetActiveScene().name);
	}

	/// <summary>Takes the rewards that wait in the camp: a key closes the new medal, Ok the reward window.</summary>
	internal static void TakeRewards()
	{
		CampaignStartTests.Press(KeyCode.Space);
		Scenes.Click(Camp.windows.battleReward.transform.Find("OnOkClick"));
		Assert.Null(Camp.windowsController.CurrentWindow);
	}

	/// <summary>Switches to the Map page, closes the poster with a key and starts the battle shown.</summary>
	static void StartTheNextBattle()
	{
		Scenes.Click(Camp.staticContent.modeSelector);
		CampaignStartTests.Press(KeyCode.Space);
		Scenes.Click(Scenes.Field<UI.Camp2D.Map.CurrentBattleInfo.RootController>(Camp.pages.map, "currentBattleInfo").transform.Find("OnBattleClick"));
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
	}

	[Fact]
	public void BullRunLostLeadsToTheCampOfShilohWithItsRewardsAndTheMapStartsShiloh()
	{
		NewCampaign();
		RetreatToTheEnd();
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
		Scenes.Click(reward.transform.Find("OnOkClick"));
		Assert.Equal(recruits + recruited, PlayerController.instance.Recruits);
		Assert.True(CampaignController.instance.delayedReward.IsEmpty);
		// The supply train's refill for the new stage leaves gold to spend.
		Assert.Equal(1000 - 300, PlayerController.instance.Gold);

		// The career page lists the battle lost.
		CampTests.Open(Camp2DUIController.EPage.Career);
		UI.Camp2D.Career.BattleElement played = Camp.pages.career.GetComponentsInChildren<UI.Camp2D.Career.BattleElement>().Single();
		Assert.Equal("Bull Run: Union army", Scenes.Field<Text>(played, "battleName").text);
		Assert.True(Scenes.Field<GameObject>(played, "defeatGO").activeSelf);
		// Its hint, over the row's whole width, tells the battle's date; the commander's Medal of Merit shows as a ribbon, its hint the medal.
		var hint = Scenes.Field<UI.Camp2D.Career.BattleElementHint>(played, "hint");
		foreach (float x in new[] { 0.02f, 0.5f, 0.98f })
		{
			CampTests.Rest(played, x);
			Assert.True(hint.gameObject.activeInHierarchy);
		}
		Assert.Equal("21 JULY 1861", Scenes.Field<Text>(hint, "lblDate").text);
		CampTests.Rest(Camp.pages.career.GetComponentsInChildren<UI.Camp2D.Career.RibbonElement>().Single());
		Assert.True(Camp.mouseHint.medalHint.gameObject.activeInHierarchy);
		Assert.Equal("Medal of Merit", Camp.mouseHint.medalHint.headerText.text);
		// So does the history of a brigade that fought it.
		CampTests.Open(Camp2DUIController.EPage.Army);
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		BrigadeModelInitData brigade = PlayerController.instance.GetBrigade("NorthBrigade1");
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(e => e.Brigade == brigade));
		Scenes.Click(army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.Header>().transform.Find("OnStatsClick"));
		var fought = army.brigadeInfo.GetComponentsInChildren<UI.Camp2D.Army.BrigadeInfo.InfoState.BattleElement>().Single();
		Assert.Equal("Bull Run: Union army", Scenes.Field<Text>(fought, "battleName").text);

		// The Map page opens with the enemy's poster, and shows the next stage's battle.
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Camp/StaticContent/ButtonModeHint"), CampTests.Hint(Camp.staticContent.modeSelector));
		Scenes.Click(Camp.staticContent.modeSelector);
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
		// Past the first stage the scouts estimate the enemy's strength.
		var recon = Scenes.Field<UI.Camp2D.Map.CurrentBattleInfo.Recon>(info, "recon");
		Assert.True(recon.gameObject.activeSelf);
		Assert.Matches(@"^\d+-\d+K$", Scenes.Field<Text>(recon, "infantryCount").text);
		// Shiloh's bonus for a Bull Run won is shown, and not earned.
		Button bonus = Scenes.Field<Button>(info.GetComponentsInChildren<CrossBattleRewardElement>().Single(), "button");
		Assert.False(bonus.interactable);
		Assert.DoesNotContain("Exception", log.ToString().Substring(log.ToString().IndexOf("Camp2DUIController")));

		Scenes.Click(info.transform.Find("OnBattleClick"));
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		Assert.Equal("Shiloh", SceneManager.GetActiveScene().name);
		Assert.Equal("Shiloh_North", CampaignController.instance.CurrentBattle.battleSettings.levelDataName);
		Assert.Equal(BattleUIController.EPage.Deploy, BattleUIController.instance.CurrentPage);
	}

	static T Offer<T>(UI.Camp2D.Army.FameShop.Element offer, string field)
	{
		return (T)typeof(UI.Camp2D.Army.FameShop.Element).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(offer);
	}

	[Fact]
	public void BullRunWonRaisesTheReputationThatBuysTheFameShopsOfficerAboveTheReputationKept()
	{
		NewCampaign();
		TakeThePointToTheEnd();
		UI.Camp2D.BattleReward.RootController reward = Camp.windows.battleReward;
		Assert.Equal("Victory", Scenes.Field<Text>(reward, "resultText").text);
		Assert.Equal("10", Scenes.Field<Text>(reward, "reputationText").text);
		TakeRewards();
		Assert.Equal(30, PlayerController.instance.Reputation);

		UI.Camp2D.Army.FameShop.RootController shop = Camp.pages.army.fameShop;
		Scenes.Click(Scenes.Field<Button>(Camp.staticContent.resPanel, "fameShopButton"));
		Assert.True(shop.gameObject.activeInHierarchy);
		Frames(1);
		Assert.Equal("20", Scenes.Field<Text>(shop, "shopFreeReputation").text);
		UI.Camp2D.Army.FameShop.Element[] offers = shop.GetComponentsInChildren<UI.Camp2D.Army.FameShop.Element>();
		Assert.Equal(new[] { "10", "15", "20" }, offers.Select(offer => Offer<Text>(offer, "costText").text).OrderBy(cost => cost));
		Assert.All(offers, offer => Assert.False(Offer<GameObject>(offer, "disableGo").activeSelf));
		// The officer offered, none of the reserve's, is picked by a click at its row's side edge and ordered.
		UI.Camp2D.Army.FameShop.Element officer = offers.OfType<UI.Camp2D.Army.FameShop.OfficerElement>().Single();
		var template = (OfficerTemplate)Offer<Campaign.ReputationShopItem>(officer, "item").asset;
		Assert.DoesNotContain(PlayerController.instance.ReserveOfficers, held => held.LastName == template.lastname);
		Button order = Scenes.Field<Button>(shop, "orderButton");
		Scenes.Click(Scenes.Point(officer, 0.03f));
		Assert.Same(officer, shop.SelectedElement);
		Scenes.Click(order);
		Assert.Equal(10, PlayerController.instance.Reputation);
		Assert.Equal("0", Scenes.Field<Text>(shop, "shopFreeReputation").text);
		Assert.Contains(PlayerController.instance.ReserveOfficers, held => held.LastName == template.lastname);
		Assert.False(officer.gameObject.activeSelf);

		// Ten reputation stays with the commander: the offers left can't be had.
		UI.Camp2D.Army.FameShop.Element gold = offers.OfType<UI.Camp2D.Army.FameShop.GoldElement>().Single();
		Assert.True(Offer<GameObject>(gold, "disableGo").activeSelf);
		Assert.True(Offer<GameObject>(offers.OfType<UI.Camp2D.Army.FameShop.RecruitsElement>().Single(), "disableGo").activeSelf);
		Scenes.Click(gold);
		Assert.Null(shop.SelectedElement);
		Assert.False(order.interactable);
		Assert.Equal(2, CampaignController.instance.CurrentStage.reputationShopItems.Count);
	}

	[Fact]
	public void TheLastStagesMainBattleWonEndsTheCampaignOnItsWinPage()
	{
		NewCampaign();
		RetreatToTheEnd();
		TakeRewards();
		StartTheNextBattle();
		RetreatToTheEnd();
		TakeRewards();
		StartTheNextBattle();

		TakeThePointToTheEnd();
		Assert.Equal(Camp2DUIController.EPage.CampaignWin, Camp.CurrentPage);
		Assert.Equal("Grant", Scenes.Field<Text>(Camp.pages.campaignWin, "commanderName").text);
		Scenes.Click(Camp.pages.campaignWin.transform.Find("OnMainMenuClick"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheLastStagesMainBattleLostEndsTheCampaignOnItsLossPage()
	{
		NewCampaign();
		RetreatToTheEnd();
		TakeRewards();
		StartTheNextBattle();
		RetreatToTheEnd();
		Assert.Equal(2, CampaignController.instance.CurrentStageIndex);
		TakeRewards();
		StartTheNextBattle();
		Assert.Equal("BullRun", SceneManager.GetActiveScene().name);

		RetreatToTheEnd();
		Assert.Equal(Camp2DUIController.EPage.CampaignLoss, Camp.CurrentPage);
		Assert.False(Camp.staticContent.gameObject.activeSelf);
		Assert.Equal("Grant", Scenes.Field<Text>(Camp.pages.campaignLoss, "commanderName").text);
		Scenes.Click(Camp.pages.campaignLoss.transform.Find("OnMainMenuClick"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Null(CampaignController.instance);
	}
}
