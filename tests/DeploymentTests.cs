using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Deployment before an own battle, and orders to the units of a historical battle, given with the mouse,
/// the buttons and the keys.</summary>
public class DeploymentTests : EngineTest
{
	/// <summary>Boots, picks the second historical battle as the North, starts it from the deploy page.</summary>
	static void StartBattle()
	{
		BattleRunTests.StartShiloh();
		Frames(10);
	}

	static BaseHud Hud(string strID)
	{
		return Object.FindObjectsOfType<BaseHud>().First(hud => hud.Unit.strID == strID);
	}

	static UI.Battle.General.Deployment.UnitsList.BrigadeElement[] Waiting(UI.Battle.General.Deployment.RootController deployment)
	{
		return deployment.unitsList.GetComponentsInChildren<UI.Battle.General.Deployment.UnitsList.BrigadeElement>();
	}

	[Fact]
	public void OrdersGivenWithTheMouseButtonsAndKeysShowInTheUnitsStateAndPlace()
	{
		StartBattle();
		GameInputController input = GameInputController.instance;
		UnitModel infantry = Hud("NorthFirstDivision").Unit, cavalry = Hud("NorthFirstCavalry").Unit, enemy = Hud("SouthFirstDivision").Unit;
		Scenes.Click(Hud("NorthFirstDivision"));
		Assert.Equal(new[] { infantry }, input.selectedUnits);
		CampaignStartTests.Press(UserControlsController.currentConfig.movementMode);
		Assert.Equal(EMovementMode.Run, infantry.movementMode);

		float enemyHp = enemy.hp;
		Scenes.Click(Hud("SouthFirstDivision").transform.position, 1);
		Assert.Contains(infantry.actions, action => action is GOAP.Action.RangeAttack);
		Frames(100);
		Assert.True(enemy.hp < enemyHp);

		Vector3 before = infantry.Position;
		Scenes.Click(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.fallbackButton);
		Frames(100);
		Assert.True(infantry.flags[(int)EUnitState.Fallback]);
		Assert.NotEqual(before, infantry.Position);

		// A Ctrl-click adds to the selection and starts a selection rectangle, which the UI library's stage ends on the mouse's release.
		Input.SetKey(KeyCode.LeftControl, true);
		Scenes.Click(Hud("NorthFirstCavalry"));
		Input.SetKey(KeyCode.LeftControl, false);
		Assert.Equal(new[] { infantry, cavalry }, input.selectedUnits);
		var ground = new Vector3(-50, 0, -60);
		float infantryFrom = Vector3.Distance(infantry.Position, ground), cavalryFrom = Vector3.Distance(cavalry.Position, ground);
		Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(ground), 1);
		// On its way the cavalry halts to aim and fire a volley at the Confederate cavalry.
		Frames(200);
		Assert.True(Vector3.Distance(infantry.Position, ground) < infantryFrom - 1f);
		Assert.True(Vector3.Distance(cavalry.Position, ground) < cavalryFrom - 1f);

		CampaignStartTests.Press(UserControlsController.currentConfig.holdFire);
		Assert.All(input.selectedUnits, unit => Assert.True(unit.flags[(int)EUnitState.HoldingFire]));
		CampaignStartTests.Press(UserControlsController.currentConfig.holdFire);
		Assert.All(input.selectedUnits, unit => Assert.False(unit.flags[(int)EUnitState.HoldingFire]));

		// A line drawn with the right button forms the two up along it, side by side.
		Vector3 from = RuntimeVars.sceneCamera.WorldToScreenPoint(new Vector3(-100, 0, -40)), to = RuntimeVars.sceneCamera.WorldToScreenPoint(new Vector3(60, 0, -40));
		float infantryX = infantry.Position.x, cavalryX = cavalry.Position.x, infantryZ = infantry.Position.z, cavalryZ = cavalry.Position.z;
		Input.SetMousePosition(from);
		Frames(1);
		Input.SetMouseButton(1, true);
		for (int i = 1; i <= 10; i++)
		{
			Input.SetMousePosition(Vector3.Lerp(from, to, i / 10f));
			Frames(1);
		}
		Input.SetMouseButton(1, false);
		Frames(100);
		Assert.True(Mathf.Abs(infantry.Position.z + 40) < Mathf.Abs(infantryZ + 40) - 1f);
		Assert.True(Mathf.Abs(cavalry.Position.z + 40) < Mathf.Abs(cavalryZ + 40) - 1f);
		// Each heads for its own end of the line.
		Assert.True((infantry.Position.x - infantryX) * (cavalry.Position.x - cavalryX) < 0f);

