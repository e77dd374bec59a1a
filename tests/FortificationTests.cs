using System.Linq;
using GOAP;
using UnityEngine;
using Xunit;

/// <summary>Shiloh's fortifications: the Union's Sunken Road, taken by the player's order or by the AI's as its mission
/// names it.</summary>
public class FortificationTests : EngineTest
{
	static bool FortifyMark(UnitModel unit)
	{
		return Scenes.Field<GameObject>(Object.FindObjectsOfType<UnitHud>().Single(hud => hud.Unit == unit), "fortify").activeInHierarchy;
	}

	[Fact]
	public void ARightClickOnTheSunkenRoadsMarkerSendsTheSelectedBrigadeIntoItAndASaveLoadsWithTheBrigadeStillInIt()
	{
		BattleRunTests.StartShiloh();
		RunUntil(() => BattleRunTests.Units().Any(unit => unit.strID == "NorthThirdBrigade"), 100);
		UnitModel brigade = BattleRunTests.Units().Single(unit => unit.strID == "NorthThirdBrigade");
		Frames(5);
		CampaignCourseTests.Select(brigade);
		// Only the Union's own work shows its marker to the Union's infantry.
		FortificationHud marker = Object.FindObjectsOfType<FortificationHud>().Single();
		Assert.Equal("Fortifications: strong cover.", CampTests.Hint(marker, BattleUIController.instance.mouseHint.textHint));
		Assert.False(FortifyMark(brigade));

		Scenes.Click(Scenes.Point(marker), 1);
		RunUntil(() => brigade.Fortification != null, 300);
		Fortification road = FortificationsManager.instance.GetFortification("Sunken Road");
		Assert.Same(road, brigade.Fortification);
		Assert.Same(brigade, road.assignedUnit);
		Assert.True(FortifyMark(brigade));
		Assert.False(marker.gameObject.activeSelf);
		Assert.DoesNotContain("Exception", log.ToString());

		string loaded = MissionTests.SaveAndLoad("historicalButton", log);
		brigade = BattleRunTests.Units().Single(unit => unit.strID == "NorthThirdBrigade");
		Frames(10);
		Assert.Equal("Sunken Road", brigade.Fortification?.name);
		Assert.Same(brigade, brigade.Fortification.assignedUnit);
		Assert.True(FortifyMark(brigade));
		Assert.DoesNotContain("Exception", loaded);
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
