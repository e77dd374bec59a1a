/*
 * Each test starts the Shiloh battle through BattleRunTests, advances frames or runs until a
 * condition holds, and then compares UI texts, found by transform path, with values worked out
 * from the unit models. The expected strings are built with the same rounding the panels are meant
 * to use, so a change in format or rounding fails the asserts. Unit and Text are the shared
 * lookups. Each test ends by checking that the log holds no "Exception".
 */
using System.Linq;
using GOAP;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle screen's information in Shiloh started from the main menu: the selected unit's short and full
/// info, the two sides' strength bar and the hints of the top panel and the order buttons, the deploy page's recon
/// details.</summary>
public class UnitInfoTests : EngineTest
{
	/// <summary>
	/// Single throws when no unit, or more than one unit, has the ID, so a renamed or duplicated
	/// unit fails at once.
	/// </summary>
	static UnitModel Unit(string strID)
	{
		return BattleRunTests.Units().Single(unit => unit.strID == strID);
	}

	/// <summary>
	/// A wrong path makes Find return null, so the GetComponent call throws instead of comparing an
	/// empty text.
	/// </summary>
	static string Text(Component panel, string path)
	{
		return panel.transform.Find(path).GetComponent<Text>().text;
	}

	/// <summary>The seed of the battle's chances: with 8 the division's officer is wounded in the charge, with 1 killed.</summary>
	[Theory]
	[InlineData(8, "WoundedOfficer")]
	[InlineData(1, "DeadOfficer")]
	public void TheSelectedUnitShowsItsMenLossesMoraleAmmunitionAndOfficerAndTheFullInfoItsRankBarsPerksAndWeapon(int seed, string status)
	{
		// The seed is set before the battle starts, so the melee's chances follow it.
		Random.InitState(seed);
		BattleRunTests.StartShiloh();
		Frames(10);
		UnitModel north = Unit("NorthFirstDivision"), cavalry = Unit("NorthFirstCavalry");
		// The division charges the Confederates; in the melee its officer falls.
		BattleRunTests.Charge(north, Unit("SouthFirstDivision"));
		// Either fall ends the wait; the later asserts then check which one the seed produced.
		RunUntil(() => north.officer.wounded || north.officer.dead, 400);
		// The click and the frame after it let the panel refresh before its texts are compared
		// with the model.
		Scenes.Click(BattleUIController.instance.pages.general.rightBottomPanel.transform.Find("speed0Button"));
		Frames(1);
		Assert.True(north.hp < north.MaxHP && north.TotalInflictedDamage >= 1);

		UI.Battle.General.UnitInfo.RootController panel = BattleUIController.instance.pages.general.unitInfoPanel;
		Transform full = panel.transform.Find("fullInfoPanel");
		Assert.False(full.gameObject.activeSelf);
		Assert.Equal(north.IntHP.ToString(), Text(panel, "shortInfoPanel/soldiersValue"));
		Assert.Equal(Mathf.FloorToInt(north.TotalInflictedDamage).ToString(), Text(panel, "shortInfoPanel/killsCountText"));
		Assert.Equal(Mathf.FloorToInt(north.MaxHP - north.hp).ToString(), Text(panel, "shortInfoPanel/casualtiesCountText"));
		// Clamp01 caps morale at 1 and the int cast truncates, so 0.734 gives "73%" and 1.2 gives
		// "100%".
		Assert.Equal((int)(Mathf.Clamp01(north.morale) * 100f) + "%", Text(panel, "shortInfoPanel/moraleText"));
		Assert.Equal((int)(Mathf.Clamp01(north.Condition) * 100f) + "%", Text(panel, "shortInfoPanel/conditionText"));
		// This is an exact float comparison, so the bar must use the same division of current by
		// total ammunition cost.
		Assert.Equal(north.ammunitionCurrentCost / north.ammunitionTotalCost, panel.transform.Find("shortInfoPanel/ammunitionProgress").GetComponent<Image>().fillAmount);
		Assert.Equal(status == "WoundedOfficer", north.officer.wounded);
		Assert.Equal(status == "DeadOfficer", north.officer.dead);
		Assert.Equal(ScriptLocalization.Get("Battle/General/UnitInfo/Short/" + status), Text(panel, "shortInfoPanel/officer/txtStatus"));
		// While the officer is out of action, the curtain is shown and the rank is hidden.
		Assert.Equal(new[] { true, false }, new[] { "curtain", "rank" }.Select(part => panel.transform.Find("shortInfoPanel/officer/" + part).gameObject.activeSelf));

		Scenes.Click(panel.transform.Find("fullInfoButton"));
		Assert.True(full.gameObject.activeSelf);
		Assert.False(panel.transform.Find("shortInfoPanel").gameObject.activeSelf);
		// Only Star0 to Star2 are counted, so this holds only for Stars from 0 to 3.
		Assert.Equal(north.Stars, Enumerable.Range(0, 3).Count(i => full.Find("Star" + i).gameObject.activeSelf));
		// Dividing by 100 and multiplying by 100 leaves the value as a float before flooring, so
		// 57.6 gives "57".
		Assert.Equal(Mathf.FloorToInt(north.ActualData.MoraleClamped / 100f * 100).ToString(), Text(full, "moraleProgress/textValue"));
		Assert.Equal(Mathf.FloorToInt(north.ActualData.MeleeClamped / 100f * 100).ToString(), Text(full, "meleeProgress/textValue"));
		Assert.Equal(north.Weapon.Name, Text(full, "weapon/weaponName"));
		Assert.True(full.Find("perks/noPerks").gameObject.activeSelf);
		// The cavalry brigade shows its perk and its own weapon; the button turns back to the short info.
		CampaignCourseTests.Select(cavalry);
		// Single requires the cavalry to carry exactly one skill.
		Skill.Template perk = ((Skill.ISkillsList)cavalry).Skills.Single();
		var perks = full.GetComponentsInChildren<UI.Battle.General.UnitInfo.FullInfo.PerkElement>();
		Assert.Same(perk, perks.Single().Perk);
		Assert.Same(perk.image, perks.Single().GetComponent<Image>().sprite);
		Assert.Equal(cavalry.Weapon.Name, Text(full, "weapon/weaponName"));
		Scenes.Click(panel.transform.Find("fullInfoButton"));
		Frames(1);
		Assert.False(full.gameObject.activeSelf);
		// Showing the cavalry's men proves the panel followed the new selection.
		Assert.Equal(cavalry.IntHP.ToString(), Text(panel, "shortInfoPanel/soldiersValue"));
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheStrengthBarMovesWithBothSidesLossesAndTheTopPanelsAndOrderButtonsHintsShowTheirNumbersAndKeys()
	{
		BattleRunTests.StartShiloh();
		// The condition is never true, so this runs the full span of 8.
		RunUntil(() => false, 8);
		// Guns count for artillery and men for the others. Units with no hp left and retreating
		// units are left out.
		int Strength(ESide side) => BattleRunTests.Units().Where(unit => unit.side == side && unit.hp > 0 && !unit.flags[(int)EUnitState.Retreating]).Sum(unit => unit.Kind == EUnitKind.Artillery ? unit.WeaponCount : unit.IntHP);
		// For example, North 6000 and South 4000 give 6000 / 10000 = 0.6.
		float Share() => Strength(ESide.North) / (float)(Strength(ESide.North) + Strength(ESide.South));
		UI.Battle.General.RootController general = BattleUIController.instance.pages.general;
		var bar = general.topPanel.GetComponentInChildren<UI.Battle.General.TopPanel.ProgressHud>();
		Image filler = Scenes.Field<Image>(bar, "filler");
		float start = filler.fillAmount;
		Assert.Equal(Share(), start, 3);
		// Here artillery is excluded and hp is not filtered, so at the start the current and full
		// figures in the hint are equal.
		int men = BattleRunTests.Units().Where(unit => unit.side == ESide.North && unit.Kind != EUnitKind.Artillery).Sum(unit => unit.IntHP);
		Assert.StartsWith("Union:\n Soldiers: " + men + "/" + men, CampTests.Hint(bar, Scenes.Field<MouseHint.TextHint>(bar, "hint")));
		Assert.Contains(UserControlsController.currentConfig.missionInfo.ToString(), CampTests.Hint(general.topPanel.transform.Find("battleProgressButton"), BattleUIController.instance.mouseHint.textHint));

		// The Confederates attack; the bar follows each side's men and guns as they fall.
		RunUntil(() => new[] { ESide.North, ESide.South }.All(side => BattleRunTests.Units().Any(unit => unit.side == side && unit.hp < unit.MaxHP - 50)), 300);
		Assert.InRange(filler.fillAmount, Share() - 0.01f, Share() + 0.01f);
		// Comparing to two decimals proves the bar moved by at least about 0.01.
		Assert.NotEqual(start, filler.fillAmount, 2);

		CampaignCourseTests.Select(Unit("NorthFirstDivision"));
		Assert.EndsWith("Key: " + UserControlsController.currentConfig.charge, CampTests.Hint(general.unitActionsPanel.actionButtons.chargeButton, BattleUIController.instance.mouseHint.extendingHint));
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheReconDetailsOpenAndCloseOnTheDeployPageWhoseTotalsStandApart()
	{
		// With start false the battle stays on the deploy page.
		BattleRunTests.StartShiloh(start: false);
		Frames(5);
		var recon = BattleUIController.instance.pages.deploy.GetComponentInChildren<UI.Battle.Deploy.ReconPanel.RootController>();
		GameObject details = recon.transform.Find("Details").gameObject;
		Assert.False(details.activeSelf);
		Scenes.Click(recon.transform.Find("DetailsButton"));
		Assert.True(details.activeSelf);
		// The Confederates' brigades by division, each with its men.
		Assert.Equal(new[] { "Unassigned brigades", "1st" }, details.GetComponentsInChildren<UI.Battle.Deploy.ReconPanel.DivisionElement>().Select(row => Scenes.Field<Text>(row, "divisionName").text));
		// Exactly two texts must read "1500 Soldiers"; a third match or a missing one fails.
		Assert.Equal(2, details.GetComponentsInChildren<Text>().Count(text => text.text == "1500 Soldiers"));
		// Each division's and brigade's line, and each text of a line, stands apart; so do the five totals.
		BattleScreenTests.AssertApart(details.GetComponentsInChildren<Text>());
		BattleScreenTests.AssertApart(recon.transform.Find("BaseInfo").GetComponentsInChildren<Text>());
		// The army panel's five totals stand apart as well, each with its figure.
		Text[] army = BattleUIController.instance.pages.deploy.GetComponentInChildren<UI.Battle.Deploy.ArmyPanel.RootController>().transform.Find("BaseInfo").GetComponentsInChildren<Text>();
		Assert.Equal(5, army.Length);
		Assert.All(army, total => Assert.NotEmpty(total.text));
		BattleScreenTests.AssertApart(army);
		// The same button toggles the details closed again.
		Scenes.Click(recon.transform.Find("DetailsButton"));
		Assert.False(details.activeSelf);
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
