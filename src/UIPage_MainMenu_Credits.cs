/*
 * Credits page that scrolls back to the top each time it opens and returns to no page, with a
 * click sound, on back or Escape.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_Credits : UIPage_Base
{
	[SerializeField]
	private ScrollRect scroll;

	private void OnEnable()
	{
		scroll.verticalNormalizedPosition = 1f;
	}

	public void OnBackClick()
	{
		GlobalSoundManager.instance.PlayClickEffect();
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.None;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackClick();
		}
	}
}
