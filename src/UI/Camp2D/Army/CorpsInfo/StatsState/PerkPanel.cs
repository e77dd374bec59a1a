/*
 * Shows the commander's perk slots and rank progress star on the corps stats view. The commander
 * is expected to have an officer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class PerkPanel : MonoBehaviour
	{
		[SerializeField] private Image starProgress;
		[SerializeField] private PerkElement[] elements;
		[SerializeField] private GameObject noPerksGO;

		public void UpdateContent()
		{
			GOAP.UnitOfficer officer = Camp2DUIController.instance.pages.army.corpsInfo.corps.Commander.officer;

			starProgress.fillAmount = officer.Progress;

			// Slots unlocked by rank: for example, rank index 4 with a corps minimum of 2 gives 3
			// slots. A rank below the minimum clamps to 0.
			int skillsAvailable = Mathf.Max((int)officer.Rank - (int)Config.gameSettings.officer.minRank.corps + 1, 0);

			bool hasPerks = false;
			for (int i = elements.Length - 1; i >= 0; i--)
			{
				PerkElement el = elements[i];

				// Shown slots are the assigned perks plus one empty slot, capped by the unlocked
				// count. With 3 unlocked and 1 assigned, slots 0 and 1 show and slot 2 stays
				// hidden.
				bool enabled = i < skillsAvailable && i < officer.corpsSkills.Count + 1;
				el.gameObject.SetActive(enabled);
				if (enabled)
				{
					hasPerks = true;
					el.Perk = i >= officer.corpsSkills.Count ? null : officer.corpsSkills[i];
				}
			}

			noPerksGO.SetActive(!hasPerks);
		}
	}
}
