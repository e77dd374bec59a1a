using GOAP;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.General.UnitInfo.FullInfo {
	public class PerkPanel : MonoBehaviour {
		public PerkElement[] elements;
		public GameObject noPerksGO;

		private void OnEnable() {
			IUnitDataProvider unitDataProvider = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;
			var skillsList = unitDataProvider as Skill.ISkillsList;
			Skill.Template[] skills = skillsList?.Skills;
			// -1 means the unit has no skill list, so every row is hidden and the no-perks object
			// is shown.
			int skillsCount = skills != null ? skills.Length : -1;

			int level = unitDataProvider.Level;

			for (int i = elements.Length-1; i >= 0; i--) {
				PerkElement element = elements[i];
				// If a unit has less skills than we first initialize its skills, then we first deactivate all skill rows and then activate(show) only those skill rows that the unit has.
				bool elementIsActive = i < skillsCount;
				element.gameObject.SetActive(elementIsActive);
				if (!elementIsActive) {
					continue;
				}

				// Only skills below the unit's level show at full opacity. Level 2 with four
				// skills dims the last two.
				element.Init(skills[i], i < level);
			}
			noPerksGO.SetActive(skillsCount <= 0);
		}
	}
}
