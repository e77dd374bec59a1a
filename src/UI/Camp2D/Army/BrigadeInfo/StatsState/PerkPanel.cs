/*
 * Refreshes the star progress fill and the row of perk slots from the edited brigade. Slot i is
 * shown if a perk is assigned to it, or if it is the first free slot below the brigade level;
 * later free slots and slots at or above the level stay hidden. For example, with 2 skills, level
 * 4 and 5 elements, slots 0 and 1 show perks, slot 2 shows an empty slot, and slots 3 and 4 are
 * hidden. noPerksGO appears only when no slot is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class PerkPanel : MonoBehaviour {
        [SerializeField]
        private Image starProgress;

        [SerializeField]
        private PerkElement[] elements;

        [SerializeField]
        private GameObject noPerksGO;

        [System.NonSerialized]
        public BrigadeModelInitData brigade;


        public void UpdateData() {
            brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            starProgress.fillAmount = UnitUtil.CalcBrigadeProgress(brigade);

            bool hasPerks = false;
            int skillCount = brigade.skills.Length;
            for (int i = elements.Length - 1; i >= 0; i--) {
                PerkElement group = elements[i];
                bool show;
                if (i < skillCount) {
                    // assigned perk
                    show = true;
                } else if (i < brigade.level) {
                    // empty slot
                    show = i == skillCount;
                } else {
                    // locked level
                    show = false;
                }
                group.gameObject.SetActive(show);
                if (show) {
                    hasPerks = true;
                    // Only slots below the skill count get a perk; the one shown empty slot gets
                    // null.
                    Skill.Template skill = i >= brigade.skills.Length ? null : brigade.skills[i];
                    // An assigned perk counts as active only while its index is below the level,
                    // so a perk at or above the current level is drawn faded.
                    bool active = skill != null && i < brigade.level;
                    group.Init(skill, active);
                }
            }
            noPerksGO.SetActive(!hasPerks);
        }
    }
}
