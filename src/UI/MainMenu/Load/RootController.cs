/*
 * Back action for the main-menu load page: it plays a click, resets the lobby sound state to 0 and
 * clears the current menu page.
 */
using UnityEngine;

namespace UI.MainMenu.Load
{
	public class RootController : UIPage_Base
	{
		public void OnBack()
		{
			GlobalSoundManager.instance.PlayClickEffect();
			GlobalSoundManager.instance.SetLobbyState(0);
			MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.None;
		}
	}
}
