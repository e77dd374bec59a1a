/*
 * Campaign side picker. It stores the side and moves to campaign difficulty. If a StackPanel
 * exists, it posts the side's sprite index to slot 4 (1 for North, 0 for South). It also logs the
 * choice as an analytics event. Back returns to the peace-time page and hides the panel slot given
 * by id.
 */
using UnityEngine;

public class UIPage_MainMenu_ChooseSideCampaign : UIPage_Base
{
	/// <summary>
	/// Slot number passed to StackPanel.Hide on back. StackPanel acts only on values 1–5.
	/// </summary>
	public int id;

	public void OnNorthClick()
	{
		RuntimeVars.playerSide = ESide.North;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyCampaign;
		StackPanel stackPanel = Object.FindObjectOfType<StackPanel>();
		if (stackPanel != null)
		{
			stackPanel.Post(4, 1);
		}
		GAUtil.LogEvent("StartCampaign", "Side", "North", 1L);
	}

	public void OnSouthClick()
	{
		RuntimeVars.playerSide = ESide.South;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyCampaign;
		StackPanel stackPanel = Object.FindObjectOfType<StackPanel>();
		if (stackPanel != null)
		{
			stackPanel.Post(4, 0);
		}
		GAUtil.LogEvent("StartCampaign", "Side", "South", 1L);
	}

	public void OnBackClick()
	{
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.PeaceTime;
		StackPanel stackPanel = Object.FindObjectOfType<StackPanel>();
		if (stackPanel != null)
		{
			stackPanel.Hide(id);
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}
}
