using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A battle's points on the field: each one's marker with the flag of the side that holds it, and the point
/// that the battle's goal names.</summary>
public class PointTests : EngineTest
{
	[Fact]
	public void EachPointsMarkerShowsTheSideThatHoldsItAndTheBattleProgressNamesThePointToHold()
	{
		BattleRunTests.StartShiloh();
		BattleUIController battle = BattleUIController.instance;
		CapturePointHud Marker(string point)
		{
			return battle.level0.capturePointsParent.GetComponentsInChildren<CapturePointHud>().Single(hud => Scenes.Field<MapPoint.ObjectivePoint>(hud, "capturePoint").name == point);
		}
		MapPoint.ObjectivePoint landing = MapPoint.ObjectivesManager.instance.activePoints.Single(point => point.name == "Pittsburg Landing");
		// The church starts in the Confederates' hands, the landing in no one's, the depot in the Union's.
		Assert.Equal(new[] { false, true }, new[] { Marker("Shiloh Church").northFlag, Marker("Shiloh Church").southFlag }.Select(flag => flag.gameObject.activeInHierarchy));
		Assert.DoesNotContain(new[] { Marker("Pittsburg Landing").northFlag, Marker("Pittsburg Landing").southFlag }, flag => flag.gameObject.activeInHierarchy);
		SupplyPointHud depot = battle.level0.boostPointsParent.GetComponentInChildren<SupplyPointHud>();
		Assert.True(depot.flag.gameObject.activeInHierarchy);
		Assert.Same(depot.northFlag, depot.flag.sprite);

		RunUntil(() => landing.Side == ESide.North, 100);
		Frames(1);
		Assert.True(Marker("Pittsburg Landing").northFlag.gameObject.activeInHierarchy);
		Assert.Equal(1f, Marker("Pittsburg Landing").northFlag.color.a);
		BoostPointHud station = battle.level0.boostPointsParent.GetComponentInChildren<BoostPointHud>();
		Assert.True(station.flag.gameObject.activeInHierarchy);
		Assert.Same(station.northFlag, station.flag.sprite);

		Scenes.Click(battle.pages.general.topPanel.transform.Find("battleProgressButton"));
		var goal = battle.windows.battleProgress.GetComponentInChildren<UI.Shared.BattleProgress.GoalElement>();
		Assert.Equal("HOLD SHILOH CHURCH AT THE END OF THE BATTLE.", Scenes.Field<Text>(goal, "description").text);
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
