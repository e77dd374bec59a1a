using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabPage : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	public RectTransform content; 		// page content (panel)
	public Image image;					// page button image
	public Color activeImageColor;		// image color in different states
	public Color passiveImageColor;
	public Text text;					// page button text
	public Color activeTextColor;		// text color in different states
	public Color passiveTextColor;
	[System.NonSerialized] public TabController tabController;	// controller reference (assigned, if not assigned manually, on Awake)
	
	public bool interactable = true;	// can this button be clicked?
	
	// apply active, passive states
	public bool Active {
		set {
			// content, image and text must all be assigned, because the setter uses them without
			// checks.
			content.gameObject.SetActive(value);
			image.color = value ? activeImageColor : passiveImageColor;
			text.color = value ? activeTextColor : passiveTextColor;
		}
	}
	
	// all stuff does in OnPointerClick
	public void OnPointerDown(PointerEventData eventData) {
	}
	public void OnPointerUp(PointerEventData eventData) {
	}
	
	public void OnPointerClick(PointerEventData eventData) {
		// Right and middle clicks are ignored, and so is every click while interactable is false.
		if (eventData.button == PointerEventData.InputButton.Left	// it's a good left button click
			&& interactable) {	// and button is interactable
			// Stays null until TabController.Awake or other code sets it. Until then a click does
			// nothing.
			if (tabController != null) {	// and we have a controller
				// turn page on
				tabController.CurrentPage = this;
				// The click sound plays even when this page was already current.
				if (BattleSound.instance != null) {
					BattleSound.instance.Click();
				}
			}
		}
	}
}
