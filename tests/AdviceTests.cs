using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The adviser that the take-a-lead page's toggle turns on: its tips in a new campaign's first battle and in
/// the camp, each shown once.</summary>
public class AdviceTests : EngineTest
{
	/// <summary>Runs the battle on for the game seconds given.</summary>
	static void Wait(float seconds)
	{
		float end = Time.time + seconds;
		RunUntil(() => Time.time > end, 1000);
	}

	static AdviceElement Shown(int frames)
	{
		AdviceElement[] elements = BattleUIController.instance.adviceElements;
		RunUntil(() => elements.Any(element => element.gameObject.activeSelf), frames);
		return elements.SingleOrDefault(element => element.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheFirstBattleShowsTheGeneralsAdviceOnceAndTheBridgesWhenABrigadeComesNear(bool advicer)
	{
		CampaignCourseTests.NewCampaign(advicer);
		UnitModel[] army = CampaignCourseTests.Deploy();
		UnitModel general = army.Single(unit => unit.kind == EUnitKind.General);
		// The enemy sighted as the battle starts takes the adviser's attention for its delay.
		Wait(15);
		CampaignCourseTests.Select(general);
		AdviceElement shown = Shown(40);
		if (!advicer)
		{
			Assert.Null(AdvicerManager.instance);
			Assert.Null(shown);
			return;
		}
		Assert.Equal("The general", shown.header.text);
		Assert.StartsWith("This is your general.", shown.description.text);
		Assert.Contains("general", PlayerPrefs.GetString("advices").Split('|'));

		Scenes.Click(shown.GetComponentsInChildren<Button>().Single());
		Assert.Null(Shown(0));
		Wait(15);
		// The general's advice is not posted again; the Stone Bridge's is, once a brigade comes near it.
		CampaignCourseTests.Select(army.Single(unit => unit.strID == "NorthBrigade2"));
		CampaignCourseTests.MoveTo(new Vector3(-230, 0, -80));
		CampaignCourseTests.Select(general);
		shown = Shown(100);
		Assert.Equal("Stone Bridge", shown.header.text);
		Assert.StartsWith("The Stone Bridge crosses Bull Run.", shown.description.text);
	}

	/// <summary>The headers of the tips shown.</summary>
	static string[] Headers()
	{
		return BattleUIController.instance.adviceElements.Where(element => element.gameObject.activeSelf).Select(element => element.header.text).ToArray();
	}

	[Fact]
	public void TheHistoricalBattleShowsTheBridgesTipWhenTheCavalryComesNearAndLaterTheEnemySightedWhereTheCameraReaches()
	{
		// Bull Run as the Union from the main menu: with no saved choice the adviser is on.
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		var page = menu.pages.chooseHistoricalBattle;
		Scenes.Click(page.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>()[0]);
		Scenes.Click(Scenes.Field<Button>(page, "continueButton"));
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, "northButton"));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		Frames(30);

		// The Stone Bridge lies beyond the cavalry's reach as it stands; its tip comes once the cavalry rides near it.
		UnitModel[] units = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).ToArray();
		CampaignCourseTests.Select(units.Single(unit => unit.strID == "NorthFirstCavalry"));
		CampaignCourseTests.MoveTo(new Vector3(-280, 0, -60));
		RunUntil(() => Headers().Length > 0, 60);
		Assert.Equal(new[] { "Stone Bridge" }, Headers());
		Scenes.Click(Shown(0).GetComponentsInChildren<Button>().Single());

		// The enemy sighted at the start is the Confederates' supply wagon; a minute and more on it is still on the field,
		// where the camera scrolled towards the enemy shows it.
		Wait(80);
		Assert.Empty(Headers());
		Input.SetKey(UserControlsController.currentConfig.up, true);
		Frames(60);
		Input.SetKey(UserControlsController.currentConfig.up, false);
		RunUntil(() => Headers().Length > 0, 4);
		Assert.Contains("Enemy sighted", Headers());
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void AConfirmationsOkTakesItsClickWhileATipLiesOverIt()
	{
		CampaignCourseTests.NewCampaign(true);
		UnitModel[] army = CampaignCourseTests.Deploy();
		Wait(15);
		CampaignCourseTests.Select(army.Single(unit => unit.kind == EUnitKind.General));
		AdviceElement shown = Shown(40);
		UI.Battle.Menu.RootController menu = BattleUIController.instance.windows.menu;
		Transform Exit()
		{
			CampaignStartTests.Press(KeyCode.Escape);
			Scenes.Click(menu.normalState.transform.Find("exitButton"));
			return Object.FindObjectOfType<UI.Shared.Window.Confirmation.RootController>().transform;
		}
		// Where the Exit confirmation's Ok lies, asked once and cancelled; the minimap then brings the tip over it.
		Transform confirmation = Exit();
		Vector3 ok = confirmation.Find("Ok").position;
		Scenes.Click(confirmation.Find("Cancel"));
		CampaignStartTests.Press(KeyCode.Escape);
		Camera camera = RuntimeVars.sceneCamera;
		Vector3 shift = (ok - shown.hintPanel.position) / (camera.WorldToScreenPoint(Vector3.right) - camera.WorldToScreenPoint(Vector3.zero)).x;
		Vector3 target = camera.transform.position - new Vector3(shift.x, 0, shift.y);
		Bounds field = TerrainModifiersManager.instance.gameBounds;
		Scenes.Click(Scenes.Point(BattleUIController.instance.pages.general.rightBottomPanel.minimap.image, (target.x - field.min.x) / field.size.x, (target.z - field.min.z) / field.size.z));
		Assert.True(shown.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(shown.hintPanel, ok, null));

		Scenes.Click(Exit().Find("Ok"));
		Scenes.WaitForLoad(() => MainMenuUIController.instance != null);
		Assert.NotNull(MainMenuUIController.instance);
	}

	[Fact]
	public void TheCampShowsItsSupplyAdviceOnceBeforeTheMapOpens()
	{
		CampaignCourseTests.NewCampaign(true);
		CampaignCourseTests.RetreatToTheEnd();
		CampaignCourseTests.TakeRewards();
		Camp2DUIController camp = Camp2DUIController.instance;
		AdviceCampElement panel = camp.adviceElements.Single();

		// The first click on the mode selector keeps the army page and, a frame on, shows the advice to look over the army.
		Scenes.Click(camp.staticContent.modeSelector);
		Frames(1);
		Assert.Equal(Camp2DUIController.EPage.Army, camp.CurrentPage);
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal("Supplies", panel.header.text);
		Assert.StartsWith("Look over the army", panel.description.text);
		Assert.True(AdviceManagerCamp.instance.blocker.activeSelf);

		Scenes.Click(panel.GetComponentInChildren<Button>());
		Assert.False(AdviceManagerCamp.instance.blocker.activeSelf);
		Scenes.Click(camp.staticContent.modeSelector);
		Frames(1);
		Assert.Equal(Camp2DUIController.EPage.Map, camp.CurrentPage);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Contains("checkSupply", PlayerPrefs.GetString("advices").Split('|'));
	}
}
