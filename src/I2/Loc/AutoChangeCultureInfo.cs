/*
 * Lets the localization manager change the culture info on Start.
 */
using UnityEngine;

namespace I2.Loc
{
	public class AutoChangeCultureInfo : MonoBehaviour
	{
		public void Start(){
			LocalizationManager.EnableChangingCultureInfo (true);
		}
	}
}