		// The mount key dismounts the cavalry: after the dismount time it fights on foot as skirmishers.
		Scenes.Click(Hud("NorthFirstCavalry"));
		Assert.Equal(new[] { cavalry }, input.selectedUnits);
		CampaignStartTests.Press(UserControlsController.currentConfig.mountDismount);
		Assert.True(cavalry.flags[(int)EUnitState.Dismounting]);
		Assert.Equal(EUnitKind.Cavalry, cavalry.kind);
		Frames(400);
		Assert.True(cavalry.flags[(int)EUnitState.Dismounted]);
		Assert.Equal(EUnitKind.Skirmish, cavalry.kind);

		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TwoCorpsGoIntoTheSlotsAndTheirUnitsArePlacedOnlyInsideTheirAreasBeforeTheBattleStarts()
	{
		// In the own battle's custom camp the army page forms a second corps with a division, gives it the battery and a new cavalry brigade,
		// which goes into the corps' second division.
		CampTests.ToOwnBattleCamp("OnCustomClick");
		UI.Camp2D.Army.RootController army = Camp2DUIController.instance.pages.army;
		CorpsController first = ArmyOrderController.instance.PlayerCorps.Single();
		Scenes.Click(army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>());
		Scenes.Click(Scenes.Field<Button>(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.CreatePanel>(), "createButton"));
		CorpsController second = ArmyOrderController.instance.PlayerCorps[1];
		Scenes.Click(CampTests.CorpsRow(second));
		Scenes.Click(army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>());
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		Scenes.Click(CampTests.CorpsRow(first));
		CampTests.Drop(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(b => b.Brigade.strID == "NorthBattery"), CampTests.CorpsRow(second));
		Scenes.Click(CampTests.CorpsRow(second));
		CampTests.NewBrigade("OnCavalryClick", "Carbine");
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>().Last());
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		Scenes.Click(CampTests.CorpsRow(first));
		Scenes.Click(CampTests.CorpsRow(second));
		var divisions = army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.DivisionElement>();
		CampTests.Drop(divisions[0].GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Last(), divisions[1]);
		Assert.Equal(2, second.divisions.Count(division => division.units.Count == 1));
		Scenes.Click(Camp2DUIController.instance.staticContent.battleStartPanel);
		Scenes.WaitForLoad(() => BattleUIController.instance != null);

		UI.Battle.Deploy.RootController deploy = BattleUIController.instance.pages.deploy;
		var slots = deploy.mapPanel.GetComponentsInChildren<UI.Battle.Deploy.MapPanel.SlotElement>();
		var corps = deploy.corpsPanel.GetComponentsInChildren<UI.Battle.Deploy.CorpsPanel.CorpsElement>();
		Button start = Scenes.Field<Button>(deploy, "startButton");
		Assert.Equal(2, slots.Length);
		Assert.Equal(new[] { first, second }, corps.Select(element => element.Corps));
		Assert.Equal("1st Corps", Scenes.Field<Text>(corps[0], "corpsName").text);
		// While a corps waits outside the slots, Start refuses.
		Scenes.Click(corps[0]);
		Scenes.Click(slots[0]);
		Scenes.Click(start);
		Assert.Equal(BattleUIController.EPage.Deploy, BattleUIController.instance.CurrentPage);
		Scenes.Click(corps[1]);
		Scenes.Click(slots[1]);
		Assert.Equal(new[] { first, second }, BattleLogic.instance.missionManager.playerCorps.Take(2));
		Scenes.Click(start);
		Frames(30);

