/*
 * Drives the camp of an own battle through real clicks, key presses and mouse moves on its UI
 * components, then checks the player's gold, stock, recruits, officers, saves and army. Shared
 * helpers chain together: ToOwnBattleCamp boots into the camp, Open switches page, Row finds
 * exactly one row by a predicate, and NewCorps, NewDivision and NewBrigade build the army page in
 * that order. Each UI test ends by asserting that the test's log holds no exception. A second
 * class, CampRulesTests, checks the same rules directly on PlayerController and
 * CampaignController, built from ScriptableObject settings. It sets global Config and singletons
 * in its constructor and clears them in Dispose.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using EPage = Camp2DUIController.EPage;

/// <summary>The camp's pages through their own buttons and rows, in the camp of an own battle.</summary>
public class CampTests : EngineTest
{
	/// <summary>
	/// Both read the singleton on every use, so after a save is loaded they point at the new
	/// controllers rather than the ones from the boot.
	/// </summary>
	static Camp2DUIController Camp => Camp2DUIController.instance;
	static PlayerController Player => PlayerController.instance;

	/// <summary>From the main menu into an own battle's camp on the North side, its scenario's or (OnCustomClick) the custom one.</summary>
	internal static void ToOwnBattleCamp(string scenario = "OnScenarioClick")
	{
		// The scenario button sits on the custom-scenario page; the 120 frames give the camp time
		// to come up before any test clicks on it.
		CampaignStartTests.ChooseOwnBattle();
		Scenes.Click(CampaignStartTests.Menu.pages.chooseCustomScenario.transform.Find(scenario));
		Frames(120);
	}

	/// <summary>Clicks the page's header button.</summary>
	internal static void Open(EPage page)
	{
		// Header buttons are named after the EPage values. Single fails the test if no button, or
		// more than one, has that name.
		Scenes.Click(Camp.staticContent.GetComponentsInChildren<UI.Camp2D.StaticContent.PageHeaderButton>().Single(b => b.name == page.ToString()));
		Assert.Equal(page, Camp.CurrentPage);
	}

	static T Row<T>(Component list, System.Func<T, bool> match) where T : Component
	{
		// Single rather than First, so a predicate that matches no row or several rows fails
		// loudly instead of picking one.
		return list.GetComponentsInChildren<T>().Single(match);
	}

	[Fact]
	public void TheArmoryBuysTwoWeaponsSellsOneBackRefusesAPurchaseBeyondTheGoldAndABatteryTakesTheNewGun()
	{
		ToOwnBattleCamp();
		Open(EPage.Armory);
		UI.Camp2D.Armory.RootController armory = Camp.pages.armory;
		// Scenes.Field fetches the action panel's members by their field names, so renaming those
		// fields breaks these lookups.
		Slider count = Scenes.Field<Slider>(armory.actioPanel, "countSlider");
		Button trade = Scenes.Field<Button>(armory.actioPanel, "sellBuyButton");

		UI.Camp2D.Armory.ShopWeaponElement musket = Row<UI.Camp2D.Armory.ShopWeaponElement>(armory.shopPanel, e => e.Weapon.template.name == "SmoothboreMusket");
		WeaponTemplate smoothbore = musket.Weapon.template;
		int inShop = Player.GetShopCount(smoothbore);
		Scenes.Click(musket);
		// The count is set on the slider directly rather than dragged; the panel reads the
		// slider's value when trading.
		count.value = 30;
		Scenes.Click(trade);
		// The camp starts with 1000 gold, and 30 muskets at 10 each leave 700; the shop loses the
		// same 30.
		Assert.Equal(1000 - 30 * 10, Player.Gold);
		Assert.Equal(inShop - 30, Player.GetShopCount(smoothbore));
		Scenes.Click(armory.artilleryButton);
		Scenes.Click(Row<UI.Camp2D.Armory.ShopWeaponElement>(armory.shopPanel, e => e.Weapon.template.name == "RifledGun"));
		// The count by + and −: three rifled guns at 300 cost more than the 700 left, and the cost shows in the disabled colour.
		Text cost = Scenes.Field<Text>(armory.actioPanel, "costText");
		Button inc = Scenes.Field<Button>(armory.actioPanel, "incButton");
		// Four incs and one dec exercise both buttons and leave 3. Three guns at 300 come to 900,
		// more than the 700 left, so trading is disabled and the click after it changes nothing.
		for (int i = 0; i < 4; i++)
		{
			Scenes.Click(inc);
		}
		Scenes.Click(Scenes.Field<Button>(armory.actioPanel, "decButton"));
		Assert.Equal(3, count.value);
		Assert.Equal(("3", "900"), (Scenes.Field<Text>(armory.actioPanel, "countText").text, cost.text));
		Assert.False(trade.interactable);
		Assert.Equal(Scenes.Field<Color>(armory.actioPanel, "disabledTextColor"), cost.color);
		Scenes.Click(trade);
		Assert.Equal(700, Player.Gold);
		// One more dec leaves 2 guns for 600, within the 700: trade turns on again and the cost
		// goes back to the normal colour at full alpha. Buying leaves 100.
		Scenes.Click(Scenes.Field<Button>(armory.actioPanel, "decButton"));
		Assert.True(trade.interactable);
		Assert.Equal(Scenes.Field<Color>(armory.actioPanel, "normalTextColor"), cost.color);
		Assert.NotEqual(Scenes.Field<Color>(armory.actioPanel, "disabledTextColor"), cost.color);
		Assert.Equal(1f, cost.color.a);
		Scenes.Click(trade);
		Assert.Equal(100, Player.Gold);

		Scenes.Click(armory.infantryButton);
		Scenes.Click(Row<UI.Camp2D.Armory.StockWeaponElement>(armory.armoryPanel, e => e.Weapon.template.name == "SmoothboreMusket"));
		count.value = 30;
		Scenes.Click(trade);
		// Sold back at half the price, into the shop.
		Assert.Equal(100 + 30 * 5, Player.Gold);
		Assert.Equal(inShop, Player.GetShopCount(smoothbore));
		// The stock is at 2000 again after 30 came in and 30 went out.
		Assert.Equal(2000, Row<UI.Camp2D.Armory.StockWeaponElement>(armory.armoryPanel, e => e.Weapon.template.name == "SmoothboreMusket").Weapon.stockCount);

		// The battery's stats page: its gun for the one in the armory.
		Open(EPage.Army);
		// The battery takes the rifled guns through its weapon page. Applying moves both bought
		// guns out of the stock, leaving 0, and costs no gold, so 250 remains.
		BrigadeModelInitData battery = Player.GetBrigade("NorthBattery");
		Scenes.Click(Camp.pages.army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(e => e.Brigade == battery));
		Scenes.Click(Camp.pages.army.brigadeInfo.statsState.weaponPanel);
		UI.Camp2D.Army.BrigadeInfo.WeaponState.RootController weapons = Camp.pages.army.brigadeInfo.weaponState;
		Scenes.Click(Row<UI.Camp2D.Army.BrigadeInfo.WeaponState.StockWeaponElement>(weapons, e => e.Weapon.name == "RifledGun"));
		Scenes.Click(Scenes.Field<Button>(weapons, "applyButton"));
		Assert.Equal("RifledGun", battery.weaponTemplate.name);
		Assert.Equal(0, Player.GetStockCount(battery.weaponTemplate));
		Assert.Equal(250, Player.Gold);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	/// <summary>Moves the mouse onto the part (its middle, or the fraction of its width given) over two frames and rests it there for two seconds.</summary>
	internal static void Rest(Component part, float x = 0.5f)
	{
		// The mouse starts one pixel to the left and then moves onto the point, so the UI sees the
		// pointer arrive at the part rather than start on it.
		Vector3 point = Scenes.Point(part, x);
		Input.SetMousePosition(point + Vector3.left);
		Frames(1);
		Input.SetMousePosition(point);
		// These 120 frames are the two-second rest of the summary; hints that wait for the mouse
		// to settle show within it.
		Frames(120);
	}

	/// <summary>Rests the mouse on the part: the hint given (the camp's text hint by default) shows; its text.</summary>
	internal static string Hint(Component part, Component hint = null)
	{
		Rest(part);
		// Without a given hint the camp's shared text hint is checked. Its description text is
		// read through the private field.
		hint = hint ?? Camp.mouseHint.textHint;
		Assert.True(hint.gameObject.activeInHierarchy);
		return Scenes.Field<Text>(hint, "description").text;
	}

	[Fact]
	public void ACampLeftOpenForAMinuteWithEachPageShownAndTheMouseOnItsHintedRowsLogsNoException()
	{
		ToOwnBattleCamp();
		// Each page changes the camp's sounds two seconds after it opens. The armory's rows and the new corps row
		// show their hints.
		Open(EPage.Armory);
		var shop = Row<UI.Camp2D.Armory.ShopWeaponElement>(Camp.pages.armory.shopPanel, e => e.Weapon.template.name == "RifledMusket");
		// A weapon row's hint must be exactly the text its template prepares, for both shop and
		// stock rows.
		Assert.Equal(shop.Weapon.template.PrepareHint(), Hint(shop));
		var stock = Row<UI.Camp2D.Armory.StockWeaponElement>(Camp.pages.armory.armoryPanel, e => e.Weapon.template.name == "SmoothboreMusket");
		Assert.Equal(stock.Weapon.template.PrepareHint(), Hint(stock));
		// Each page stays open for 150 frames, past the two seconds after which it changes the
		// camp's sounds.
		foreach (EPage page in new[] { EPage.Barracks, EPage.Career, EPage.Army })
		{
			Open(page);
			Frames(150);
		}
		Assert.Equal(I2.Loc.ScriptLocalization.Get("Camp/Army/CorpsList/NewElementHint"), Hint(Camp.pages.army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>()));
		// 120 steps of 0.5 each run 60 seconds of game time with the armory's rows and the army
		// page shown.
		for (int i = 0; i < 120; i++)
		{
			FrameLoop.Step(0.5f);
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}

	/// <summary>From the main menu into an own battle's camp, opens the camp menu with Escape and its save page: the save list
	/// and its new save's name field.</summary>
	static UI.Shared.SaveGame.RootController SavePage(out InputField name)
	{
		ToOwnBattleCamp();
		// Escape opens the camp menu, which starts in its normal state; the save button there
		// switches it to the save state.
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(Camp.menu.normalState.transform.Find("OnSaveClick"));
		var save = Camp.menu.saveState.GetComponentInChildren<UI.Shared.SaveGame.RootController>();
		// The name field sits inside the save list's private newElement, so it is reached in two
		// field lookups.
		name = Scenes.Field<InputField>(Scenes.Field<UI.Shared.SaveGame.NewElement>(save, "newElement"), "nameInput");
		return save;
	}

	[Fact]
	public void TheCampMenuRefusesAnEmptySaveNameOpensTheOptionsSavesAndLoadsTheSaveBack()
	{
		UI.Shared.SaveGame.RootController save = SavePage(out InputField name);
		UI.Camp2D.Menu.RootController menu = Camp.menu;
		Transform normal = menu.normalState.transform;
		// A new save is offered the camp's default name; once it is cleared, Save is disabled and
		// clicking it writes no save folder.
		Assert.Equal("North camp", name.text);
		name.text = "";
		Assert.False(save.saveButton.interactable);
		Scenes.Click(save.saveButton);
		Assert.False(Directory.Exists(RuntimeVars.savedGameFolder));

		// Escape leaves the save list for the menu's buttons, Escape the menu; Escape opens it again, and the options.
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.Equal(UI.Camp2D.Menu.RootController.EState.Normal, menu.State);
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.False(menu.gameObject.activeSelf);
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(normal.Find("OnOptionsClick"));
		Assert.True(menu.optionsState.GetComponentInChildren<UI.Shared.Options.RootController>().gameObject.activeInHierarchy);
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.Equal(UI.Camp2D.Menu.RootController.EState.Normal, menu.State);
		Scenes.Click(normal.Find("OnBackClick"));
		Assert.False(menu.gameObject.activeSelf);

		// A brigade and the corps renamed from their headers keep their names through a save.
		BrigadeModelInitData brigade = Player.GetBrigade("NorthBrigade1");
		Scenes.Click(BrigadeRow(brigade));
		// Both names are changed before the save, so the load at the end proves that the save
		// carries them.
		Rename(Scenes.Field<Button>(Camp.pages.army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.Header>(), "renameButton"), "Iron Brigade");
		Scenes.Click(CorpsRow(ArmyOrderController.instance.PlayerCorps.Single()));
		Rename(Scenes.Field<Button>(Camp.pages.army.corpsInfo.header, "renameButton"), "Army of the Potomac");

		// A save under a name, loaded back from the menu's load list: Load refuses until the row is picked.
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(normal.Find("OnSaveClick"));
		// The name is set directly here; the next test types it through BugReporterTests.Type to
		// cover focus as well.
		name.text = "Before Bull Run";
		Scenes.Click(save.saveButton);
		Frames(120);
		Scenes.Click(normal.Find("OnLoadClick"));
		var load = menu.loadState.GetComponentInChildren<UI.Shared.LoadGame.RootController>();
		// The load page's custom list is picked; the save made above must be its only row.
		Scenes.Click(Scenes.Field<Button>(load, "customButton"));
		Button loadButton = Scenes.Field<Button>(load, "loadButton");
		Scenes.Click(loadButton);
		// Load with no row picked opens no window.
		Assert.Null(Camp.windowsController.CurrentWindow);
		UI.Shared.LoadGame.SlotElement row = load.GetComponentsInChildren<UI.Shared.LoadGame.SlotElement>().Single();
		Assert.Equal("Before Bull Run", Scenes.Field<Text>(row, "slotNameText").text);
		Scenes.Click(row);
		Scenes.Click(loadButton);
		// The campaign's progress is lost on Ok.
		Camp2DUIController before = Camp;
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Ok"));
		Scenes.WaitForLoad(() => Camp != null && Camp != before);
		Assert.NotSame(before, Camp);
		Assert.Equal("North", CampaignController.instance.CampSettings.name);
		// The brigade is looked up by its ID because its name changed.
		Assert.Equal("Iron Brigade", Player.GetBrigade(brigade.ID).name);
		Assert.Equal("Army of the Potomac", ArmyOrderController.instance.PlayerCorps.Single().CorpsName);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheCampMenusSavePageShowsASaveAsARowOverwritesAPickedRowDeletesItOnOkAndGoesBackToTheMenusButtons()
	{
		UI.Shared.SaveGame.RootController save = SavePage(out InputField name);
		UI.Camp2D.Menu.RootController menu = Camp.menu;
		Transform normal = menu.normalState.transform;
		// Type clicks into the field and checks it has focus before setting the text, unlike
		// setting text directly.
		BugReporterTests.Type(name, "Before Bull Run");
		Scenes.Click(save.saveButton);
		// The saved notification leads back to the menu's buttons.
		Frames(120);
		Assert.True(menu.normalState.gameObject.activeInHierarchy);
		Scenes.Click(normal.Find("OnSaveClick"));
		// Saves are written under savedGameFolder followed by the start mode. The files listed now
		// are compared after the overwrite and after the cancelled delete.
		string folder = RuntimeVars.savedGameFolder + RuntimeVars.startMode;
		string[] files = Directory.GetFiles(folder);
		UI.Shared.SaveGame.SlotElement row = save.GetComponentsInChildren<UI.Shared.SaveGame.SlotElement>().Single();
		Assert.Equal("Before Bull Run", Scenes.Field<Text>(row, "slotNameText").text);

		// The picked row is overwritten on Ok: one file, not two.
		Scenes.Click(row);
		Scenes.Click(save.saveButton);
		// Saving over a picked row asks first, naming the save in the window's message.
		Assert.Contains("Before Bull Run", Scenes.Field<Text>(Camp.windowsController.CurrentWindow, "message").text);
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Ok"));
		Assert.True(Scenes.Field<UI.Shared.SaveGame.Notification>(save, "notification").gameObject.activeSelf);
		// Ok on the overwrite shows the saved notification and writes over the same file, so the
		// folder's list of files is unchanged.
		Assert.Equal(files, Directory.GetFiles(folder));
		Frames(120);
		Scenes.Click(normal.Find("OnSaveClick"));
		row = save.GetComponentsInChildren<UI.Shared.SaveGame.SlotElement>().Single();

		// Delete asks: Cancel keeps the save, Ok deletes it.
		Button delete = Scenes.Field<Button>(save, "deleteButton");
		// Delete stays disabled until a row is picked.
		Assert.False(delete.interactable);
		Scenes.Click(row);
		Scenes.Click(delete);
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Cancel"));
		Assert.Equal(files, Directory.GetFiles(folder));
		Scenes.Click(delete);
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Ok"));
		// Ok deletes both the file and its row.
		Assert.Empty(Directory.GetFiles(folder));
		Assert.Empty(save.GetComponentsInChildren<UI.Shared.SaveGame.SlotElement>());

		// Back returns to the menu's buttons, and so opens the menu again.
		Scenes.Click(save.transform.Find("OnBackClick"));
		Assert.True(menu.normalState.gameObject.activeInHierarchy);
		Assert.False(save.gameObject.activeInHierarchy);
		Scenes.Click(normal.Find("OnBackClick"));
		// After Back from the menu, Escape reopens it in its normal state, not on the save page it
		// last showed.
		CampaignStartTests.Press(KeyCode.Escape);
		Assert.True(menu.normalState.gameObject.activeInHierarchy);
		Assert.False(save.gameObject.activeInHierarchy);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	/// <summary>Clicks the header's rename button, types the name into the name field that it focuses and clicks away.</summary>
	static void Rename(Button rename, string name)
	{
		Scenes.Click(rename);
		// The name field is found under the rename button's parent, the header, and must have
		// focus right after the click.
		InputField field = rename.transform.parent.GetComponentInChildren<InputField>();
		Assert.True(field.isFocused);
		field.text = name;
		// A click at the screen's origin moves the focus off the field, which ends the edit with
		// the new name.
		Scenes.Click(Vector3.zero);
	}

	static UI.Camp2D.Army.CorpsContent.BrigadeElement BrigadeRow(BrigadeModelInitData brigade)
	{
		return Row<UI.Camp2D.Army.CorpsContent.BrigadeElement>(Camp.pages.army.corpsContent, e => e.Brigade == brigade);
	}

	[Fact]
	public void TheBarracksHireAndDismissOfficersAndRecruitsAndVeteransFillABrigade()
	{
		ToOwnBattleCamp();
		Open(EPage.Barracks);
		UI.Camp2D.Barracks.RootController barracks = Camp.pages.barracks;
		Button action = Scenes.Field<Button>(barracks.actioPanel, "sellBuyButton");
		// Single asserts the camp's academy holds exactly one officer to hire.
		GOAP.UnitOfficer cadet = Player.AcademyOfficers.Single();

		Scenes.Click(Row<UI.Camp2D.Barracks.AcademyOfficerElement>(barracks.academyPanel, e => e.Officer == cadet));
		Scenes.Click(action);
		// Hiring charges the buy price for the cadet's experience from the game settings and moves
		// the cadet from the academy to the reserve under the same id.
		Assert.Equal(1000 - Config.gameSettings.officer.GetBuyPrice(cadet.Experience), Player.Gold);
		Assert.Same(cadet, Player.GetReserveOfficer(cadet.id));
		Assert.Empty(Player.AcademyOfficers);

		Scenes.Click(Row<UI.Camp2D.Barracks.ReserveOfficerElement>(barracks.reservePanel, e => e.Officer == cadet));
		Scenes.Click(action);
		// Dismissing asks first: Cancel keeps the officer in the reserve, Ok removes them.
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Cancel"));
		Assert.Same(cadet, Player.GetReserveOfficer(cadet.id));
		Scenes.Click(action);
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Ok"));
		Assert.Null(Player.GetReserveOfficer(cadet.id));

		// Recruits, then veterans for gold, fill a brigade of the army page: the soldiers' slider clicked, then its inc button;
		// Apply charges the costs shown.
		Open(EPage.Army);
		BrigadeModelInitData brigade = Player.GetBrigade("NorthBrigade1");
		Scenes.Click(Camp.pages.army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(e => e.Brigade == brigade));
		UI.Camp2D.Army.BrigadeInfo.StatsState.RootController stats = Camp.pages.army.brigadeInfo.statsState;
		Slider soldiers = Scenes.Field<Slider>(stats.soldiersPanel, "soldiersSlider");
		Button apply = Scenes.Field<Button>(stats.upgradePanel, "applyButton");
		Text goldCost = Scenes.Field<Text>(stats.upgradePanel, "createCostGold"), recruitsCost = Scenes.Field<Text>(stats.upgradePanel, "createCostRecruits");
		foreach (string level in new[] { "rookieToggle", "veteranToggle" })
		{
			// Recruits, gold and HP are read again at the start of each pass, because the rookie
			// pass changes all three before the veteran pass.
			int recruits = Player.Recruits, gold = Player.Gold, hp = brigade.IntHP;
			Toggle toggle = Scenes.Field<Toggle>(stats.soldiersPanel, level);
			// The toggle is clicked only when off, since a click on one already on could turn it
			// off.
			if (!toggle.isOn)
			{
				Scenes.Click(toggle);
			}
			Assert.True(toggle.isOn);
			Scenes.Click(Scenes.Point(soldiers, 0.2f));
			// The click lands at 20% of the slider's width and the slider keeps whole values: with
			// a range of 0 to 50 that would be 10, and the inc button makes it 11.
			float value = Mathf.Round(Mathf.Lerp(soldiers.minValue, soldiers.maxValue, 0.2f));
			Assert.Equal(value, soldiers.value);
			Scenes.Click(Scenes.Field<Button>(stats.soldiersPanel, "incButton"));
			Assert.Equal(value + 1, soldiers.value);
			// The slider counts units of cannonRequiredStaff men each, and only the men above the
			// current HP are new. For example, 11 units of 20 over 200 men already there need 20
			// recruits.
			int men = (int)soldiers.value * brigade.weaponTemplate.cannonRequiredStaff - hp;
			Assert.Equal(men.ToString(), recruitsCost.text);
			int cost = int.Parse(goldCost.text);
			// Rookies cost recruits only; veterans also cost gold, so the shown gold cost is 0
			// exactly on the rookie pass.
			Assert.Equal(level == "veteranToggle", cost > 0);
			Scenes.Click(apply);
			Assert.Equal(hp + men, brigade.IntHP);
			Assert.Equal(recruits - men, Player.Recruits);
			Assert.Equal(gold - cost, Player.Gold);
		}
		// The veterans' choice, applied, is the page's choice at its next opening.
		Scenes.Click(Camp.pages.army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>());
		Scenes.Click(BrigadeRow(brigade));
		Assert.True(Scenes.Field<Toggle>(stats.soldiersPanel, "veteranToggle").isOn);
		Assert.False(Scenes.Field<Toggle>(stats.soldiersPanel, "rookieToggle").isOn);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	internal static UI.Camp2D.Army.CorpsList.CorpsElement CorpsRow(CorpsController corps)
	{
		// A corps row holds its corps only in the private field corps, so rows are matched through
		// Scenes.Field.
		return Row<UI.Camp2D.Army.CorpsList.CorpsElement>(Camp.pages.army.corpsList, e => Scenes.Field<CorpsController>(e, "corps") == corps);
	}

	/// <summary>Drags the row and drops it on the target.</summary>
	internal static void Drop(Component dragged, Component target)
	{
		// Only the target's drop handler runs, with pointerDrag naming the row; no begin-drag or
		// end-drag events are sent.
		ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { pointerDrag = dragged.gameObject }, ExecuteEvents.dropHandler);
	}

	static GOAP.UnitOfficer Officer(MonoBehaviour row)
	{
		// Officer rows come in several types, found by their type name, so Officer is read by
		// reflection.
		return (GOAP.UnitOfficer)row.GetType().GetProperty("Officer").GetValue(row);
	}

	/// <summary>Picks the reserve officer of that name in the officer list under the state: its Apply refuses until a row is picked.</summary>
	internal static void PickOfficer(Component state, string lastName)
	{
		var select = state.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
		Button pick = Scenes.Field<Button>(select, "applyButton");
		// Apply with no row picked leaves the panel open; the named reserve row is then picked and
		// Apply clicked again.
		Scenes.Click(pick);
		Assert.True(select.gameObject.activeInHierarchy);
		Scenes.Click(select.GetComponentsInChildren<MonoBehaviour>().Single(row => row.GetType().Name == "ReserveElement" && Officer(row).LastName == lastName));
		Scenes.Click(pick);
	}

	/// <summary>Creates a corps on the army page, the reserve officer of that name its commander picked through the officer panel.</summary>
	internal static CorpsController NewCorps(string commander)
	{
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Scenes.Click(army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>());
		Scenes.Click(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.OfficerPanel>());
		PickOfficer(army.corpsNew.officerState, commander);
		Scenes.Click(Scenes.Field<Button>(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.CreatePanel>(), "createButton"));
		// A new corps is appended, so the last of the player's corps is the one just created.
		return ArmyOrderController.instance.PlayerCorps.Last();
	}

	/// <summary>Adds a division to the corps on the army page, the reserve officer of that name picked through its officer panel.</summary>
	internal static void NewDivision(CorpsController corps, string officer)
	{
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Scenes.Click(CorpsRow(corps));
		// Clicking the corps' division header opens the new-division panel, whose officer panel
		// leads to the officer list.
		Scenes.Click(army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>());
		Scenes.Click(army.divisionNew.statsState.officerPanel);
		PickOfficer(army.divisionNew.officerState, officer);
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
	}

	/// <summary>Creates the smallest brigade of that kind (its kind button's name) in the shown corps' first division with the
	/// first new-brigade tile, its weapon picked from the list: the soldiers' slider takes a click anywhere along it, giving a
	/// whole count, and (with steps) its dec and inc buttons step it; the last click is at its left end.</summary>
	internal static void NewBrigade(string kind, string weapon, bool steps = false)
	{
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Scenes.Click(army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.NewBrigade.NormalState>());
		Scenes.Click(army.brigadeNew.GetComponentInChildren<UI.Camp2D.Army.BrigadeNew.KindState.RootController>().transform.Find(kind).GetComponent<Button>());
		UI.Camp2D.Army.BrigadeNew.StatsState.SoldiersPanel panel = army.brigadeNew.statsState.soldiersPanel;
		Slider soldiers = Scenes.Field<Slider>(panel, "soldiersSlider");
		// The clicks jump both ways along the slider, and each must give the rounded point between
		// the minimum and the maximum. At 0.4 on a range of 0 to 10 that is 4.
		foreach (float x in new[] { 0.9f, 0.5f, 0.1f, 0.4f })
		{
			Scenes.Click(Scenes.Point(soldiers, x));
			Assert.Equal(Mathf.Round(Mathf.Lerp(soldiers.minValue, soldiers.maxValue, x)), soldiers.value);
		}
		if (steps)
		{
			// Its dec and inc buttons step the count by one, and inc held for a second goes on stepping.
			float value = soldiers.value;
			Button inc = Scenes.Field<Button>(panel, "incButton");
			Scenes.Click(inc);
			Scenes.Click(inc);
			Scenes.Click(Scenes.Field<Button>(panel, "decButton"));
			// Two incs and a dec leave one above the starting value.
			Assert.Equal(value + 1, soldiers.value);
			Input.SetMousePosition(Scenes.Point(inc));
			Input.SetMouseButton(0, true);
			// Holding the button for 60 frames, the second of the summary, must step more than
			// twice past the clicks above.
			Frames(60);
			Input.SetMouseButton(0, false);
			Frames(1);
			Assert.True(soldiers.value > value + 3);
		}
		// The last click at the left end leaves the minimum, so the brigade created is always the
		// smallest of its kind.
		Scenes.Click(Scenes.Point(soldiers, 0f));
		Assert.Equal(soldiers.minValue, soldiers.value);
		Scenes.Click(army.brigadeNew.statsState.weaponPanel);
		UI.Camp2D.Army.BrigadeNew.WeaponState.RootController weapons = army.brigadeNew.weaponState;
		Scenes.Click(Row<UI.Camp2D.Army.BrigadeNew.WeaponState.StockWeaponElement>(weapons, e => e.Weapon.name == weapon));
		Scenes.Click(Scenes.Field<Button>(weapons, "applyButton"));
		Scenes.Click(Scenes.Field<Button>(army.brigadeNew.statsState.createPanel, "createButton"));
	}

	[Fact]
	public void TheArmyPageCreatesACorpsAddsADivisionAndABrigadeMovesAndDisbandsThem()
	{
		ToOwnBattleCamp();
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Assert.Equal(EPage.Army, Camp.CurrentPage);
		CorpsController first = ArmyOrderController.instance.PlayerCorps.Single();
		CorpsController second = NewCorps("Cutler");
		Assert.Equal("Cutler", second.Commander.Officer.LastName);

		// A brigade dropped on the new corps finds no division to take it.
		Scenes.Click(CorpsRow(first));
		var brigade = army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().First();
		uint moved = brigade.Brigade.ID;
		// The new corps has no division yet, so the drop shows a window; after Ok the brigade is
		// still in the first corps' first division.
		Drop(brigade, CorpsRow(second));
		Scenes.Click(Camp.windowsController.CurrentWindow.transform.Find("Ok"));
		Assert.Contains(moved, first.divisions[0].units);

		// Its officer the reserve's one colonel or above.
		NewDivision(second, "Reynolds");
		Assert.Equal("Reynolds", second.divisions.Single().officer.LastName);
		Scenes.Click(CorpsRow(first));
		Drop(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(b => b.Brigade.ID == moved), CorpsRow(second));
		// With a division in place, the same drop moves the brigade, and it becomes the division's
		// only unit.
		Assert.Equal(new[] { moved }, second.divisions[0].units);

		// The moved brigade gets the reserve's lieutenant colonel, then is disbanded: soldiers, weapons and officer go back.
		Scenes.Click(CorpsRow(second));
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single());
		Scenes.Click(army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.StatsState.OfficerPanel>());
		var reserve = army.brigadeInfo.officerState.GetComponentsInChildren<MonoBehaviour>().Single(row => row.GetType().Name == "ReserveElement");
		GOAP.UnitOfficer cadet = Officer(reserve);
		// The reserve row is clicked twice; afterwards the officer leads the brigade and has left
		// the reserve.
		Scenes.Click(reserve);
		Scenes.Click(reserve);
		BrigadeModelInitData brigadeData = Player.GetBrigade(moved);
		Assert.Same(cadet, brigadeData.Officer);
		Assert.Null(Player.GetReserveOfficer(cadet.id));
		int recruits = Player.Recruits;
		BaseUnitData pool = Player.RecruitsData;
		// The field name deleteButon is used as it stands in the header.
		Button dismiss = Scenes.Field<Button>(army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.Header>(), "deleteButon");
		var confirmation = army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.DismissConfirmation>(true);
		Scenes.Click(dismiss);
		Scenes.Click(confirmation.transform.Find("OnCancelClick"));
		Assert.False(confirmation.gameObject.activeSelf);
		// Cancel on the confirmation hides it and keeps the brigade in its division.
		Assert.Equal(new[] { moved }, second.divisions[0].units);
		Scenes.Click(dismiss);
		Scenes.Click(confirmation.transform.Find("OnOkClick"));
		// A frame lays the division out again without the brigade.
		Frames(1);
		Assert.Empty(second.divisions[0].units);
		// Disbanding returns the brigade's HP as recruits and its officer to the reserve.
		Assert.Equal(recruits + brigadeData.IntHP, Player.Recruits);
		// A start brigade's men are no greener than the recruits they join.
		Assert.True(Player.RecruitsData.morale >= pool.morale && Player.RecruitsData.efficiency >= pool.efficiency);
		Assert.Same(cadet, Player.GetReserveOfficer(cadet.id));

		// A new battery of two guns for the empty division, its rifled guns bought from the shop.
		recruits = Player.Recruits;
		int gold = Player.Gold;
		NewBrigade("OnArtilleryClick", "RifledGun", true);
		BrigadeModelInitData created = Player.GetBrigade(second.divisions[0].units.Single());
		Assert.Equal("RifledGun", created.weaponTemplate.name);
		// The smallest battery is two guns of 20 men: 40 recruits, and 2 × 300 gold for rifled
		// guns bought from the shop.
		Assert.Equal(40, created.IntHP);
		Assert.Equal(recruits - 40, Player.Recruits);
		Assert.Equal(gold - 2 * 300, Player.Gold);
		// The reserve's officer leads it.
		Assert.Same(cadet, created.Officer);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheBrigadesCancelsLeaveItsSoldiersWeaponAndOfficerAsTheyWere()
	{
		ToOwnBattleCamp();
		UI.Camp2D.Army.BrigadeInfo.RootController info = Camp.pages.army.brigadeInfo;
		BrigadeModelInitData brigade = Player.GetBrigade("NorthBrigade1");
		int hp = brigade.IntHP, recruits = Player.Recruits, gold = Player.Gold;
		WeaponTemplate weapon = brigade.weaponTemplate;
		GOAP.UnitOfficer officer = brigade.Officer;
		Scenes.Click(BrigadeRow(brigade));
		Button cancel = Scenes.Field<Button>(info.statsState.upgradePanel, "cancelButton");
		// Cancel stays hidden until something changes. A click halfway along the soldiers' slider
		// shows it, and Cancel restores the HP and hides it again.
		Assert.False(cancel.gameObject.activeSelf);
		Scenes.Click(Scenes.Point(Scenes.Field<Slider>(info.statsState.soldiersPanel, "soldiersSlider"), 0.5f));
		Assert.True(cancel.gameObject.activeSelf);
		Scenes.Click(cancel);
		Assert.Equal(hp, info.brigade.IntHP);
		Assert.False(cancel.gameObject.activeSelf);

		// A weapon and an officer picked, then Cancel: back to the stats.
		Scenes.Click(info.statsState.weaponPanel);
		// The first weapon row and the first academy officer are picked and then cancelled; each
		// cancel returns to the stats page, and the brigade, recruits and gold stay as they were.
		Scenes.Click(info.weaponState.GetComponentsInChildren<UI.Camp2D.Army.BrigadeInfo.WeaponState.StockWeaponElement>().First());
		Scenes.Click(info.weaponState.transform.Find("OnCancelClick"));
		Assert.True(info.statsState.gameObject.activeSelf);
		Scenes.Click(info.statsState.officerPanel);
		var select = info.officerState.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
		Scenes.Click(select.GetComponentsInChildren<MonoBehaviour>().First(row => row.GetType().Name == "AcademyElement"));
		Scenes.Click(select.transform.Find("OnCancelClick"));
		Assert.True(info.statsState.gameObject.activeSelf);
		Assert.Equal(hp, brigade.IntHP);
		Assert.Same(weapon, brigade.weaponTemplate);
		Assert.Same(officer, brigade.Officer);
		Assert.Equal(recruits, Player.Recruits);
		Assert.Equal(gold, Player.Gold);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheNewCorpsDivisionAndBrigadeCancelsCreateNothing()
	{
		ToOwnBattleCamp();
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		CorpsController corps = ArmyOrderController.instance.PlayerCorps.Single();
		int gold = Player.Gold, recruits = Player.Recruits;
		Scenes.Click(army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>());
		// The corps page's statsState is reached by field name as a plain Component, since only
		// its cancel button is used.
		Scenes.Click(Scenes.Field<Component>(army.corpsNew, "statsState").transform.Find("OnCancelClick"));
		Assert.False(army.corpsNew.gameObject.activeSelf);
		Assert.Single(ArmyOrderController.instance.PlayerCorps);
		Scenes.Click(CorpsRow(corps));
		// The last division header opens the new-division panel; cancelling it leaves one division
		// and the gold unchanged.
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>().Last());
		Scenes.Click(army.divisionNew.statsState.transform.Find("OnCancelClick"));
		Assert.False(army.divisionNew.gameObject.activeSelf);
		Assert.Single(corps.divisions);
		Assert.Equal(gold, Player.Gold);

		// A new division has room for a brigade: the new brigade's weapon list and stats each go back a step.
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>().Last());
		// This time the division is created, so the corps' second division is empty and has a
		// new-brigade tile.
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		Scenes.Click(army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.NewBrigade.NormalState>());
		var kind = army.brigadeNew.GetComponentInChildren<UI.Camp2D.Army.BrigadeNew.KindState.RootController>();
		Scenes.Click(kind.transform.Find("OnInfantryClick"));
		Scenes.Click(army.brigadeNew.statsState.weaponPanel);
		Scenes.Click(army.brigadeNew.weaponState.transform.Find("OnCancelClick"));
		Assert.True(army.brigadeNew.statsState.gameObject.activeSelf);
		Scenes.Click(army.brigadeNew.statsState.transform.Find("OnCancelClick"));
		Assert.True(kind.gameObject.activeSelf);
		// Going back from the weapon list and then from the stats page returns to the kind choice
		// and creates no brigade in that division.
		Assert.Empty(corps.divisions[1].units);
		Assert.Equal(recruits, Player.Recruits);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheCorpsSupplyTakesGoldUpToItsWagonsCapAndGivesItBack()
	{
		ToOwnBattleCamp();
		var supply = Camp.pages.army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.SupplyElement>();
		Text value = Scenes.Field<Text>(supply, "value");
		Assert.Equal("0", value.text);
		// The wagon holds 1000 at most, all the camp's gold: a second click finds neither room nor gold.
		Scenes.Click(supply.transform.Find("IncreaseMoney"));
		Scenes.Click(supply.transform.Find("IncreaseMoney"));
		Assert.Equal("1000", value.text);
		Assert.Equal(0, Player.Gold);
		Scenes.Click(supply.transform.Find("DecreaseMoney"));
		Scenes.Click(supply.transform.Find("DecreaseMoney"));
		Assert.Equal("0", value.text);
		Assert.Equal(1000, Player.Gold);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheLockedTileTheProgressBarsTheSkillsAndTheDifficultyShowTheirHints()
	{
		ToOwnBattleCamp();
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		// The division is full: its new brigade's tile is locked.
		Assert.Equal("Increase organization skill", Hint(army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.NewBrigade.LockedState>()));
		// The brigade has no officer: the adviser speaks of it, and his panel is closed. Its officer is picked from the reserve.
		BrigadeModelInitData brigade = Player.GetBrigade("NorthBrigade1");
		Scenes.Click(BrigadeRow(brigade));
		// The adviser's blocker comes up on its own after the brigade is picked, so the test runs
		// until it shows, with a limit of 20. Its button closes the advice so that later clicks
		// reach the page.
		RunUntil(() => AdviceManagerCamp.instance.blocker.activeSelf, 20);
		Scenes.Click(Camp.adviceElements.Single().GetComponentInChildren<Button>());
		Scenes.Click(army.brigadeInfo.statsState.officerPanel);
		var select = army.brigadeInfo.officerState.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
		Scenes.Click(select.GetComponentsInChildren<MonoBehaviour>().First(row => row.GetType().Name == "ReserveElement"));
		Scenes.Click(Scenes.Field<Button>(select, "applyButton"));
		// The progress hints are checked only after an officer leads the brigade, since the
		// officer's hint carries the officer's last name.
		Assert.StartsWith("<size=14>Experience to next level:", Hint(Scenes.Field<Image>(army.brigadeInfo.statsState.perkPanel, "starProgress")));
		Assert.Contains(brigade.Officer.LastName + "\n\nExperience to next rank", Hint(Scenes.Field<Image>(army.brigadeInfo.statsState.officerPanel, "officerProgress")));
		Assert.Equal("Difficulty: Brigadier General", Hint(Camp.staticContent.timePanel.difficultyLevel));

		Open(EPage.Career);
		var stats = Camp.pages.career.GetComponentInChildren<UI.Camp2D.Career.CommanderStats>();
		// Each of the seven skills shows its own hint; all start with the next level and no two
		// are alike.
		string[] hints = new[] { "politics", "economy", "medicine", "training", "organization", "logistics", "reconnaissance" }.Select(skill => Hint(Scenes.Field<UI.Camp2D.Career.StatElement>(stats, skill))).ToArray();
		Assert.All(hints, hint => Assert.StartsWith("Next level:", hint));
		Assert.Equal(7, hints.Distinct().Count());
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheCareerPageSpendsACareerPointOnASkillAndRefusesWithNoneLeft()
	{
		ToOwnBattleCamp();
		Open(EPage.Career);
		var stats = Camp.pages.career.GetComponentInChildren<UI.Camp2D.Career.CommanderStats>();
		Button increase = Scenes.Field<Button>(Scenes.Field<UI.Camp2D.Career.StatElement>(stats, "organization"), "incButton");
		Button apply = Scenes.Field<Button>(stats, "applyButton");
		// The commander's points are all spent.
		Assert.False(increase.interactable);
		Scenes.Click(increase);
		Assert.False(apply.interactable);

		// A battle's reward of one career point.
		Resources.Load<RewardItem.CommanderPoints>("RewardItem/CommanderPoints").Transfer(1);
		Open(EPage.Army);
		Open(EPage.Career);
		ArmyCapacity before = Player.ArmyCapacity;
		Scenes.Click(increase);
		Assert.False(increase.interactable);
		Scenes.Click(apply);
		Assert.Equal(1, Player.Commander.organization);
		// Applying one organization level raises the army's brigade capacity by 2 and uses up the
		// point.
		Assert.Equal(before.brigades + 2, Player.ArmyCapacity.brigades);
		Assert.False(apply.interactable);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheOwnBattlesStartButtonLeadsTheCampsCorpsIntoItsBattle()
	{
		ToOwnBattleCamp();
		// In an own battle the mode selector is hidden, and the start panel loads the battle's
		// scene with the North level data, its deploy page up and the camp's single corps.
		Assert.False(Camp.staticContent.modeSelector.gameObject.activeSelf);
		Scenes.Click(Camp.staticContent.battleStartPanel);
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		Assert.Equal("BullRun", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("BullRun_North", CampaignController.instance.CurrentBattle.battleSettings.levelDataName);
		Assert.True(BattleUIController.instance.pages.deploy.gameObject.activeInHierarchy);
		Assert.Equal("NorthGeneral", ArmyOrderController.instance.PlayerCorps.Single().strID);
		Assert.DoesNotContain("Exception", log.ToString());
	}
}

/// <summary>The camp's rules under the pages: a campaign started as LevelManager starts one, then the shop, career, officers, stages and rewards.</summary>
public class CampRulesTests : EngineTest
{
	/// <summary>
	/// xUnit builds a new instance for each test, so these templates and the settings below start
	/// fresh every time.
	/// </summary>
	readonly WeaponTemplate musket = Weapon("Musket", 15);
	readonly CampSettings camp = ScriptableObject.CreateInstance<CampSettings>();
	readonly MedalTemplate medal = ScriptableObject.CreateInstance<MedalTemplate>();

	static PlayerController Player => PlayerController.instance;

	public CampRulesTests()
	{
		// Minimal settings with two levels per skill: politics and economy give 10% a level.
		// Officer experience and cost tables run one entry per rank from the lowest rank.
		var settings = ScriptableObject.CreateInstance<GameSettings>();
		settings.commander.politicBonus = new[] { 10f, 10f };
		settings.commander.economyBonus = new[] { 10f, 10f };
		settings.commander.medicineBonus = settings.commander.trainingBonus = settings.commander.logisticsBonus = new[] { 5f, 5f };
		settings.commander.reconnaissanceBonus = new[] { 1, 1 };
		settings.commander.organizationBonus = new[] { new ArmyCapacity { divisions = 1, brigades = 2 }, new ArmyCapacity { corps = 1 } };
		settings.officer.rankExperience = new[] { 0f, 20f, 40f, 60f, 80f, 90f, 95f };
		settings.officer.cost = new[] { 100, 200, 300, 400, 500, 600, 700 };
		settings.difficulties = new[] { new GameSettings.DifficultySetting { difficulty = EDifficulty.Normal, goldModifier = 1.2f } };
		settings.rewardAdaptationSettings = new GameSettings.RewardAdaptationSettings { stagesToConsider = 2, resultCoeff = new float[8], compensationGold = AnimationCurve.Linear(0f, 1f, 1f, 1f) };
		// Config.gameSettings is global; it is replaced here and read by PlayerController and the
		// officer prices during the test.
		Config.gameSettings = settings;
		RuntimeVars.difficultyLevel = EDifficulty.Normal;
		RuntimeVars.playerSide = ESide.North;
		IDManager.Init(new IDManager.Data());
		// Clearing the instance lets PlayerController.Init make a new player for this test.
		PlayerController.instance = null;

		camp.gold = 100;
		camp.shopSettings = ScriptableObject.CreateInstance<ShopSettings>();
		// The camp holds a stock of 2 muskets; its shop count follows a 0 to 10 curve over the
		// campaign's progress.
		camp.shopSettings.weaponSettings.weapons = new[] { new ShopSettings.Weapon.WeaponRec { template = musket, stockCount = 2, shopCount = AnimationCurve.Linear(0f, 0f, 1f, 10f) } };
		camp.reserveOfficers = new OfficerTemplate[0];
		camp.academyOfficers = new[] { 1f };
		camp.offersTimeline = AnimationCurve.Linear(0.4f, 1f, 0.7f, 0f);
		medal.assetPath = "Medals/First";
	}

	/// <summary>
	/// The controllers are static singletons, so they are cleared before the next test builds its
	/// own.
	/// </summary>
	public override void Dispose()
	{
		Camp2DUIController.instance = null;
		CampaignController.instance = null;
		PlayerController.instance = null;
		base.Dispose();
	}

	static WeaponTemplate Weapon(string name, int price)
	{
		var weapon = ScriptableObject.CreateInstance<WeaponTemplate>();
		weapon.name = name;
		weapon.price = price;
		return weapon;
	}

	static OfficerTemplate Officer(string lastname, float experience)
	{
		var officer = ScriptableObject.CreateInstance<OfficerTemplate>();
		officer.firstname = "John";
		officer.lastname = lastname;
		officer.experience = experience;
		officer.assetPath = "Officers/" + lastname;
		// Officer templates get a portrait from a blank 4×4 texture.
		officer.portret = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		return officer;
	}

	static CampaignSettings.Stage Stage(int year, int month = 1, int day = 1)
	{
		// Every list of a stage is set to an empty array, so the code that walks them finds
		// nothing rather than null.
		return new CampaignSettings.Stage
		{
			mainBattle = new Campaign.BattleSettings(),
			secondaryBattles = new Campaign.BattleSettings[0],
			date = new InputDateTime { year = year, month = month, day = day },
			textDescription = "Stage",
			shopWeapons = new CampaignSettings.WeaponRec[0],
			academyOfficers = new OfficerTemplate[0],
			reward = new Campaign.StageReward(),
			reputationShopItems = new Campaign.ReputationShopItem[0]
		};
	}

	/// <summary>As LevelManager.StartCampaign: the campaign from its settings, then the player from the camp; stageIndex as a loaded game has it.</summary>
	CampaignController.Data StartCampaign(int stageIndex, PlayerController.CommanderData commander, params CampaignSettings.Stage[] stages)
	{
		var settings = ScriptableObject.CreateInstance<CampaignSettings>();
		settings.stages = stages;
		settings.campSettings = camp;
		settings.recruitsSettings = CampaignSettings.Recruits.Default;
		settings.gameRewardSettings = new CampaignSettings.GameRewardElement[0];
		// GetUninitializedObject creates the element without running any constructor; only cost
		// and medal are set.
		var medalReward = (CampaignSettings.MedalRewardElement)RuntimeHelpers.GetUninitializedObject(typeof(CampaignSettings.MedalRewardElement));
		medalReward.cost = 10;
		medalReward.medal = medal;
		settings.medalRewardSettings = new[] { medalReward };
		var data = new CampaignController.Data(settings);
		// The stage index is set before Init, as a loaded game has it, so stages before it count
		// as done.
		data.currentBattle.stageIndex = stageIndex;
		CampaignController.Init(data);
		var player = new PlayerController.Data(camp) { commander = commander };
		// The commander's points are set to the total the commander has already spent, so none are
		// left to spend.
		player.commanderPoints = commander.TotalPoints;
		PlayerController.Init(player);
		return data;
	}

	[Fact]
	public void TradesOfNoneOrBeyondTheStockAreRefusedAndChangeNothing()
	{
		StartCampaign(0, default, Stage(1863));
		Player.SetShopCount(musket, 10);

		// Buying none and selling 3 from a stock of 2 are both refused, and gold, shop and stock
		// stay as they were.
		Assert.False(Player.BuyWeapon(musket, 0));
		Assert.False(Player.SellWeapon(musket, 3));
		Assert.Equal(100, Player.Gold);
		Assert.Equal(10, Player.GetShopCount(musket));
		Assert.Equal(2, Player.GetStockCount(musket));

		// An unlimited stock takes no deltas and is never sold from.
		Player.SetStockCount(musket, PlayerController.InfinityCount);
		// Adding 5 to InfinityCount leaves it at InfinityCount, and selling from it is refused.
		Player.AddWeapon(musket, 0, 5);
		Assert.Equal(PlayerController.InfinityCount, Player.GetStockCount(musket));
		Assert.False(Player.SellWeapon(musket, 1));
		Assert.Equal(100, Player.Gold);
	}

	[Fact]
	public void EachStageRestocksTheShopFromTheCampCurveOrItsOwnListAndOffersEachAcademyOfficerOnce()
	{
		var rifle = Weapon("Rifle", 40);
		var grant = Officer("Grant", 10f);
		CampaignSettings.Stage first = Stage(1863, 7, 2), second = Stage(1865);
		first.academyOfficers = second.academyOfficers = new[] { grant, Officer("Lee", 50f) };
		second.overrideShopWeapons = true;
		var offer = (CampaignSettings.WeaponRec)RuntimeHelpers.GetUninitializedObject(typeof(CampaignSettings.WeaponRec));
		offer.template = rifle;
		offer.shopCount = 4;
		second.shopWeapons = new[] { offer };
		var data = StartCampaign(0, default, first, second);
		// A new camp has its stock from the settings and an empty shop until the stage opens.
		Assert.Equal(0, Player.GetShopCount(musket));
		Assert.Equal(2, Player.GetStockCount(musket));

		// Opening the stage restocks the shop and fills the academy.
		CampaignController.instance.UpdateStageData();
		// Halfway between 1861 and 1866 the 0..10 curve offers 5, and one Captain comes to the academy.
		Assert.Equal(5, Player.GetShopCount(musket));
		Assert.Single(Player.AcademyOfficers);
		Assert.Equal("Grant", Player.AcademyOfficers[0].LastName);

		// The data round trip through GetData and Init moves to the second stage, as a loaded game
		// would.
		var next = CampaignController.instance.GetData();
		next.currentBattle.stageIndex = 1;
		CampaignController.Init(next);
		// The captain offered at the first stage is not offered again, so no academy officer of
		// that rank is made.
		Assert.Null(CampaignController.instance.CreateAcademyOfficer(EOfficerRank.Captain));
		CampaignController.instance.UpdateStageData();
		// With overrideShopWeapons the stage's own list replaces the camp curve: no muskets, and
		// the 4 rifles listed.
		Assert.Equal(0, Player.GetShopCount(musket));
		Assert.Equal(4, Player.GetShopCount(rifle));
	}

	[Fact]
	public void OnlyTheRewardsOfStagesBehindRaiseTheArmysCapacity()
	{
		CampaignSettings.Stage done = Stage(1862), current = Stage(1863);
		done.reward.armyCapacity = new ArmyCapacity { brigades = 1 };
		current.reward.armyCapacity = new ArmyCapacity { brigades = 10 };
		StartCampaign(1, new PlayerController.CommanderData { politics = 1 }, done, current);
		// Only the done stage's reward of 1 is counted in the 4 brigades; the current stage's 10
		// is not.
		Assert.Equal(4, Player.ArmyCapacity.brigades);
	}

	[Fact]
	public void HiringPrefersTheBestFitReserveOfficerThenTheAcademysLeastExperienced()
	{
		StartCampaign(0, new PlayerController.CommanderData { economy = 1 }, Stage(1863));
		var veteran = new GOAP.UnitOfficer(Officer("Meade", 65f));
		var wounded = new GOAP.UnitOfficer(Officer("Hooker", 85f)) { wounded = true };
		Player.AddReserveOfficer(new GOAP.UnitOfficer(Officer("Burnside", 10f)));
		Player.AddReserveOfficer(veteran);
		Player.AddReserveOfficer(wounded);
		Player.AddReserveOfficer(new GOAP.UnitOfficer(Officer("Dead", 99f)) { dead = true });
		var cadet = new GOAP.UnitOfficer(Officer("Custer", 82f));
		Player.AddAcademyOfficer(new GOAP.UnitOfficer(Officer("Sheridan", 88f)));
		Player.AddAcademyOfficer(cadet);

		// The dead officer is not kept, so three of the four remain in the reserve.
		Assert.Equal(3, Player.ReserveOfficers.Count);
		// The officer at 65 experience best fits Major. The wounded officer is passed over until
		// healed, so the academy's less experienced cadet at 82 fills the higher rank instead of
		// the one at 88.
		Assert.Same(veteran, Player.GetOfficer(EOfficerRank.Major));
		Assert.Same(cadet, Player.GetOfficer(EOfficerRank.BrigadierGeneral));
		Player.HealOfficers();
		// After healing, the reserve officer is preferred over the academy's.
		Assert.Same(wounded, Player.GetOfficer(EOfficerRank.BrigadierGeneral));

		// A Captain halfway to Major costs halfway between 100 and 200, less 10%.
		Assert.Equal(135, Config.gameSettings.officer.GetBuyPrice(10f));
	}

	[Fact]
	public void BattleRewardsWaitingForTheCampAreTransferredOnce()
	{
		StartCampaign(0, new PlayerController.CommanderData { politics = 1 }, Stage(1863));
		var gold = ScriptableObject.CreateInstance<RewardItem.Gold>();
		var weapons = ScriptableObject.CreateInstance<RewardItem.Weapon>();
		weapons.weaponTemplate = musket;
		var waiting = CampaignController.instance.delayedReward;
		waiting.staticReward.Add(Reward(gold, 250));
		waiting.staticReward.Add(Reward(weapons, 3));
		waiting.capturedSoldiers = 400;
		waiting.medals.Add(medal);

		waiting.Transfer();
		// 250 x 1.2 (Normal) x 1.1 (politics) is 330, rounded up to the next hundred.
		Assert.Equal(100 + 400, Player.Gold);
		Assert.Equal(2 + 3, Player.GetStockCount(musket));
		Assert.Equal(400, Player.Recruits);
		Assert.True(Player.HasMedal(medal));
		Assert.True(waiting.IsEmpty);

		// The first transfer emptied the waiting reward, so a second one changes no gold, recruits
		// or medals.
		waiting.Transfer();
		Assert.Equal(500, Player.Gold);
		Assert.Equal(400, Player.Recruits);
		Assert.Single(Player.Medals);
	}

	[Fact]
	public void ThePostersProgressReportFollowsTheLastBattlesResult()
	{
		StartCampaign(0, new PlayerController.CommanderData(), Stage(1863));
		// The private campaign data is reached by field name. Its current battle is recorded as a
		// played main battle with empty stats, so the report follows only the result set below.
		var data = Scenes.Field<CampaignController.Data>(CampaignController.instance, "data");
		data.currentBattle.battleType = Campaign.EBattleType.Main;
		data.playedBattles.Add(data.currentBattle);
		var battle = data.stages[0].mainBattle;
		battle.stats = new Campaign.BattleStats(new System.Collections.Generic.List<BattleUnit>());

		battle.result = EBattleResult.Victory;
		Assert.Equal(ReportSettings.eReportType.PROGRESS_WIN, CampaignController.instance.PlayerEfficiency);
		battle.result = EBattleResult.Defeat;
		Assert.Equal(ReportSettings.eReportType.PROGRESS_LOST, CampaignController.instance.PlayerEfficiency);
	}

	static RewardSettings.BattleReward Reward(RewardItem.Base item, int count)
	{
		var reward = new RewardSettings.BattleReward { item = item };
		// count is a non-public field, so it is set by reflection on each new reward.
		typeof(RewardSettings.BattleReward).GetField("count", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reward, count);
		return reward;
	}
}
