/*
 * Shows one reward notification: Init copies the given string into its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	public class NotificationElement : MonoBehaviour {
		[SerializeField] Text text = null;

		public void Init(string text) {
			this.text.text = text;
		}
	}
}