		UI.Battle.General.RootController general = BattleUIController.instance.pages.general;
		UI.Battle.General.Deployment.RootController deployment = general.deployment;
		Assert.Equal(UI.Battle.General.RootController.EMode.Deployment, general.Mode);
		// The first corps stands placed whole in its area: its army order entry hides.
		var corpsEntry = deployment.armyOrder.GetComponentsInChildren<UI.Battle.General.Deployment.ArmyOrder.CorpsElement>(true).Single(entry => entry.Corps != null);
		Assert.Same(first, corpsEntry.Corps);
		Assert.False(corpsEntry.gameObject.activeSelf);
		UnitModel[] firstUnits = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).Where(unit => unit.CorpsId == first.id).ToArray();
		Assert.Equal(3, firstUnits.Length);
		Assert.All(firstUnits, unit => Assert.False(unit.Locked));
		// A click inside the second corps' area selects it: the army order shows that corps, its general, battery, cavalry
		// and supply stand placed whole, each on a row of its own behind the one before.
		Transform area = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<ManualSpawnArea>().Single(a => a.corpsIndex == 1).transform;
		Vector3 inside = area.position + new Vector3(70, 0, -30);
		Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(inside));
		Assert.Same(area, deployment.SelectedArea.Area.transform);
		Assert.Same(second, corpsEntry.Corps);
		Assert.False(corpsEntry.gameObject.activeSelf);
		Assert.All(firstUnits, unit => Assert.True(unit.Locked));
		Assert.Empty(Waiting(deployment));
		UnitModel[] secondUnits = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).Where(unit => unit.CorpsId == second.id).OrderByDescending(unit => unit.Position.z).ToArray();
		Assert.Equal(new[] { EUnitKind.General, EUnitKind.Artillery, EUnitKind.Cavalry, EUnitKind.Supply }, secondUnits.Select(unit => unit.kind));
		Assert.Equal(secondUnits.Length, secondUnits.Select(unit => unit.Position.z).Distinct().Count());
		// Right clicks take the battery and the cavalry back to the list (a marker's last update before it goes throws, as the
		// game does); the army order's entry of each one's division, clicked near either end, narrows the list to it.
		Assert.DoesNotContain("Exception", log.ToString());
		string cavalry = secondUnits.Single(unit => unit.kind == EUnitKind.Cavalry).strID;
		Scenes.Click(Hud("NorthBattery").transform.position, 1);
		Scenes.Click(Hud(cavalry).transform.position, 1);
		int removed = log.ToString().Length;
		Assert.True(corpsEntry.gameObject.activeSelf);
		Assert.Equal(new[] { EUnitKind.Cavalry, EUnitKind.Artillery }, Waiting(deployment).Select(element => element.Unit.kind).OrderBy(kind => kind));
		var entries = corpsEntry.GetComponentsInChildren<UI.Battle.General.Deployment.ArmyOrder.DivisionElement>();
		Assert.Equal(second.divisions.Where(division => division.units.Count == 1), entries.Select(entry => entry.Division));
		foreach (var entry in entries)
		{
			foreach (float x in new[] { 0.05f, 0.95f })
			{
				Scenes.Click(Scenes.Point(entry, x));
				Assert.Same(entry, deployment.armyOrder.SelectedElement);
				Assert.Equal(entry.Division.units, Waiting(deployment).Select(element => element.Unit.ID));
			}
		}
		// A click between the areas places nothing; one inside places the battery there, and the cavalry behind it.
		int units = UnitManager.instance.unitsCount;
		foreach (var (entry, point) in entries.Zip(new[] { inside, inside + new Vector3(0, 0, -60) }))
		{
			Scenes.Click(entry);
			Scenes.Click(Waiting(deployment).Single());
			Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(Vector3.zero));
			Assert.Equal(units, UnitManager.instance.unitsCount);
			Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(point));
			Assert.Equal(units + 1, UnitManager.instance.unitsCount);
			UnitModel placed = UnitManager.instance.units[units++];
			Assert.Equal(entry.Division.units.Single(), placed.id);
			Assert.True(Vector2.Distance(new Vector2(point.x, point.z), placed.PositionV2) < 3f);
		}
		// No one is left to place: the corps' entry hides, its divisions' with it.
		Assert.False(corpsEntry.gameObject.activeSelf);
		Assert.All(entries, entry => Assert.False(entry.gameObject.activeInHierarchy));
		Assert.Empty(Waiting(deployment));

		Scenes.Click(general.startBattleButton);
		Frames(30);
		Assert.Equal(UI.Battle.General.RootController.EMode.Battle, general.Mode);
		Assert.All(UnitManager.instance.units.Take(UnitManager.instance.unitsCount), unit => Assert.False(unit.Locked));
		// Every brigade of both corps is on the field with its men.
		Assert.All(first.divisions.Concat(second.divisions).SelectMany(division => division.units), id => Assert.Equal(PlayerController.instance.GetBrigade(id).IntHP, UnitManager.instance.GetUnit(id).IntHP));
		Assert.DoesNotContain("Exception", log.ToString().Substring(removed));
	}

	[Fact]
	public void TwoInfantryBrigadesTakenBackFromTheFieldWaitAsOneDivisionEntryAndArePlacedAsTheirDivision()
	{
		// In the own battle the scenario's corps, put into the first slot, stands placed whole; right clicks take its two infantry
		// brigades back to the list.
		CampTests.ToOwnBattleCamp();
		Scenes.Click(Camp2DUIController.instance.staticContent.battleStartPanel);
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		UI.Battle.Deploy.RootController deploy = BattleUIController.instance.pages.deploy;
		Scenes.Click(deploy.corpsPanel.GetComponentsInChildren<UI.Battle.Deploy.CorpsPanel.CorpsElement>().Single());
		Scenes.Click(deploy.mapPanel.GetComponentsInChildren<UI.Battle.Deploy.MapPanel.SlotElement>()[0]);
		Scenes.Click(Scenes.Field<Button>(deploy, "startButton"));
		Frames(30);
		UI.Battle.General.Deployment.RootController deployment = BattleUIController.instance.pages.general.deployment;
		Transform area = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<ManualSpawnArea>().Single(a => a.corpsIndex == 0).transform;
		Vector3 inside = RuntimeVars.sceneCamera.WorldToScreenPoint(area.position + new Vector3(70, 0, -30));
		Scenes.Click(inside);
		UnitModel[] brigades = BattleRunTests.Units().Where(unit => unit.side == ESide.North && unit.kind == EUnitKind.Infantry).ToArray();
		Assert.Equal(2, brigades.Length);
		float men = brigades.Sum(unit => unit.hp);
		foreach (UnitModel brigade in brigades)
		{
			Scenes.Click(RuntimeVars.sceneCamera.WorldToScreenPoint(brigade.Position), 1);
		}
		int removed = log.ToString().Length;
		// They wait as their division's entry, selected, and not as loose brigades.
		Assert.Empty(Waiting(deployment));
		var division = deployment.unitsList.GetComponentsInChildren<UI.Battle.General.Deployment.UnitsList.DivisionElement>().Single();
		Assert.Same(division.divisionUnit, deployment.unitsList.SelectedElement);
		Assert.Equal(brigades.Select(unit => unit.strID).OrderBy(id => id), ((DivisionModelInitData)division.divisionUnit.Unit).brigades.Select(brigade => brigade.strID).OrderBy(id => id));
		// A click inside the area places the division whole, with the men of both; the list then has no one left.
		Scenes.Click(inside);
		UnitModel placed = BattleRunTests.Units().Single(unit => unit.side == ESide.North && unit.kind == EUnitKind.Infantry);
		Assert.IsType<DivisionModel>(placed);
		Assert.Equal(men, placed.hp, 0.01f);
		Assert.False(deployment.unitsList.gameObject.activeSelf);

		Scenes.Click(BattleUIController.instance.pages.general.startBattleButton);
		Frames(30);
		Assert.DoesNotContain("Exception", log.ToString().Substring(removed));
	}
}
