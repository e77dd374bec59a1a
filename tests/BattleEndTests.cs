using System;
using System.Collections.Generic;
using System.Linq;
using GOAP;
using UI.Battle.Window.BattleEnd;
using UI.Battle.Window.BattleEnd.Officers;
using UI.Battle.Window.BattleEnd.Units;
using UI.Shared.BattleProgress;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle-end window of Shiloh as the Union, by clicks: its Units tab's filters, its column headers, and
/// its officers, stats and goals tabs, each row in a place of its own.</summary>
public class BattleEndTests : EngineTest
{
	/// <summary>Runs the battle to its end, where the battle-end window opens.</summary>
	static Transform BattleEnd()
	{
		RunUntil(() => BattleUIController.instance.windowsController.CurrentWindow != null, 1000);
		return Assert.IsType<UI.Battle.Window.BattleEnd.RootController>(BattleUIController.instance.windowsController.CurrentWindow).transform;
	}

	/// <summary>Each figure of the rows (the child named after its column and the suffix) stands under its column's header.</summary>
	static void AssertUnderHeaders(Transform tab, Component[] rows, string suffix, params string[] columns)
	{
		foreach (Component row in rows)
		{
			foreach (string column in columns)
			{
				Assert.Equal(Scenes.Point(tab.Find("sorting/" + column + "Sorting")).x, Scenes.Point(row.transform.Find(column + suffix)).x);
			}
		}
	}

	/// <summary>Opens the officers tab: each row shows its officer's one state, and the toggle of each state hides the
	/// rows of that state alone and shows them again. Gives the rows.</summary>
	static OfficerElement[] AssertOfficersTab(Transform window)
	{
		Scenes.Click(window.Find("tabs/officers"));
		Transform tab = window.Find("officersTab");
		Assert.True(tab.gameObject.activeInHierarchy);
		Assert.False(window.Find("unitsTab").gameObject.activeSelf);
		OfficerElement[] rows = tab.GetComponentsInChildren<OfficerElement>();
		Assert.NotEmpty(rows);
		BattleScreenTests.AssertApart(rows);
		string State(OfficerElement row) => row.officer.dead ? "dead" : row.officer.wounded ? "wounded" : "promouted";
		foreach (OfficerElement row in rows)
		{
			Assert.Equal(new[] { State(row) }, new[] { "wounded", "dead", "promouted" }.Where(state => row.transform.Find(state + "GO").gameObject.activeSelf));
		}
		foreach (string state in new[] { "wounded", "dead", "promouted" })
		{
			Scenes.Click(tab.Find(state + "Toggle"));
			Assert.Equal(rows.Where(row => State(row) != state), tab.GetComponentsInChildren<OfficerElement>());
			Scenes.Click(tab.Find(state + "Toggle"));
			Assert.Equal(rows, tab.GetComponentsInChildren<OfficerElement>());
		}
		return rows;
	}

	/// <summary>Clicks the column's header twice: the tab's rows stand one under another in the column's order, then in
	/// the reverse order, as the header's arrow shows.</summary>
	static void AssertSorts<T>(Transform tab, string column, Comparison<T> compare) where T : Component
	{
		Transform header = tab.Find("sorting/" + column + "Sorting");
		foreach (var (direction, sign) in new[] { (SortingHeader.EDirection.Positive, 1), (SortingHeader.EDirection.Negative, -1) })
		{
			Scenes.Click(header);
			Assert.Equal(direction, header.GetComponent<SortingHeader>().Direction);
			T[] rows = tab.GetComponentsInChildren<T>().OrderByDescending(row => Scenes.Point(row).y).ToArray();
			BattleScreenTests.AssertApart(rows);
			Assert.All(rows.Zip(rows.Skip(1)), pair => Assert.True(sign * compare(pair.First, pair.Second) <= 0, column));
		}
	}

