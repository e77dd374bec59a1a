using System.Linq;
using GOAP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Orders to the units of a historical battle started from the main menu, given with the mouse and the keys.</summary>
public class DeploymentTests : EngineTest
{
	/// <summary>Leaves the battle for the main menu, as its menu does, so that the next test finds no battle left.</summary>
	public override void Dispose()
	{
		if (BattleUIController.instance != null)
		{
			LevelManager.LoadMainMenu();
			Frames(60);
		}
		base.Dispose();
	}

	/// <summary>Boots, picks the second historical battle as the North, starts it from the deploy page.</summary>
	static void StartBattle()
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("HistoricalBattle"));
		Scenes.Click(menu.pages.chooseHistoricalBattle.GetComponentsInChildren<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>()[1]);
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseHistoricalBattle, "continueButton"));
		Scenes.Click(Scenes.Field<Button>(menu.pages.chooseSideBasic, "northButton"));
		Scenes.Click(menu.pages.chooseDifficultyBasic.transform.Find("OnNormalClick"));
		for (int i = 0; i < 600 && (BattleUIController.instance == null || Object.FindObjectOfType<LoadingScreen>() != null); i++)
		{
			Frames(1);
		}
		Scenes.Click(BattleUIController.instance.pages.deploy.transform.Find("Start"));
		Frames(10);
	}

	static BaseHud Hud(string strID)
	{
		return Object.FindObjectsOfType<BaseHud>().First(hud => hud.Unit.strID == strID);
	}

	static void RightClick(Vector3 screen)
	{
		Input.SetMousePosition(screen);
		Frames(1);
		Input.SetMouseButton(1, true);
		Frames(1);
		Input.SetMouseButton(1, false);
		Frames(1);
	}

	static void Key(KeyCode key)
	{
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(1);
	}

	[Fact]
	public void OrdersGivenWithTheMouseButtonsAndKeysShowInTheUnitsStateAndPlace()
	{
		StartBattle();
		GameInputController input = GameInputController.instance;
		UnitModel infantry = Hud("NorthFirstDivision").Unit, cavalry = Hud("NorthFirstCavalry").Unit, enemy = Hud("SouthFirstDivision").Unit;
		Scenes.Click(Hud("NorthFirstDivision"));
		Assert.Equal(new[] { infantry }, input.selectedUnits);
		Key(UserControlsController.currentConfig.movementMode);
		Assert.Equal(EMovementMode.Run, infantry.movementMode);

		float enemyHp = enemy.hp;
		RightClick(Hud("SouthFirstDivision").transform.position);
		Assert.Contains(infantry.actions, action => action is GOAP.Action.RangeAttack);
		Frames(100);
		Assert.True(enemy.hp < enemyHp);

		Vector3 before = infantry.Position;
		Scenes.Click(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.fallbackButton);
		Frames(100);
		Assert.True(infantry.flags[(int)EUnitState.Fallback]);
		Assert.NotEqual(before, infantry.Position);

		Input.SetKey(KeyCode.LeftControl, true);
		Scenes.Click(Hud("NorthFirstCavalry"));
		Input.SetKey(KeyCode.LeftControl, false);
		Assert.Equal(new[] { infantry, cavalry }, input.selectedUnits);
		var ground = new Vector3(-50, 0, -60);
		float infantryFrom = Vector3.Distance(infantry.Position, ground), cavalryFrom = Vector3.Distance(cavalry.Position, ground);
		RightClick(RuntimeVars.sceneCamera.WorldToScreenPoint(ground));
		Frames(100);
		Assert.True(Vector3.Distance(infantry.Position, ground) < infantryFrom - 1f);
		Assert.True(Vector3.Distance(cavalry.Position, ground) < cavalryFrom - 1f);

		Key(UserControlsController.currentConfig.holdFire);
		Assert.All(input.selectedUnits, unit => Assert.True(unit.flags[(int)EFlag.HoldFire]));
		Key(UserControlsController.currentConfig.holdFire);
		Assert.All(input.selectedUnits, unit => Assert.False(unit.flags[(int)EFlag.HoldFire]));

		Assert.DoesNotContain("Exception", log.ToString());
	}
}
