/*
 * Popup for choosing perks for the brigade's open skill levels, with one SelectPerkGroup for each
 * skill-tree level. On enable, and whenever a row gains a selection, UpdateContent enables the
 * assign button if any row has a selection and re-initialises each row. OnAssignClick appends the
 * selected perks to the ones already assigned, writes the result to both the edited and saved
 * brigades, closes the window and refreshes the stats page. The window closes itself when an
 * outside action misses both the window and the slot that opened it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class SelectPerkWnd : MonoBehaviour {
        public SelectPerkGroup[] groups;
        public Button assignButton;

        [System.NonSerialized]
        public Transform openTransform;

        private BrigadeModelInitData brigade;

        void OnEnable() {
            brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            UpdateContent();
        }

        public void UpdateContent() {
            assignButton.interactable = false;
            int i;
            for (i = groups.Length - 1; i >= 0; i--) {
                if (groups[i].SelectedPerk != null) {
                    assignButton.interactable = true;
                    break;
                }
            }
            Entity.SkillLevel[] levels = brigade.entity.skillTree;
            for (i = groups.Length - 1; i >= 0; i--) {
                Skill.Template[] skills = levels[i].skills;
                Skill.Template skill = i >= brigade.skills.Length ? null : brigade.skills[i];
                // A row is interactable only when no skill is assigned there, it is below the
                // level, and it is either the first free row or the row before it has a selection.
                // For example, with 1 skill assigned and level 3, row 1 is open and row 2 opens
                // once row 1 has a selection. At i 0 the equality check short-circuits before
                // groups[i - 1] is read.
                bool interactable = i >= brigade.skills.Length && i < brigade.level && (i == brigade.skills.Length || groups[i - 1].SelectedPerk != null);
                groups[i].Init(skills, skill, interactable);
            }
        }

        public void OnAssignClick() {
            BrigadeModelInitData savedBrigade = Camp2DUIController.instance.pages.army.brigadeInfo.savedBrigade;
            List<Skill.Template> skillTemplates = new List<Skill.Template>(groups.Length);
            for (int i = 0; i < brigade.skills.Length; i++) {
                skillTemplates.Add(brigade.skills[i]);
            }
            // Collection stops at the first row without a selection. The interactable rule keeps
            // selections contiguous after the assigned perks.
            for (int i = brigade.skills.Length; i < groups.Length; i++) {
                var selected = groups[i].SelectedPerk;
                if (selected == null) {
                    break; // no more skills selected
                }
                var skill = selected.Perk;
                skillTemplates.Add(skill);
                GAUtil.SendSkillSelected(savedBrigade, skill);
            }

            // Two ToArray calls give the edited and saved brigades separate arrays.
            brigade.skills = skillTemplates.ToArray();
            savedBrigade.skills = skillTemplates.ToArray();
            // Only the saved brigade's skills are updated here; the stats UpdateData call below
            // recomputes the clone's skills.
            savedBrigade.UpdateSkills(null);

            Camp2DUIController.instance.pages.army.corpsContent.UpdateSelectedElement();
            gameObject.SetActive(false);
            Camp2DUIController.instance.pages.army.brigadeInfo.statsState.UpdateData();
        }

        void Update() {
            // Closes only when the outside check holds for both the window and the opening slot.
            if (UIUtil.CheckOutsideAction(transform) && UIUtil.CheckOutsideAction(openTransform)) {
                gameObject.SetActive(false);
            }
        }
    }
}
