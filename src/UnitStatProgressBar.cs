/*
 * Shows a stat's change from startValue to currentValue as layered fill images, with the increase
 * or decrease bar behind the smaller fill.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class UnitStatProgressBar : MonoBehaviour {

	public Image progressSmall;

	public Image progressDecrease;

	public Image progressIncrease;

	public virtual void Init(float startValue, float currentValue) {
		// A gain fills the small bar to the start value and the increase bar to the current value.
		// Otherwise the small bar shows the current value and the decrease bar the start value.
		// Equal values take the decrease branch with both fills equal.
		if (startValue < currentValue) {
			progressSmall.fillAmount = startValue;
			progressIncrease.gameObject.SetActive(true);
			progressIncrease.fillAmount = currentValue;
			progressDecrease.gameObject.SetActive(false);
		} else {
			progressSmall.fillAmount = currentValue;
			progressIncrease.gameObject.SetActive(false);
			progressDecrease.gameObject.SetActive(true);
			progressDecrease.fillAmount = startValue;
		}
	}
}
