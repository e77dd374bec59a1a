/*
 * A slider button that, while held, moves a Slider by deltaValue once at press and then, after
 * REPEAT_DELAY, keeps moving it at a growing rate. It stops on release or as soon as the slider is
 * no longer interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Element {
	public class SliderButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		private const float REPEAT_DELAY = 0.3f;
		private const float START_SPEED = 2f;
		private const float ACCELERATION_SPEED = 3f;
		
		[SerializeField] private Slider slider;
		[SerializeField] private float deltaValue;
		
		private bool isDown;
		private float repeatStartTime;
		private float lastValue;
		
		private void OnEnable() {
			// Clears isDown so that a press interrupted by disabling does not resume repeating
			// when the button is enabled again.
			isDown = false;
		}
		
		public void OnPointerDown(PointerEventData eventData) {
			if (!slider.interactable) {
				return;
			}
			repeatStartTime = RuntimeVars.realtimeSinceStartup + REPEAT_DELAY;
			isDown = true;
			// Later steps add to lastValue rather than reading slider.value back.
			lastValue = slider.value + deltaValue;
			slider.value = lastValue;
		}
		
		public void OnPointerUp(PointerEventData eventData) {
			isDown = false;
		}
		
		private void Update() {
			if (!isDown) {
				return;
			}
			if (!slider.interactable) {
				isDown = false;
				return;
			}
			if (repeatStartTime > RuntimeVars.realtimeSinceStartup) {
				return;
			}
			// speed = e^(2 + 3t), with t the seconds since repeating began. At t = 0 it is about
			// 7.4 deltaValue per second, and at t = 0.5 about 33.
			float speed = Mathf.Exp(START_SPEED + (RuntimeVars.realtimeSinceStartup - repeatStartTime) * ACCELERATION_SPEED);
			lastValue += deltaValue * RuntimeVars.deltaRealTime * speed;
			slider.value = lastValue;
		}
	}
}
