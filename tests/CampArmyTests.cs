using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BrigadePerks = UI.Camp2D.Army.BrigadeInfo.StatsState;
using CorpsPerks = UI.Camp2D.Army.CorpsInfo.StatsState;
using Tiles = UI.Camp2D.Army.CorpsContent;

/// <summary>The army page's perks and the corps' stats page, in an own battle's camp and in a campaign's camp after Bull Run; the
/// corps' tiles and the officer rows, each taking its own click.</summary>
public class CampArmyTests : EngineTest
{
	static Camp2DUIController Camp => Camp2DUIController.instance;

	static Sprite Icon(Component slot)
	{
		return Scenes.Field<Image>(slot, "perkImg").overrideSprite;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ABrigadeAndTheCorpsTakeAPerkFromTheirGroupsAndTheCorpsPageShowsItsCommanderWhoseClickOpensHisOfficerState(bool campaign)
	{
		if (campaign)
		{
			CampaignCourseTests.NewCampaign();
			CampaignCourseTests.RetreatToTheEnd();
			CampaignCourseTests.TakeRewards();
		}
		else
		{
			CampTests.ToOwnBattleCamp();
		}
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		BrigadeModelInitData battery = PlayerController.instance.GetBrigade("NorthBattery");
		Scenes.Click(army.corpsContent.GetComponentsInChildren<UI.Camp2D.Army.CorpsContent.BrigadeElement>().Single(e => e.Brigade == battery));
		BrigadePerks.RootController stats = army.brigadeInfo.statsState;
		var slots = Scenes.Field<BrigadePerks.PerkElement[]>(stats.perkPanel, "elements");
		Assert.Same(battery.skills.Single().image, Icon(slots[0]));
		Assert.False(slots[1].gameObject.activeSelf);
		// Led by the reserve's lieutenant colonel, the battery rises to the second level: its next perk waits in the second group.
		Scenes.Click(stats.officerPanel);
		CampTests.PickOfficer(army.brigadeInfo.officerState, "Brooks");
		Assert.Equal(2, battery.level);
		Scenes.Click(slots[1]);
		BrigadePerks.SelectPerkWnd window = stats.selectPerkWnd;
		Assert.False(window.assignButton.interactable);
		Scenes.Click(window.groups[2].GetComponentInChildren<BrigadePerks.SelectPerkElement>());
		Assert.False(window.assignButton.interactable);
		BrigadePerks.SelectPerkElement perk = window.groups[1].GetComponentsInChildren<BrigadePerks.SelectPerkElement>()[1];
		Scenes.Click(perk);
		Scenes.Click(window.assignButton);
		Assert.Equal(new[] { battery.skills[0], perk.Perk }, battery.skills);
		Assert.Same(perk.Perk.image, Icon(slots[1]));

		// The corps' page: its commander with his one perk, and its totals. His click opens his officer state, where the
		// reserve's brigadier general takes the corps and chooses his first perk.
		CorpsController corps = ArmyOrderController.instance.PlayerCorps.Single();
		Scenes.Click(CampTests.CorpsRow(corps));
		CorpsPerks.RootController corpsStats = army.corpsInfo.statsState;
		var commander = corpsStats.GetComponentInChildren<CorpsPerks.OfficerPanel>();
		Assert.Equal(corps.Commander.officer.LastName.ToUpper(), Scenes.Field<Text>(commander, "officerName").text);
		var totals = corpsStats.GetComponentInChildren<CorpsPerks.StatsPanel>();
		Assert.Equal(corps.Soldiers.ToString(), totals.soldiersCount.text);
		Assert.Equal("3", totals.brigadesCount.text);
		var corpsSlots = Scenes.Field<CorpsPerks.PerkElement[]>(corpsStats.perkPanel, "elements");
		Assert.Same(corps.Commander.officer.corpsSkills.Single().image, Icon(corpsSlots[0]));
		Scenes.Click(commander);
		Assert.True(army.corpsInfo.officerState.gameObject.activeInHierarchy);
		CampTests.PickOfficer(army.corpsInfo.officerState, "Cutler");
		Assert.Contains("CUTLER", Scenes.Field<Text>(commander, "officerName").text);
		Scenes.Click(corpsSlots[0]);
		var groups = Scenes.Field<CorpsPerks.SelectPerkGroup[]>(corpsStats.selectPerkWnd, "groups");
		CorpsPerks.SelectPerkElement corpsPerk = groups[0].GetComponentsInChildren<CorpsPerks.SelectPerkElement>()[0];
		Scenes.Click(corpsPerk);
		Scenes.Click(Scenes.Field<Button>(corpsStats.selectPerkWnd, "assignButton"));
		Assert.Equal(new[] { corpsPerk.Perk }, corps.Commander.officer.corpsSkills);
		Assert.Same(corpsPerk.Perk.image, Icon(corpsSlots[0]));
		Assert.DoesNotContain("Exception", log.ToString().Substring(log.ToString().IndexOf("Camp2DUIController")));
	}

	[Fact]
	public void ADivisionOfSixBrigadesInTheCampaignsCampGivesItsTilesAndTheNextDivisionsHeaderEachItsOwnClicksAtTheirEdges()
	{
		// After Bull Run the commander's organization lets a division hold eight brigades: three more are raised by clicks.
		CampaignCourseTests.NewCampaign();
		CampaignCourseTests.RetreatToTheEnd();
		CampaignCourseTests.TakeRewards();
		CampTests.NewBrigade("OnInfantryClick", "SmoothboreMusket");
		CampTests.NewBrigade("OnArtilleryClick", "SmoothboreGun");
		CampTests.NewBrigade("OnArtilleryClick", "SmoothboreGun");
		Tiles.RootController content = Camp.pages.army.corpsContent;
		Assert.Equal(6, content.GetComponentInChildren<Tiles.DivisionElement>().Division.units.Count);
		Component[] tiles = content.GetComponentsInChildren<MonoBehaviour>().Where(tile => tile is Tiles.BrigadeElement || tile is Tiles.DivisionHeader || tile is Tiles.NewBrigade.NormalState).ToArray();
		Assert.Equal(9, tiles.Length);
		// The division's header stands first, then its brigades, then its new brigade.
		Tiles.DivisionElement division = content.GetComponentInChildren<Tiles.DivisionElement>();
		Assert.Equal(new[] { typeof(Tiles.DivisionHeader) }.Concat(Enumerable.Repeat(typeof(Tiles.BrigadeElement), 6)).Append(typeof(Tiles.NewBrigade.NormalState)), tiles.Where(tile => tile.GetComponentInParent<Tiles.DivisionElement>() == division).OrderBy(tile => tile.transform.position.x).Select(tile => tile.GetType()));
		foreach (var (x, y) in new[] { (0.03f, 0.5f), (0.97f, 0.5f), (0.5f, 0.03f), (0.5f, 0.97f) })
		{
			foreach (Component tile in tiles)
			{
				Vector3 point = Scenes.Point(tile, x, y);
				Assert.InRange(point.x, 0f, Screen.width);
				Scenes.Click(point);
				Assert.Same(tile.GetComponentInParent<Tiles.iSelectableElement>(), content.SelectedElement);
			}
		}
		Assert.DoesNotContain("Exception", log.ToString().Substring(log.ToString().IndexOf("Camp2DUIController")));
	}

	[Fact]
	public void EachOfTheCustomCampsOfficerRowsIsPickedByAClickNearItsEdgesAndCorners()
	{
		// A brigade's officer picker lists the custom camp's reserve and academy, eight rows or more, side by side.
		CampTests.ToOwnBattleCamp("OnCustomClick");
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Scenes.Click(army.corpsContent.GetComponentsInChildren<Tiles.BrigadeElement>().First());
		Scenes.Click(army.brigadeInfo.statsState.officerPanel);
		var select = army.brigadeInfo.officerState.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
		MonoBehaviour[] rows = select.GetComponentsInChildren<MonoBehaviour>().Where(row => row is iSelectable).ToArray();
		Assert.True(rows.Length >= 8);
		foreach (var (x, y) in new[] { (0.97f, 0.5f), (0.97f, 0.97f), (0.03f, 0.03f) })
		{
			foreach (MonoBehaviour row in rows)
			{
				Scenes.Click(Scenes.Point(row, x, y));
				Assert.True(((iSelectable)row).Selected);
			}
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void EveryOfficerRowAndEveryTileOfTheCorpsDivisionsTakeTheirOwnClickWithTheBrigadesOrTheCorpsPerksShown()
	{
		CampTests.ToOwnBattleCamp();
		UI.Camp2D.Army.RootController army = Camp.pages.army;
		Tiles.RootController content = army.corpsContent;
		CorpsController corps = ArmyOrderController.instance.PlayerCorps.Single();
		// A new division: each officer row clicked at its right end, then at its left, is picked, and the last one leads it.
		Scenes.Click(content.GetComponentsInChildren<Tiles.DivisionHeader>().Last());
		Scenes.Click(army.divisionNew.statsState.officerPanel);
		var select = army.divisionNew.officerState.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
		MonoBehaviour[] rows = select.GetComponentsInChildren<MonoBehaviour>().Where(row => row is iSelectable).ToArray();
		Assert.Equal(2, rows.Length);
		foreach (float x in new[] { 0.98f, 0.02f })
		{
			foreach (MonoBehaviour row in rows)
			{
				Scenes.Click(Scenes.Point(row, x));
				Assert.True(((iSelectable)row).Selected);
			}
		}
		Scenes.Click(Scenes.Field<Button>(select, "applyButton"));
		Scenes.Click(Scenes.Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(), "createButton"));
		// The first division's page: its officer panel, apart from its stats, gives the command to the reserve's other officer
		// and the division's own goes back to the reserve.
		GOAP.UnitOfficer commander = corps.divisions[0].officer;
		string other = new[] { "Reynolds", "Cutler" }.Single(name => name != corps.divisions[1].officer.LastName);
		Scenes.Click(content.GetComponentsInChildren<Tiles.DivisionHeader>().First());
		Component officer = Scenes.Field<Component>(army.divisionInfo.statsState, "officerPanel");
		BattleScreenTests.AssertApart(officer, Scenes.Field<Component>(army.divisionInfo.statsState, "statsPanel"));
		Scenes.Click(Scenes.Point(officer, 0.1f, 0.1f));
		CampTests.PickOfficer(army.divisionInfo.officerState, other);
		Assert.Equal(other, corps.divisions[0].officer.LastName);
		Assert.Same(commander, PlayerController.instance.GetReserveOfficer(commander.id));
		// The brigades moved into it as far as it has room: its fourth tile is where the perk slots are.
		foreach (Tiles.BrigadeElement brigade in content.GetComponentsInChildren<Tiles.BrigadeElement>())
		{
			CampTests.Drop(brigade, content.GetComponentsInChildren<Tiles.DivisionElement>()[1]);
		}
		Frames(1);
		// The adviser speaks of a brigade without an officer, and his panel is closed.
		Scenes.Click(content.GetComponentsInChildren<Tiles.BrigadeElement>().First(brigade => brigade.Brigade.Officer == null));
		RunUntil(() => AdviceManagerCamp.instance.blocker.activeSelf, 20);
		Scenes.Click(Camp.adviceElements.Single().GetComponentInChildren<Button>());

		// Each tile clicked after a brigade's or the corps' page is shown: the locked new brigade shows its hint.
		Component[] tiles = content.GetComponentsInChildren<MonoBehaviour>().Where(tile => tile is Tiles.BrigadeElement || tile is Tiles.DivisionHeader || tile is Tiles.NewBrigade.NormalState || tile is Tiles.NewBrigade.LockedState).ToArray();
		Assert.Equal(8, tiles.Length);
		foreach (Component shown in new Component[] { content.GetComponentsInChildren<Tiles.BrigadeElement>().Last(), CampTests.CorpsRow(corps) })
		{
			foreach (Component tile in tiles)
			{
				Scenes.Click(shown);
				if (tile is Tiles.NewBrigade.LockedState)
				{
					Assert.Equal("Increase organization skill", CampTests.Hint(tile));
					continue;
				}
				Scenes.Click(tile);
				Assert.Same(tile.GetComponentInParent<Tiles.iSelectableElement>(), content.SelectedElement);
			}
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
