/*
 * Hides the apply and cancel buttons of the stats view whenever the view refreshes its content.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class UpgradePanel : MonoBehaviour
	{
		[SerializeField] private Button applyButton;
		[SerializeField] private Button cancelButton;

		public void UpdateContent()
		{
			bool enabled = false;
			applyButton.gameObject.SetActive(enabled);
			cancelButton.gameObject.SetActive(enabled);
		}
	}
}
