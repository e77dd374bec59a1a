/*
 * Hides the input field's placeholder whenever it has focus or holds text, rechecking this every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldImprove : MonoBehaviour
{
	[SerializeField]
	private InputField inputField;

	private void Update()
	{
		inputField.placeholder.enabled = (!inputField.isFocused && string.IsNullOrEmpty(inputField.text));
	}
}
