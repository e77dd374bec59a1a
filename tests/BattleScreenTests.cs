using System.IO;
using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle screen's own buttons and keys, in Shiloh started from the main menu: the battle menu and its
/// pages, the top panel, the speed buttons, the minimap and the view switch, the army order (of two corps in an own
/// battle too) and the AI button.</summary>
public class BattleScreenTests : EngineTest
{
	internal static void ConfirmOk()
	{
		Scenes.Click(Object.FindObjectOfType<UI.Shared.Window.Confirmation.RootController>().transform.Find("Ok"));
	}

	/// <summary>Moves the mouse over the AI button, which opens its choices, and clicks the choice.</summary>
	static void ChooseAi(Component choice)
	{
		Input.SetMousePosition(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.aiButton.transform.position);
		Frames(1);
		Scenes.Click(choice);
	}

	/// <summary>The object's rectangle on the screen.</summary>
	static Rect Spot(Component part)
	{
		var corners = new Vector3[4];
		((RectTransform)part.transform).GetWorldCorners(corners);
		return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
	}

	/// <summary>Asserts that no two of the objects' rectangles overlap on the screen.</summary>
	internal static void AssertApart(params Component[] spots)
	{
		Rect[] rects = spots.Select(Spot).ToArray();
		for (int i = 0; i < rects.Length; i++)
		{
			for (int j = i + 1; j < rects.Length; j++)
			{
				Assert.False(rects[i].xMin < rects[j].xMax && rects[j].xMin < rects[i].xMax && rects[i].yMin < rects[j].yMax && rects[j].yMin < rects[i].yMax, spots[i].name + " and " + spots[j].name + " share a spot");
			}
		}
	}

	[Fact]
	public void RestartFromTheBattleMenuAsksAndStartsTheBattleAgainOnItsDeployPage()
	{
		BattleRunTests.StartShiloh();
		RunUntil(() => false, 8);
		BattleUIController battle = BattleUIController.instance;
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(battle.windows.menu.normalState.transform.Find("restartButton"));
		Assert.Equal(BattleUIController.EPage.General, battle.CurrentPage);
		Assert.DoesNotContain("Exception", log.ToString());
		ConfirmOk();
		Scenes.WaitForLoad(() => BattleUIController.instance != null && BattleUIController.instance != battle);
		int loaded = log.ToString().Length;
		Frames(10);

		Assert.Equal("Shiloh", SceneManager.GetActiveScene().name);
		Assert.Equal(BattleUIController.EPage.Deploy, BattleUIController.instance.CurrentPage);
		Assert.Equal(0, UnitManager.instance.unitsCount);
		Assert.DoesNotContain("Exception", log.ToString().Substring(loaded));
	}

	[Fact]
	public void TheBattleMenuSavesUnderANewNameChangesOptionsAndLoadsOnlyAPickedSave()
	{
		BattleRunTests.StartShiloh();
		RunUntil(() => false, 8);
		UI.Battle.Menu.RootController menu = BattleUIController.instance.windows.menu;
		CampaignStartTests.Press(KeyCode.Escape);
		// The name field, not the row of the save before, takes the click: each save is a new one.
		for (int i = 0; i < 2; i++)
		{
			Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
			var save = menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>();
			Scenes.Click(Scenes.Field<InputField>(Scenes.Field<UI.Shared.SaveGame.NewElement>(save, "newElement"), "nameInput"));
			// The second save by Enter in the name field.
			if (i == 0)
			{
				Scenes.Click(save.saveButton);
			}
			else
			{
				CampaignStartTests.Press(KeyCode.Return);
			}
			Frames(120);
		}
		Assert.Equal(2, Directory.GetFiles(RuntimeVars.savedGameFolder + "HistoricalBattle").Length);
		// Opened again, the page shows the new-save entry above the two saved rows, apart from them.
		Scenes.Click(menu.normalState.transform.Find("saveButton/button"));
		var page = menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>();
		var entry = Scenes.Field<UI.Shared.SaveGame.NewElement>(page, "newElement");
		var saved = page.GetComponentsInChildren<UI.Shared.SaveGame.SlotElement>();
		Assert.Equal(2, saved.Length);
		AssertApart(saved.Append<Component>(entry).ToArray());
		Assert.All(saved, row => Assert.True(Scenes.Point(row).y < Scenes.Point(entry).y));
		Scenes.Click(page.transform.Find("backButton"));

		Scenes.Click(menu.normalState.transform.Find("optionsButton"));
		var options = menu.optionsState.GetComponentInChildren<UI.Shared.Options.RootController>();
		Scenes.Click(Scenes.Field<Slider>(options.GetComponentInChildren<UI.Shared.Options.Sound>(), "music"));
		Scenes.Click(Scenes.Field<Button>(options, "applyButton"));
		Assert.Equal(0.5f, SavedConfigManager.currentOptions.musicVolume);
		Scenes.Click(options.transform.Find("backButton"));
		Assert.Equal(UI.Battle.Menu.RootController.EState.Normal, menu.State);

		Scenes.Click(menu.normalState.transform.Find("loadButton"));
		var load = menu.loadState.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		Scenes.Click(Scenes.Field<Button>(load, "historicalButton"));
		var rows = load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>();
		Assert.Equal(2, rows.Length);
		// Load does nothing before a save is picked.
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		Assert.Null(Object.FindObjectOfType<UI.Shared.Window.Confirmation.RootController>());
		Scenes.Click(rows[1]);
		Assert.Same(rows[1], load.SelectedElement);
		BattleUIController battle = BattleUIController.instance;
		Scenes.Click(Scenes.Field<Button>(load, "loadButton"));
		Assert.DoesNotContain("Exception", log.ToString());
		ConfirmOk();
		Scenes.WaitForLoad(() => BattleUIController.instance != null && BattleUIController.instance != battle && BattleUIController.instance.CurrentPage == BattleUIController.EPage.General);
		int loaded = log.ToString().Length;
		Frames(10);
		Assert.Equal(BattleUIController.EPage.General, BattleUIController.instance.CurrentPage);
		Assert.DoesNotContain("Exception", log.ToString().Substring(loaded));
	}

