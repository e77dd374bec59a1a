/*
 * One row of the perk selection window: the perk choices for one skill level, drawn with pooled
 * elements, plus star icons. Init reuses pooled elements, instantiates more from the prefab when
 * the pool is too short, hides the surplus, and sets each element's state from whether the row is
 * interactable and which skill, if any, is assigned. SelectedPerk keeps at most one selected
 * element. It asks the window to refresh only when the row goes from having no selection to having
 * one. Disabling the row clears its selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class SelectPerkGroup : MonoBehaviour {
        public RectTransform elementPrefab;
        public Image[] stars;
        public Color availableColor;
        public Color disabledColor;

        private List<SelectPerkElement> elements = new List<SelectPerkElement>();
        private SelectPerkElement selectedElement;


        public void Init(Skill.Template[] skills, Skill.Template assignedSkill, bool interactable) {
            int i = 0;
            int count = skills.Length;
            // Stars use the available colour when the row can be chosen or already has an assigned
            // skill, and the disabled colour otherwise.
            bool enabled = interactable || assignedSkill != null;
            Color starColor = enabled ? availableColor : disabledColor;
            for (int j = stars.Length - 1; j >= 0; j--) {
                stars[j].color = starColor;
            }
            for (; i < count; i++) {
                SelectPerkElement element;
                // find or create an available element
                if (i < elements.Count) {
                    element = elements[i];
                } else {
                    element = AddElement();
                }
                // show
                element.gameObject.SetActive(true);

                // init
                Skill.Template skill = skills[i];
                SelectPerkElement.EState state;
                // If the row is interactable, every perk is Available. Otherwise, with no assigned
                // skill every perk is Disabled; with an assigned skill, that perk is Assigned and
                // the rest are Blocked.
                if (interactable) {
                    state = SelectPerkElement.EState.Available;
                } else if (assignedSkill == null) {
                    state = SelectPerkElement.EState.Disabled;
                } else if (skill == assignedSkill) {
                    state = SelectPerkElement.EState.Assigned;
                } else {
                    state = SelectPerkElement.EState.Blocked;
                }
                element.Init(skill, state);
            }
            // hide excess elements
            for (; i < elements.Count; i++) {
                elements[i].gameObject.SetActive(false);
            }
        }

        public SelectPerkElement SelectedPerk {
            get { return selectedElement; }
            set {
                if (selectedElement == value) {
                    return;
                }
                // Switching between two perks in a row, or clearing the selection, does not
                // refresh the window. Only the step from no selection to a selection refreshes it,
                // because the next row's interactability depends only on whether this row has a
                // selection.
                bool isSelected = selectedElement == null && value != null;      // not selected before, and selected now
                if (selectedElement != null) {
                    selectedElement.Selected = false;
                }
                selectedElement = value;
                if (selectedElement != null) {
                    selectedElement.Selected = true;
                }
                if (isSelected) {
                    Camp2DUIController.instance.pages.army.brigadeInfo.statsState.selectPerkWnd.UpdateContent();
                }
            }
        }


        private SelectPerkElement AddElement() {
            // The clone is parented next to the prefab with worldPositionStays false, so it
            // follows the same layout.
            RectTransform rt = Instantiate(elementPrefab);
            rt.SetParent(elementPrefab.parent, false);
            SelectPerkElement element = rt.GetComponent<SelectPerkElement>();
            elements.Add(element);
            return element;
        }

        void OnDisable() {
            // Clearing the selection here means the row starts with nothing selected when it is
            // shown again.
            SelectedPerk = null;
        }
    }
}
