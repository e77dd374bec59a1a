using System.Linq;
using GOAP;
using UnityEngine;
using Xunit;

/// <summary>Shiloh's fortifications: the Union's Sunken Road, taken by the player's order, where it spares men under fire,
/// or by the AI's as its mission names it.</summary>
public class FortificationTests : EngineTest
{
	static bool FortifyMark(UnitModel unit)
	{
		return Scenes.Field<GameObject>(Object.FindObjectsOfType<UnitHud>().Single(hud => hud.Unit == unit), "fortify").activeInHierarchy;
	}

	[Fact]
	public void ARightClickOnTheSunkenRoadsMarkerSendsTheSelectedBrigadeIntoItWhereItLosesAboutHalfTheMenOfTheOpenAndASaveLoadsWithTheBrigadeStillInIt()
	{
		BattleRunTests.StartShiloh(start: false);
		UnitModel brigade = SelectTheReinforcement();
		// Only the Union's own work shows its marker to the Union's infantry.
		FortificationHud marker = Object.FindObjectsOfType<FortificationHud>().Single();
		Assert.Equal("Fortifications: strong cover.", CampTests.Hint(marker, BattleUIController.instance.mouseHint.textHint));
		Assert.False(FortifyMark(brigade));

		Scenes.Click(Scenes.Point(marker), 1);
		RunUntil(() => brigade.Fortification != null, 400);
		Fortification road = FortificationsManager.instance.GetFortification("Sunken Road");
		Assert.Same(road, brigade.Fortification);
		Assert.Same(brigade, road.assignedUnit);
		Assert.True(FortifyMark(brigade));
		Assert.False(marker.gameObject.activeSelf);
		// Once its men stand on the road, the Confederate division fires at it; the road's hp falls by what the brigade loses.
		RunUntil(() => Vector2.Distance(brigade.rect.center, road.Center.ConvertPos()) < 1f, 200);
		float roadHp = road.Hp, fortified = LossesUnderFire(brigade);
		Assert.Equal(fortified, roadHp - road.Hp, 0.1f);
		Assert.DoesNotContain("Exception", log.ToString());

		string loaded = MissionTests.SaveAndLoad("historicalButton", log);
		brigade = BattleRunTests.Units().Single(unit => unit.strID == "NorthThirdBrigade");
		Frames(10);
		Assert.Equal("Sunken Road", brigade.Fortification?.name);
		Assert.Same(brigade, brigade.Fortification.assignedUnit);
		Assert.True(FortifyMark(brigade));
		Assert.DoesNotContain("Exception", loaded);

		// The battle restarted, the brigade sent by a right click to the ground beside the marker: in the open the same fire
		// takes about twice the men, as the road's front resistance gives.
		BattleUIController battle = BattleUIController.instance;
		CampaignStartTests.Press(KeyCode.Escape);
		Scenes.Click(battle.windows.menu.normalState.transform.Find("restartButton"));
		BattleScreenTests.ConfirmOk();
		Scenes.WaitForLoad(() => BattleUIController.instance != null && BattleUIController.instance != battle);
		brigade = SelectTheReinforcement();
		road = FortificationsManager.instance.GetFortification("Sunken Road");
		Vector3 spot = road.Center + new Vector3(20f, 0f, 0f);
		CampaignCourseTests.MoveTo(spot);
		RunUntil(() => Vector3.Distance(brigade.Position, spot) < 1f && !brigade.IsMoving, 400);
		Assert.Null(brigade.Fortification);
		float open = LossesUnderFire(brigade);
		Assert.InRange(fortified / open, road.modifiers.frontDamageResistance * 0.6f, road.modifiers.frontDamageResistance * 1.4f);
	}

	/// <summary>Starts the battle from its deploy page with the same seed each time and selects the Union's reinforcement when
	/// it comes.</summary>
	static UnitModel SelectTheReinforcement()
	{
		Random.InitState(43);
		Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		RunUntil(() => BattleRunTests.Units().Any(unit => unit.strID == "NorthThirdBrigade"), 100);
		UnitModel brigade = BattleRunTests.Units().Single(unit => unit.strID == "NorthThirdBrigade");
		Frames(5);
		CampaignCourseTests.Select(brigade);
		return brigade;
	}

	/// <summary>The men that the brigade loses in twenty minutes under the Confederates' fire, which is on it all that time.</summary>
	static float LossesUnderFire(UnitModel brigade)
	{
		UnitModel division = BattleRunTests.Units().Single(unit => unit.strID == "SouthFirstDivision");
		float hp = brigade.hp;
		for (int i = 0; i < 240; i++)
		{
			RunUntil(() => false, 1);
			Assert.Same(brigade, division.Target);
			Assert.False(brigade.flags[(int)EUnitState.MeleeCombat]);
		}
		return hp - brigade.hp;
	}

	[Fact]
	public void TheAIsUnionDivisionTakesTheSunkenRoadThatItsMissionNames()
	{
		BattleRunTests.StartShiloh("southButton");
		Scenes.Click(BattleUIController.instance.pages.cutScene.transform.Find("Skip"));
		Fortification road = BattleLogic.instance.missionManager.CurrentMission.aiFortifications.Single().fortification;
		UnitModel division = BattleRunTests.Units().Single(unit => unit.strID == "NorthFirstDivision");
		Assert.Equal("Sunken Road", road.name);
		Assert.Null(road.assignedUnit);

		RunUntil(() => division.Fortification != null, 100);
		Assert.Same(road, division.Fortification);
		Assert.Same(division, road.assignedUnit);
		Assert.True(FortifyMark(division));
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
