/*
 * Commander selection page that lays out predefined commander cards in a row around the selected
 * one. Setting CurrentElement deselects the old card and selects the new one, then centres it at x
 * = 0. It then walks outward in both directions, placing each neighbour edge to edge with spacing
 * between them. Back and Escape return to campaign side selection, and Next goes to campaign
 * difficulty.
 */
using System;
using UnityEngine;

public class UIPage_MainMenu_ChooseCommander : UIPage_Base {
	public float spacing;

	/// <summary>
	/// Starts empty; the layout loops move only cards held in this array.
	/// </summary>
	UIPage_MainMenu_ChooseCommander_PredefinedElement[] elements = new UIPage_MainMenu_ChooseCommander_PredefinedElement[0];

	#region Fields (1) 

	private UIPage_MainMenu_ChooseCommander_PredefinedElement currentElement;

	#endregion Fields 

	#region Properties (1) 

	public UIPage_MainMenu_ChooseCommander_PredefinedElement CurrentElement {
		get {return currentElement;}
		set {
			// Reassigning the same card returns early, so the layout is not redone.
			if ( currentElement == value ) return;

			if ( currentElement != null ) currentElement.Selected = false;

			currentElement = value;

			if ( currentElement != null ) {
				currentElement.Selected = true;

				Vector2 pos = currentElement.rectTransform.anchoredPosition;
				pos.x = 0;
				currentElement.rectTransform.anchoredPosition = pos;

				int index = Array.IndexOf( elements, currentElement );
				// Example: selectedWidth 200, spacing 10 and a right neighbour with normalWidth
				// 100 give posX 110 and centre the neighbour at 160. The next card then starts
				// from posX 220, and the left side mirrors this with negated values.
				float posX = currentElement.selectedWidth / 2 + spacing;

				for ( int i = index + 1; i < elements.Length; i++ ) {
					UIPage_MainMenu_ChooseCommander_PredefinedElement el = elements[i];
					pos = el.rectTransform.anchoredPosition;
					pos.x = posX + el.normalWidth / 2;
					el.rectTransform.anchoredPosition = pos;
					posX += el.normalWidth + spacing;
				}

				posX = -currentElement.selectedWidth / 2 - spacing;

				for ( int i = index - 1; i >= 0; i-- ) {
					UIPage_MainMenu_ChooseCommander_PredefinedElement el = elements[i];
					pos = el.rectTransform.anchoredPosition;
					pos.x = posX - el.normalWidth / 2;
					el.rectTransform.anchoredPosition = pos;
					posX -= el.normalWidth + spacing;
				}
			}
		}
	}

	#endregion Properties 

	#region Public Members (3) 

	public void OnBackClick() {
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseSideCampaign;
	}

	public void OnNextClick() {
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyCampaign;
	}

	#endregion Public Members 

	void Update() {
		if ( Input.GetKeyDown( KeyCode.Escape ) ) {
			OnBackClick();
		}
	}

    }
