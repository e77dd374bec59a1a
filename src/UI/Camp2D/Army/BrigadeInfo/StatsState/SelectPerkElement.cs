/*
 * One perk in the perk selection window. Init sets the perk image and a colour for the given
 * state. Only Available leaves the component enabled, so only available perks take clicks, and a
 * click selects the element in its parent SelectPerkGroup. Selected toggles the selection marker
 * and disables the component while selected. HintGO always fills the shared perk hint with this
 * element's perk.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class SelectPerkElement : MouseOver, IPointerClickHandler, iMouseHint, iSelectable {
        public enum EState {
            Blocked,
            Assigned,
            Available,
            Disabled
        }


        public Image perkImg;
        public Color blockedColor;
        public Color assignedColor;
        public Color availableColor;
        public Color disabledColor;
        public GameObject selectGO;

        private Skill.Template perk;

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) {
                GetComponentInParent<SelectPerkGroup>().SelectedPerk = this;
            }
        }

        public void Init(Skill.Template perk, EState state) {
            this.perk = perk;
            // The perk's image is read with no null check, so Init expects a non-null perk.
            perkImg.sprite = perk.image;
            switch (state) {
                case EState.Blocked:
                    enabled = false;
                    perkImg.color = blockedColor;
                    break;
                case EState.Assigned:
                    enabled = false;
                    perkImg.color = assignedColor;
                    break;
                case EState.Available:
                    enabled = true;
                    perkImg.color = availableColor;
                    break;
                case EState.Disabled:
                    enabled = false;
                    perkImg.color = disabledColor;
                    break;
                default: throw new System.Exception("Unknown state " + state);
            }
        }

        public bool Selected {
            get { return selectGO.activeSelf; }
            set {
                // Returning early when nothing changes keeps enabled untouched. For example,
                // deselecting a Blocked element that was never selected leaves it disabled instead
                // of enabling it.
                if (selectGO.activeSelf == value) {
                    return;
                }
                selectGO.SetActive(value);
                // A selected element stops taking clicks; deselecting it enables it again.
                enabled = !value;
            }
        }

        public Skill.Template Perk {
            get { return perk; }
        }

        public RectTransform HintGO {
            get {
                var hint = Camp2DUIController.instance.mouseHint.perkHint;
                hint.Init(perk);
                return hint.GetComponent<RectTransform>();
            }
        }
    }
}
