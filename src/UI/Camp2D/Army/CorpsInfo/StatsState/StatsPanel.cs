/*
 * Writes the selected corps's totals into the stats texts each time the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class StatsPanel : MonoBehaviour
	{
		public Text soldiersCount;
		public Text gunsCount;
		public Text infantryCount;
		public Text artilleryCount;
		public Text cavalryCount;
		public Text divisionsCount;
		public Text brigadesCount;
		public Text killsCount;
		public Text lossesCount;

		private void OnEnable()
		{
			CorpsController corps = Camp2DUIController.instance.pages.army.corpsInfo.corps;

			soldiersCount.text = corps.Soldiers.ToString();
			gunsCount.text = corps.Guns.ToString();
			infantryCount.text = corps.SoldiersInfantry.ToString();
			artilleryCount.text = corps.SoldiersArtillery.ToString();
			cavalryCount.text = corps.SoldiersCavalry.ToString();
			divisionsCount.text = corps.divisions.Count.ToString();
			brigadesCount.text = corps.TotalBrigadesCount.ToString();
			// Inflicted damage is shown with no decimals, so 12.6 becomes 13.
			killsCount.text = corps.TotalInflictedDamage.ToString("f0");
		}
	}
}
