using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BrigadePerks = UI.Camp2D.Army.BrigadeInfo.StatsState;
using CorpsPerks = UI.Camp2D.Army.CorpsInfo.StatsState;

/// <summary>The army page's perks and the corps' stats page, in an own battle's camp and in a campaign's camp after Bull Run.</summary>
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
}
