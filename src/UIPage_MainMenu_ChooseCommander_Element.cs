/*
 * Difficulty card whose Selected setter switches between two looks. Selected hides the top and
 * bottom backing and widens the card to selectedWidth. It also applies the selected colours to the
 * label and both lines and shows the description and selectedGO. Deselected reverses each of
 * these, and the pointer handlers take no action.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseCommander_Element : MonoBehaviour
	, IPointerClickHandler
	, IPointerDownHandler
	, IPointerUpHandler {
	public EDifficulty difficulty;

	public Text difficultyText;
	public Color difficultyTextSelectedColor;
	public Color difficultyTextNormalColor;

	public Image difficultyLine1;
	public Image difficultyLine2;
	public Color difficultyLineSelectedColor;
	public Color difficultyLineNormalColor;

	public Text difficultyDescriptionText;

	public GameObject selectedGO;

	public RectTransform backTop;
	public RectTransform backMiddle;
	public RectTransform backBottom;

	public float selectedWidth;
	public float normalWidth;

	public RectTransform rectTransform;

	public void OnPointerDown( PointerEventData eventData ) { }

	public void OnPointerUp( PointerEventData eventData ) { }

	#region IPointerClickHandler Members

	public void OnPointerClick( PointerEventData eventData ) {
		if ( eventData.button == PointerEventData.InputButton.Left ) {
		}
	}

	#endregion

	#region Properties (1) 

	/// <summary>
	/// Set-only, so callers cannot read the state back and must track the selection themselves.
	/// </summary>
	public bool Selected {
		set {
			if ( value ) {
				backTop.gameObject.SetActive( false );
				backBottom.gameObject.SetActive( false );

				rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, selectedWidth );

				difficultyText.color = difficultyTextSelectedColor;

				// Both lines share one colour in each state.
				difficultyLine1.color = difficultyLine2.color = difficultyLineSelectedColor;

				difficultyDescriptionText.gameObject.SetActive( true );

				selectedGO.SetActive( true );
			} else {
				backTop.gameObject.SetActive( true );
				backBottom.gameObject.SetActive( true );

				rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, normalWidth );

				difficultyText.color = difficultyTextNormalColor;

				difficultyLine1.color = difficultyLine2.color = difficultyLineNormalColor;

				difficultyDescriptionText.gameObject.SetActive( false );

				selectedGO.SetActive( false );
			}
		}
	}

	#endregion Properties 
}