	[Fact]
	public void TheBattleOptionsPickTheLanguageAndResolutionFromTheirListsAndDefaultAndReloadAct()
	{
		BattleRunTests.StartShiloh();
		UI.Battle.Menu.RootController menu = BattleUIController.instance.windows.menu;
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(menu.normalState.transform.Find("optionsButton"));
		var options = menu.optionsState.GetComponentInChildren<UI.Shared.Options.RootController>();
		Dropdown language = Scenes.Field<Dropdown>(options.GetComponentInChildren<UI.Shared.Options.Language>(), "language");
		Dropdown resolution = Scenes.Field<Dropdown>(options.GetComponentInChildren<UI.Shared.Options.Video>(), "resolution");
		foreach (Dropdown dropdown in new[] { language, resolution })
		{
			Scenes.Click(dropdown);
			Scenes.Click(dropdown.GetComponentsInChildren<Toggle>()[1]);
		}
		Assert.Equal(("German", "1600 x 900"), (language.captionText.text, resolution.captionText.text));
		Button apply = Scenes.Field<Button>(options, "applyButton");
		Assert.True(apply.interactable);

		// Default gives the keys their defaults back and leaves the rest; Reload takes all back to what is kept.
		var halt = Scenes.Field<UI.Shared.Options.HotKeyElement>(options.GetComponentInChildren<UI.Shared.Options.Controls>(), "haltButton");
		Scenes.Click(halt);
		CampaignStartTests.Press(KeyCode.F5);
		Assert.Equal(KeyCode.F5, halt.Key);
		Scenes.Click(options.transform.Find("defaultButton"));
		Assert.Equal(KeyCode.H, halt.Key);
		Assert.Equal("German", language.captionText.text);
		Scenes.Click(options.transform.Find("reloadButton"));
		Assert.Equal(("English", "1920 x 1080"), (language.captionText.text, resolution.captionText.text));
		Assert.False(apply.interactable);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheTopPanelOpensTheMenuTheHelpAndTheBattleProgress()
	{
		BattleRunTests.StartShiloh();
		BattleUIController battle = BattleUIController.instance;
		Transform top = battle.pages.general.topPanel.transform;
		Assert.Equal(5f, BattleLogic.instance.GameSpeed);

		Scenes.Click(top.Find("helpButton"));
		Assert.True(battle.helpManager.gameObject.activeInHierarchy);
		Assert.Equal(0f, BattleLogic.instance.GameSpeed);
		Frames(1);
		Assert.Equal(battle.helpManager.root + "battle.html", battle.helpManager.browser.Url);
		// A second click while the help is open keeps the speed it paused; the close gives that speed back.
		Scenes.Click(top.Find("helpButton"));
		Scenes.Click(battle.helpManager.transform.Find("closeButton"));
		Assert.False(battle.helpManager.gameObject.activeInHierarchy);
		Assert.Equal(5f, BattleLogic.instance.GameSpeed);

		Scenes.Click(top.Find("battleProgressButton"));
		var progress = battle.windows.battleProgress;
		Assert.Same(progress, battle.windowsController.CurrentWindow);
		Assert.NotEmpty(progress.GetComponentsInChildren<UI.Shared.BattleProgress.GoalElement>());
		// It opens in the screen's centre; a click outside it, on the field, closes it.
		Assert.Equal(new Vector3(960, 540, 0), Scenes.Point(progress));
		Scenes.Click(new Vector3(960, 200, 0));
		Assert.Null(battle.windowsController.CurrentWindow);

		Scenes.Click(top.Find("menuButton"));
		Assert.Same(battle.windows.menu, battle.windowsController.CurrentWindow);
		Assert.Equal(0f, BattleLogic.instance.GameSpeed);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheArmyOrdersCorpsEntrySelectsTheCorpsAndTheAiButtonsChoicesSetTheDivisionsAiControl()
	{
		BattleRunTests.StartShiloh();
		Frames(2);
		Transform order = BattleUIController.instance.pages.general.armyOrder.transform;
		CorpsController corps = ArmyOrderController.instance.PlayerCorps.Single();
		// The corps entry, beside its division's, selects the corps' general with the division's units.
		Scenes.Click(order.GetComponentInChildren<UI.Battle.General.ArmyOrder.CorpsHeader>());
		var division = order.GetComponentInChildren<UI.Battle.General.ArmyOrder.DivisionElement>();
		UnitModel[] units = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).ToArray();
		UnitModel general = units.Single(unit => unit.id == corps.id);
		Assert.Equal(units.Where(unit => unit == general || unit.Division == division.Division).OrderBy(unit => unit.id), GameInputController.instance.selectedUnits.OrderBy(unit => unit.id));

		// The division's entry shows the AI button; over it, its dropdown offers the three choices.
		Scenes.Click(division);
		UI.Battle.General.Actions.ButtonsContainer buttons = BattleUIController.instance.pages.general.unitActionsPanel.actionButtons;
		UI.Battle.General.Actions.AiButton ai = buttons.aiButton;
		AISettings choose(Component choice)
		{
			ChooseAi(choice);
			return GOAP.AI.CommanderManager.instance.GetCommander(division.Division.id)?.Settings;
		}
		Assert.Null(choose(ai.manualButton));
		Assert.Equal(new[] { true, false, false }, new[] { ai.manualButton, ai.attackButton, ai.defendButton }.Select(choice => choice.Highlight));
		Assert.Same(Config.gameSettings.ai.playerAttacker, choose(ai.attackButton));
		// The mode panel that takes the AI button's place gives the division back.
		Scenes.Click(buttons.manualAIButton);
		Assert.Null(GOAP.AI.CommanderManager.instance.GetCommander(division.Division.id));
		Assert.Same(Config.gameSettings.ai.playerDefender, choose(ai.defendButton));

		// The units strip shows each unit's tile beside the others, and a tile's click anywhere on it selects its unit alone.
		var tiles = order.GetComponentsInChildren<UI.Battle.General.ArmyOrder.UnitElement>();
		Assert.Equal(units.Count(unit => unit.DisplayInUnitsList), tiles.Length);
		AssertApart(tiles);
		foreach (var tile in tiles)
		{
			foreach (float x in new[] { 0.05f, 0.5f, 0.95f })
			{
				Scenes.Click(Scenes.Point(tile, x));
				Assert.Equal(new[] { Scenes.Field<UnitModel>(tile, "unit") }, GameInputController.instance.selectedUnits);
			}
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheSpeedButtonsTheMinimapAndTheViewSwitchWorkTheBattleView()
	{
		BattleRunTests.StartShiloh();
		UIPage_Battle_General_RightBottomPanel panel = BattleUIController.instance.pages.general.rightBottomPanel;
		Assert.True(panel.speedButtons[1].selection.activeSelf);
		Scenes.Click(panel.transform.Find("speed2Button"));
		Assert.Equal(10f, BattleLogic.instance.GameSpeed);
		Assert.Equal(new[] { false, false, true, false }, panel.speedButtons.Select(button => button.selection.activeSelf));

		// A click on the minimap a quarter in from its left and bottom edges brings the camera over that point of the field.
		Scenes.Click(Scenes.Point(panel.minimap.image, 0.25f, 0.25f));
		Bounds field = TerrainModifiersManager.instance.gameBounds;
		Vector3 camera = RuntimeVars.sceneCamera.transform.position;
		Assert.InRange(camera.x, field.min.x + field.size.x / 4 - 1, field.min.x + field.size.x / 4 + 1);
		Assert.InRange(camera.z, field.min.z + field.size.z / 4 - 1, field.min.z + field.size.z / 4 + 1);

		// The switch turns the view from the fixed one looking down to the free one, and the view key back.
		CameraSwitcher switcher = CameraSwitcher.instance;
		Assert.True(switcher.fixedState);
		Scenes.Click(panel.cameraSwitch);
		Assert.False(switcher.fixedState);
		Assert.Same(switcher.freeMode.viewChange, CameraController.instance.viewChange);
		Frames(60);
		Assert.True(RuntimeVars.sceneCamera.transform.eulerAngles.x < 89f);
		CampaignStartTests.Press(UserControlsController.currentConfig.viewMode);
		Assert.True(switcher.fixedState);
		Assert.Same(switcher.fixedMode.viewChange, CameraController.instance.viewChange);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void InAnOwnBattleWithTwoCorpsEachCorpsRowAndDivisionEntryOfTheArmyOrderSelectsItsOwnUnits()
	{
		// In the custom camp the first corps' three brigades go one into each of three divisions, and a second corps holds two
		// divisions, each with a new battery. Each new division is made from its corps' row, shown anew from the other corps'
		// row (a brigade's drop leaves the rows as they were).
		CampTests.ToOwnBattleCamp("OnCustomClick");
		UI.Camp2D.Army.RootController army = Camp2DUIController.instance.pages.army;
		UI.Camp2D.Army.CorpsContent.RootController content = army.corpsContent;
		void NewDivision(CorpsController corps, CorpsController other)
		{
			Scenes.Click(CampTests.CorpsRow(other));
			Scenes.Click(CampTests.CorpsRow(corps));
			Scenes.Click(content.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>().Last());
			Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		}
		void MoveLastBrigade(int division)
		{
			var divisions = content.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionElement>();
			CampTests.Drop(divisions[0].GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Last(), divisions[division]);
		}
		CorpsController first = ArmyOrderController.instance.PlayerCorps.Single();
		Scenes.Click(army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>());
		Scenes.Click(Scenes.Field<Button>(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.CreatePanel>(), "createButton"));
		CorpsController second = ArmyOrderController.instance.PlayerCorps[1];
		for (int i = 1; i < 3; i++)
		{
			NewDivision(first, second);
			MoveLastBrigade(i);
		}
		NewDivision(second, first);
		CampTests.NewBrigade("OnArtilleryClick", "SmoothboreGun");
		CampTests.NewBrigade("OnArtilleryClick", "SmoothboreGun");
		NewDivision(second, first);
		MoveLastBrigade(1);
		Assert.Equal(new[] { 3, 2 }, new[] { first, second }.Select(corps => corps.divisions.Count(division => division.units.Count == 1)));
		Scenes.Click(Camp2DUIController.instance.staticContent.battleStartPanel);
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		UnitModel[] units = CampaignCourseTests.Deploy();
		var rows = BattleUIController.instance.pages.general.armyOrder.GetComponentsInChildren<UI.Battle.General.ArmyOrder.CorpsElement>();
		var headers = rows.Select(row => row.GetComponentInChildren<UI.Battle.General.ArmyOrder.CorpsHeader>()).ToArray();
		var entries = rows.Select(row => row.GetComponentsInChildren<UI.Battle.General.ArmyOrder.DivisionElement>()).ToArray();
		Assert.Equal(new[] { first, second }, headers.Select(header => header.Corps));
		Assert.Equal(new[] { 3, 2 }, entries.Select(row => row.Length));
		// The middle division under the AI shows its marker; each entry's number and marker lie within it, off the others.
		Scenes.Click(entries[0][1]);
		ChooseAi(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.aiButton.attackButton);
		Assert.True(entries[0][1].aiMarker.gameObject.activeInHierarchy);
		bool Within(Component part, Component whole)
		{
			Rect inner = Spot(part), outer = Spot(whole);
			return inner.xMin >= outer.xMin && inner.xMax <= outer.xMax && inner.yMin >= outer.yMin && inner.yMax <= outer.yMax;
		}
		Assert.All(entries.SelectMany(row => row), entry => Assert.True(Within(entry.numberText, entry) && Within(entry.aiMarker, entry)));
		void Selects(Vector3 point, System.Func<UnitModel, bool> own)
		{
			Scenes.Click(point);
			Assert.Equal(units.Where(own).OrderBy(unit => unit.id), GameInputController.instance.selectedUnits.OrderBy(unit => unit.id));
		}
		for (int i = 0; i < rows.Length; i++)
		{
			CorpsController corps = headers[i].Corps;
			Selects(Scenes.Point(headers[i]), unit => unit.id == corps.id || corps.divisions.Contains(unit.Division));
			foreach (UI.Battle.General.ArmyOrder.DivisionElement entry in entries[i])
			{
				foreach (float x in new[] { 0.05f, 0.5f, 0.95f })
				{
					Selects(Scenes.Point(entry, x), unit => unit.Division == entry.Division);
				}
			}
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