	[Fact]
	public void TheUnitsTabListsOneSideOrBothAndHidesAKindTheOfficersTabListsThePromotedOfficerAndTheGoalsTabTheBattlesGoal()
	{
		BattleRunTests.StartShiloh();
		Transform window = BattleEnd();
		Transform tab = window.Find("unitsTab");
		UnitElement[] Listed() => tab.GetComponentsInChildren<UnitElement>();
		ESide[] both = { ESide.South, ESide.North };
		Assert.Equal(both, Listed().Select(row => row.Side).Distinct().OrderBy(side => side));
		BattleScreenTests.AssertApart(Listed());
		AssertUnderHeaders(tab, Listed(), "ValueText", "name", "soldiers", "kills", "losses");
		float[] Tops() => Listed().Select(row => Scenes.Point(row).y).OrderByDescending(y => y).ToArray();
		// One side's toggle at a time is on: a click on another lists that side alone, and All, clicked again, stays on.
		foreach (var (toggle, sides) in new[] { ("northToggle", new[] { ESide.North }), ("southToggle", new[] { ESide.South }), ("anyToggle", both), ("anyToggle", both) })
		{
			Scenes.Click(tab.Find(toggle));
			Assert.True(tab.Find(toggle).GetComponent<Toggle>().isOn);
			Assert.Equal(sides, Listed().Select(row => row.Side).Distinct().OrderBy(side => side));
		}
		foreach (EUnitKind kind in new[] { EUnitKind.Infantry, EUnitKind.Skirmish, EUnitKind.Artillery, EUnitKind.Cavalry })
		{
			int count = Listed().Length, shown = Listed().Count(row => row.Kind == kind);
			float[] tops = Tops();
			Scenes.Click(tab.Find(kind.ToString().ToLower() + "Toggle"));
			Assert.Equal(count - shown, Listed().Length);
			// The rows left close up from the top.
			Assert.Equal(tops.Take(count - shown), Tops());
			Assert.DoesNotContain(Listed(), row => row.Kind == kind);
			Scenes.Click(tab.Find(kind.ToString().ToLower() + "Toggle"));
			Assert.Equal(shown, Listed().Count(row => row.Kind == kind));
		}

		// The division's officer, out of the fight, is promoted.
		Assert.Contains(AssertOfficersTab(window), row => row.officer.Rank != row.oldRank);

		// The stats tab shows each side's generals one under another, and each side's figures on its own side.
		Scenes.Click(window.Find("tabs/stats"));
		Transform stats = window.Find("statsTab");
		foreach (ESide side in both)
		{
			Component[] shown = stats.Find("generals/" + side.ToString().ToLower() + "Generals").Cast<Transform>().Where(general => general.gameObject.activeInHierarchy).ToArray();
			Assert.Equal(CampaignController.instance.CurrentBattle.stats.units.OfType<GeneralModelInitData>().Count(general => general.Side == side), shown.Length);
			BattleScreenTests.AssertApart(shown);
		}
		Text[] figures = stats.Find("strength").GetComponentsInChildren<Text>().Concat(stats.Find("casualtiesAndLosses").GetComponentsInChildren<Text>()).ToArray();
		BattleScreenTests.AssertApart(figures);
		Assert.All(figures, figure => Assert.Equal(figure.name.StartsWith("north"), Scenes.Point(figure).x < Scenes.Point(stats).x));
		Scenes.Click(window.Find("tabs/goals"));
		Frames(1);
		Assert.False(window.Find("statsTab").gameObject.activeSelf);
		MissionManager.Goal goal = BattleLogic.instance.missionManager.battleObjectives.Single(objective => !objective.IsHidden);
		GoalGroup group = Assert.Single(window.Find("goalsTab").GetComponentsInChildren<GoalGroup>());
		Assert.Equal("VICTORY", Scenes.Field<Text>(group, "type").text);
		Assert.Same(Scenes.Field<Sprite[]>(group, "states")[0], Scenes.Field<Image>(group, "status").sprite);
		GoalElement row = Assert.Single(group.GetComponentsInChildren<GoalElement>());
		Assert.Equal(goal.orObjectives.Single().Message.ToUpper(), Scenes.Field<Text>(row, "description").text);
		Assert.Same(Scenes.Field<Sprite[]>(row, "state")[0], Scenes.Field<Image>(row, "status").sprite);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	/// <summary>At sixty frames a second the Union guns, ordered back, draw the Confederate guns' shells: a volley's muzzle
	/// flashes come over several frames; each drawn effect moves on through its clip by one frame's game time a frame, so
	/// that it holds each clip frame for its frame time; each shell's hit comes when its trail arrives, give or take the
	/// shell's scatter, with the guns' hit sound playing. Each effect and sound is removed once played, and the battle runs on
	/// to its end, where the battle-end window opens.</summary>
	[Fact]
	public void AVolleysShotAndHitsAreDrawnAndRemovedAndTheBattleRunsOnToItsEnd()
	{
		UnityEngine.Random.InitState(1);
		BattleRunTests.StartShiloh();
		Frames(10);
		UnitModel guns = BattleRunTests.Units().Single(unit => unit.side == ESide.North && unit.kind == EUnitKind.Artillery);
		UnitModel enemyGuns = BattleRunTests.Units().Single(unit => unit.side == ESide.South && unit.kind == EUnitKind.Artillery);
		CampaignCourseTests.Select(guns);
		CampaignCourseTests.MoveTo(guns.Position + (guns.Position - enemyGuns.Position).normalized * 200f);
		EffectsRenderer effects = EffectsRenderer.instance;
		IEnumerable<object> Listed(object owner, string items, string count) => Scenes.Field<Array>(owner, items).Cast<object>().Take(Scenes.Field<int>(owner, count));
		EffectRenderer Of(EntityTextureAnimation animation) => animation.rendererID < 0 ? null : Scenes.Field<EffectRenderer[]>(effects, "renderers")[animation.rendererID];
		var drawn = new HashSet<GameObject>();
		var arrivals = new Dictionary<Vector3, float>();
		var shown = new Dictionary<object, int>();
		var flashTimes = new HashSet<float>();
		var flying = new HashSet<object>();
		var hitsAfterArrival = new List<float>();
		var heard = new HashSet<GameObject>();
		while (RuntimeVars.time < 60f)
		{
			Frames(1);
			drawn.UnionWith(UnityEngine.Object.FindObjectsOfType<MeshFilter>().Where(mesh => mesh.name.StartsWith("Effects_") && mesh.gameObject.activeSelf).Select(mesh => mesh.gameObject));
			foreach (object trail in Listed(TrailsRenderer.instance, "trails", "trailsCount"))
			{
				float length = Scenes.Field<float>(trail, "maxDist");
				arrivals[Scenes.Field<Vector3>(trail, "sp1") + Scenes.Field<Vector3>(trail, "forward") * length] = Scenes.Field<float>(trail, "startTime") + length / Scenes.Field<float>(trail, "speed");
			}
			var listed = new Dictionary<object, int>();
			foreach (EffectRenderer renderer in Scenes.Field<EffectRenderer[]>(effects, "renderers").Take(Scenes.Field<int>(effects, "renderersCount")))
			{
				foreach (object effect in Listed(renderer, "effects", "effectsCount"))
				{
					listed[effect] = shown.GetValueOrDefault(effect) + 1;
					Assert.Equal(listed[effect] * RuntimeVars.deltaTime, Scenes.Field<int>(effect, "frameIndex") * Scenes.Field<float>(effect, "frameTime") + Scenes.Field<float>(effect, "nextFrameTime"), 4);
					if (renderer == Of(effects.Artillery))
					{
						flashTimes.Add(RuntimeVars.time);
					}
				}
			}
			shown = listed;
			if (Of(effects.artHitAnimationShell) != null)
			{
				var stillFlying = Listed(Of(effects.artHitAnimationShell), "delayedEffects", "delayedEffectsCount").Select(hit => Scenes.Field<object>(hit, "eData")).ToHashSet();
				foreach (object hit in flying.Except(stillFlying))
				{
					Vector3 at = Scenes.Field<Vector3>(hit, "basePos");
					hitsAfterArrival.Add(RuntimeVars.time - arrivals.Single(arrival => Vector3.Distance(arrival.Key, at) < 0.01f).Value);
					AudioSource[] sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(source => source.isPlaying && source.clip.name == "ArtilleryHit").ToArray();
					Assert.NotEmpty(sounds);
					heard.UnionWith(sounds.Where(source => Vector3.Distance(source.transform.position, at) < 0.01f).Select(source => source.gameObject));
				}
				flying = stillFlying;
			}
		}
		Assert.True(flashTimes.Count > 1 && drawn.Count > 1);
		Assert.NotEmpty(hitsAfterArrival);
		Assert.NotEmpty(heard);
		drawn.UnionWith(heard);
		float scatter = effects.shellHitsMaxMissDistance / effects.artShellTrailsSpeed + RuntimeVars.deltaTime;
		Assert.All(hitsAfterArrival, late => Assert.InRange(late, -scatter, scatter));
		BattleEnd();
		Assert.All(drawn, effect => Assert.False(effect.activeSelf));
		Assert.DoesNotContain("Exception", log.ToString());
	}

	/// <summary>The seed of the battle's chances: with 2 the division's officer is wounded in the melee, with 1 killed.</summary>
	[Theory]
	[InlineData(2, false)]
	[InlineData(1, true)]
	public void EachColumnHeaderSortsItsColumnBothWaysAndAfterTheDivisionsChargeTheOfficersTabListsItsWoundedOrKilledOfficer(int seed, bool killed)
	{
		UnityEngine.Random.InitState(seed);
		BattleRunTests.StartShiloh();
		Frames(10);
		UnitModel[] units = BattleRunTests.Units();
		UnitModel division = units.Single(unit => unit.strID == "NorthFirstDivision");
		BattleRunTests.Charge(division, units.Single(unit => unit.strID == "SouthFirstDivision"));
		Transform window = BattleEnd();
		Transform tab = window.Find("unitsTab");
		AssertSorts<UnitElement>(tab, "name", (a, b) => string.Compare(a.BrigadeName, b.BrigadeName));
		AssertSorts<UnitElement>(tab, "soldiers", (a, b) => a.CurrentSoldiers.CompareTo(b.CurrentSoldiers));
		AssertSorts<UnitElement>(tab, "kills", (a, b) => a.Kills.CompareTo(b.Kills));
		AssertSorts<UnitElement>(tab, "losses", (a, b) => a.Losses.CompareTo(b.Losses));
		Scenes.Click(window.Find("tabs/goods"));
		tab = window.Find("goodsTab");
		// The muskets that the division's brigades lost are saved.
		Assert.True(tab.GetComponentsInChildren<UI.Battle.Window.BattleEnd.Goods.Element>().Length > 1);
		AssertUnderHeaders(tab, tab.GetComponentsInChildren<UI.Battle.Window.BattleEnd.Goods.Element>(), "Text", "name", "rescued", "captured");
		AssertSorts<UI.Battle.Window.BattleEnd.Goods.Element>(tab, "name", (a, b) => string.Compare(a.ElementName, b.ElementName));
		AssertSorts<UI.Battle.Window.BattleEnd.Goods.Element>(tab, "rescued", (a, b) => a.Rescued.CompareTo(b.Rescued));
		AssertSorts<UI.Battle.Window.BattleEnd.Goods.Element>(tab, "captured", (a, b) => a.Captured.CompareTo(b.Captured));

		Assert.Contains(AssertOfficersTab(window), row => row.officer == division.officer && (killed ? row.officer.dead : row.officer.wounded && !row.officer.dead));
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
