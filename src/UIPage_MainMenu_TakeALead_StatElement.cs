/*
 * Shows a stat as a number and as a row of pips. Optional increment and decrement buttons are
 * enabled only when allowed and when the value stays within 0–10.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_TakeALead_StatElement : MonoBehaviour
{
	public Text valueText;
	public GameObject[] valueGO;
	public Button incButton;
	public Button decButton;

	public void Init(int value, bool canDec, bool canInc)
	{
		for (int num = valueGO.Length - 1; num >= 0; num--)
		{
			// Pips below the value are active, e.g. a value of 3 turns on pips 0–2 and hides the
			// rest.
			valueGO[num].SetActive(num < value);
		}
		// Either button may be unassigned, in which case it is skipped.
		if ((bool)decButton)
		{
			decButton.interactable = (canDec && value > 0);
		}
		if ((bool)incButton)
		{
			incButton.interactable = (canInc && value < 10);
		}
		valueText.text = value.ToString();
	}
}
