/*
 * Main menu's right-hand buttons. The three new-game buttons set RuntimeVars.startMode before
 * changing page, and later pages such as side choice read that mode. Load, options and credits
 * only change page, and exit quits the application.
 */
using UnityEngine;

public class UIPage_MainMenu_RightPanel : UIPage_Base
{
	public GameObject contentGO;

	public void OnNewCampaignClick()
	{
		// The campaign goes to its intro page rather than straight to a side choice.
		RuntimeVars.startMode = EStartMode.CampaignBattle;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.CampaignIntro;
	}

	public void OnHistoricalBattleClick()
	{
		RuntimeVars.startMode = EStartMode.HistoricalBattle;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseHistoricalBattle;
	}

	public void OnOwnBattleClick()
	{
		RuntimeVars.startMode = EStartMode.OwnBattle;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseOwnBattle;
	}

	public void OnLoadClick()
	{
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.Load;
	}

	public void OnOptionsClick()
	{
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.Options;
	}

	public void OnCreditsClick()
	{
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.Credits;
	}

	public void OnExitClick()
	{
		Application.Quit();
	}
}
