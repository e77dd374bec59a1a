/*
 * Campaign intro page. Next goes to the WestPointAcademy page, while Back or Escape sets the
 * current page to None.
 */
using UnityEngine;

public class UIPage_MainMenu_CampaignIntro : UIPage_Base
{
	public void OnNextClick()
	{
		MainMenuUIController.instance.CurrentPage = MainMenuUIController.EPage.WestPointAcademy;
	}

	public void	OnBackClick()
	{
		MainMenuUIController.instance.CurrentPage = MainMenuUIController.EPage.None;
	}

	void	Update()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) )
			OnBackClick();
	}
}
