/*
 * Shows a non-negative stat as a number plus a row of pips, and its Active setter shows or hides
 * the increment and decrement buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseCommander_GeneralStat : MonoBehaviour {

	#region Fields (3) 

	public Text valueText;
	public GameObject[] valueGO;
	/// <summary>
	/// Starts at -1 so the first assignment, even of 0, passes the equality check and draws the
	/// display.
	/// </summary>
	private int statValue = -1;

	#endregion Fields 

	#region Properties (2) 

	public bool Active {
		set {
			incButton.gameObject.SetActive(value);
			decButton.gameObject.SetActive(value);
		}
	}

	public int StatValue {
		get {
			return statValue;
		}
		set {
			int newStatValue = Mathf.Max(0, value);

			if ( statValue == newStatValue ) return;
			statValue = newStatValue;
		
			valueText.text = statValue.ToString();

			// Pip i is lit when i < statValue, so a value of 3 lights indices 0 to 2, and values
			// past the array length light all pips.
			for ( int i = this.valueGO.Length - 1; i >= 0; i-- ) {
				valueGO[ i ].SetActive( i < statValue );

			}
		}
	}

	#endregion Properties 

    public Button incButton;
    public Button decButton;
    }
