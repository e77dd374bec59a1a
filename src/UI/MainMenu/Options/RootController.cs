/*
 * Back action for the options page, which returns the main menu to no page.
 */
namespace UI.MainMenu.Options
{
	public class RootController : UIPage_Base
	{
		public void OnBack()
		{
			MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.None;
		}
	}
}
