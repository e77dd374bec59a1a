/*
 * Switches the current language to _Language, but only when HasLanguage accepts it.
 */
using UnityEngine;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage")]
	public class SetLanguage : MonoBehaviour
	{
		public string _Language;

		private void OnClick(){
			ApplyLanguage ();
		}

		public void ApplyLanguage(){
			if (LocalizationManager.HasLanguage (_Language, true, true))
				LocalizationManager.CurrentLanguage = _Language;
		}
	}
}
