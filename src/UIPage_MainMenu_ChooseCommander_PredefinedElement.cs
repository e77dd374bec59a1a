/*
 * Predefined commander card holding seven stat widgets. A left click makes it the CurrentElement
 * of the parent commander page, which deselects the previous card and lays out the row. That page
 * then sets Selected, which applies the card width and shows selectedGO while hiding
 * notSelectedGO, or the reverse.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseCommander_PredefinedElement : MonoBehaviour
	, IPointerClickHandler
	, IPointerDownHandler
	, IPointerUpHandler {

	public GameObject[] selectedGO;
	public GameObject[] notSelectedGO;

    public UIPage_MainMenu_ChooseCommander_GeneralStat pilitics;
    public UIPage_MainMenu_ChooseCommander_GeneralStat economy;
    public UIPage_MainMenu_ChooseCommander_GeneralStat medicine;
    public UIPage_MainMenu_ChooseCommander_GeneralStat training;
    public UIPage_MainMenu_ChooseCommander_GeneralStat organization;
    public UIPage_MainMenu_ChooseCommander_GeneralStat logistics;
    public UIPage_MainMenu_ChooseCommander_GeneralStat reconnaissance;

    /// <summary>
    /// The commander page reads both widths when spacing cards, and Selected applies the same
    /// values as this card's width.
    /// </summary>
    public float selectedWidth;
	public float normalWidth;

	public RectTransform rectTransform;

	public void OnPointerDown( PointerEventData eventData ) { }

	public void OnPointerUp( PointerEventData eventData ) { }

	#region IPointerClickHandler Members

	public void OnPointerClick( PointerEventData eventData ) {
		if ( eventData.button == PointerEventData.InputButton.Left ) {
			// Requires a UIPage_MainMenu_ChooseCommander above this card in the hierarchy.
			GetComponentInParent<UIPage_MainMenu_ChooseCommander>().CurrentElement = this;
		}
	}

	#endregion

	#region Properties (1) 

	public bool Selected {
		set {
			if ( value ) {
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, selectedWidth);
			} else {
				rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, normalWidth);
			}

			for ( int i = this.selectedGO.Length - 1; i >= 0; i-- ) {
				selectedGO[i].SetActive(value);
			}

			for ( int i = this.notSelectedGO.Length - 1; i >= 0; i-- ) {
				notSelectedGO[i].SetActive(!value);
			}
		}
	}

	#endregion Properties 
    }
