/*
 * Side selection page for historical and custom battles. It stores the chosen side in RuntimeVars
 * and moves to the basic difficulty page. On enable it looks up the battle settings picked on the
 * previous page for the current start mode and enables each side's button only if that side has a
 * prefab name. Back returns to the choose page for that mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseSide : UIPage_Base
{
	[SerializeField]
	private Button northButton;
	[SerializeField]
	private Button southButton;

	public void OnNorthClick()
	{
		RuntimeVars.playerSide = ESide.North;
		NextPage();
	}

	public void OnSouthClick()
	{
		RuntimeVars.playerSide = ESide.South;
		NextPage();
	}

	public void OnBackClick()
	{
		// In any other start mode, back does nothing.
		switch (RuntimeVars.startMode)
		{
		case EStartMode.HistoricalBattle:
			MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseHistoricalBattle;
			break;
		case EStartMode.OwnBattle:
			MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseOwnBattle;
			break;
		}
	}

	private void NextPage()
	{
		switch (RuntimeVars.startMode)
		{
		case EStartMode.HistoricalBattle:
		case EStartMode.OwnBattle:
			MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyBasic;
			break;
		default:
			// Any start mode other than historical or custom throws here.
			throw new System.Exception("Unknown mode " + RuntimeVars.startMode);
		}
	}

	private void OnEnable()
	{
		HistoricalBattleSettings historicalBattleSettings = null;
		switch (RuntimeVars.startMode)
		{
		case EStartMode.HistoricalBattle:
			historicalBattleSettings = MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseHistoricalBattle.CurrentScene.Battle;
			break;
		case EStartMode.OwnBattle:
			// Custom battles use the first historical-battle entry of the current scene's battle.
			historicalBattleSettings = MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.CurrentScene.battle.historicalBattle[0];
			break;
		default:
			// For other modes both sides stay selectable and no settings are read.
			northButton.interactable = true;
			southButton.interactable = true;
			return;
		}
		northButton.interactable = !string.IsNullOrEmpty(historicalBattleSettings.northPrefab);
		southButton.interactable = !string.IsNullOrEmpty(historicalBattleSettings.southPrefab);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}
}
