using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A battle's missions: the cut scene before a mission, and a campaign battle of two days.</summary>
public class MissionTests : EngineTest
{
	static BattleUIController BattleUI => BattleUIController.instance;

	/// <summary>Saves the battle from the battle menu, leaves for the main menu and loads the save from its tab of the load
	/// page; gives the log from the load on.</summary>
	string SaveAndLoad(string tab)
	{
		CampaignStartTests.Press(KeyCode.Escape);
		UI.Battle.Menu.RootController menu = BattleUI.windows.menu;
		Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
		Scenes.Click(menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>().saveButton);
		Frames(120);
		Assert.DoesNotContain("Exception", log.ToString());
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
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		var page = menu.pages.chooseHistoricalBattle;
		Scenes.Click(page.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>()[1]);
		Scenes.Click(Scenes.Field<Button>(page, "continueButton"));
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, "southButton"));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		Scenes.WaitForLoad(() => BattleUI != null);
		Scenes.Click(BattleUI.pages.deploy.transform.Find("Start"));

		Assert.Equal(BattleUIController.EPage.CutScene, BattleUI.CurrentPage);
		CutSceneContent content = BattleLogic.instance.missionManager.CurrentMission.GetComponentInChildren<CutSceneContent>(true);
		Assert.True(content.gameObject.activeSelf);
		Assert.Equal(0f, BattleLogic.instance.GameSpeed);
		Scenes.Click(BattleUI.pages.cutScene.transform.Find("Skip"));
		Assert.Equal(BattleUIController.EPage.General, BattleUI.CurrentPage);
		Assert.True(content == null);
		Assert.Equal(UI.Battle.General.RootController.EMode.Battle, BattleUI.pages.general.Mode);

		string loaded = SaveAndLoad("historicalButton");
		Assert.Equal(BattleUIController.EPage.General, BattleUI.CurrentPage);
		Assert.DoesNotContain(BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<CutSceneContent>(true), scene => scene.gameObject.activeInHierarchy);
		Assert.DoesNotContain("Exception", loaded);
	}
}
