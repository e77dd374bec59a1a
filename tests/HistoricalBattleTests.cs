/*
 * Drives a historical battle from the main menu's right panel through the battle list, side page
 * and difficulty page into the loaded level, then presses Start on the deploy page. Every step
 * goes through Scenes.Click so the real handlers run, and each assert reads the statics and
 * singletons those handlers leave behind, such as RuntimeVars, CampaignController and UnitManager.
 */
using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>A historical battle from the main menu's list through the deploy page to the start of the battle.</summary>
public class HistoricalBattleTests : EngineTest
{
	[Fact]
	public void TheSecondBattleChosenFromTheMenuLoadsItsLevelAndStartSpawnsBothArmies()
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		var page = menu.pages.chooseHistoricalBattle;
		var rows = page.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>();
		// Rows keep the list's order, so rows[1] below is Shiloh.
		Assert.Equal(new[] { "BullRun", "Shiloh" }, rows.Select(row => row.Battle.scene));
		// Continue does nothing until a battle is picked.
		Button proceed = Scenes.Field<Button>(page, "continueButton");
		Scenes.Click(proceed);
		Assert.Equal(MainMenuUIController.EPage.ChooseHistoricalBattle, menu.CurrentPage);

		Scenes.Click(rows[1]);
		Scenes.Click(proceed);
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, "northButton"));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		// The level loads over several frames; the predicate marks it ready once the battle UI
		// singleton exists.
		Scenes.WaitForLoad(() => BattleUIController.instance != null);
		Assert.Equal("Shiloh", SceneManager.GetActiveScene().name);
		// Picking North on Shiloh selects the level data named Shiloh_North.
		Assert.Equal("Shiloh_North", CampaignController.instance.CurrentBattle.battleSettings.levelDataName);
		Assert.Equal(EDifficulty.Normal, RuntimeVars.difficultyLevel);
		Assert.True(BattleUIController.instance.pages.deploy.gameObject.activeInHierarchy);
		// No unit exists while the deploy page is up; units appear only after Start.
		Assert.Equal(0, UnitManager.instance.unitsCount);

		Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		Frames(300);
		// Take keeps only the first unitsCount entries of units, the count the manager reports.
		UnitModel[] units = UnitManager.instance.units.Take(UnitManager.instance.unitsCount).ToArray();
		foreach (ESide side in new[] { ESide.North, ESide.South })
		{
			Assert.Contains(units, unit => unit.side == side && unit.kind == EUnitKind.Infantry);
			Assert.Contains(units, unit => unit.side == side && unit.kind == EUnitKind.General);
		}
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.DoesNotContain("missing term", log.ToString());
	}
}
