/*
 * Main-menu ancestry page. It resets its selection to the default element each time it is enabled.
 * Next and Back move to pages set in the inspector. Back, which Escape also triggers, hides entry
 * id in the StackPanel found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseAncestry : UIPage_Base
{
	public UIPage_MainMenu_ChooseAncestry_Element	defaultElement;

	private UIPage_MainMenu_ChooseAncestry_Element	currentElement;

	public MainMenuUIController.EPage				previousPage, nextPage, presentPage;

	public int										id;

	void	OnEnable()
	{
		CurrentElement = defaultElement;
	}

	public UIPage_MainMenu_ChooseAncestry_Element	CurrentElement
	{
		get
		{
			return currentElement;
		}
		set
		{
			if ( currentElement == value )
				return;

			currentElement = value;
		}
	}

	public void OnBackClick()
	{
		MainMenuUIController.instance.CurrentPage = previousPage;
		// The scene is searched on every back click. If no StackPanel exists, only the page
		// changes.
		StackPanel panel = FindObjectOfType<StackPanel>();
		if (panel != null)
		{
			panel.Hide(id);
		}
	}

	public void OnNextClick()
	{
		MainMenuUIController.instance.CurrentPage = nextPage;
	}

	void	Update()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) )
			OnBackClick();
	}
}
