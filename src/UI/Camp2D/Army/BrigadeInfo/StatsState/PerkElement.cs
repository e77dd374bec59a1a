/*
 * One perk slot in the row on the stats page. Init shows either an assigned perk's image or an
 * empty slot. The component stays enabled only for an empty slot, and because Unity's event system
 * does not send pointer events to disabled components, only empty slots open the perk selection
 * window on a left click. HintGO shows the perk hint only when a perk is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class PerkElement : MouseOver, IPointerClickHandler, iMouseHint {
        [SerializeField]
        private Image perkImg;

        private Skill.Template perk;

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) {
                SelectPerkWnd wnd = Camp2DUIController.instance.pages.army.brigadeInfo.statsState.selectPerkWnd;
                // Stores this slot as the window's opening transform, so the window closes only
                // when an outside action misses both the window and this slot.
                wnd.openTransform = transform;
                wnd.gameObject.SetActive(true);
                if (CampSound.instance != null) {
                    CampSound.instance.Click();
                }
            }
        }

        public void Init(Skill.Template perk, bool isActive) {
            this.perk = perk;
            // Enabled only when no perk is assigned; an assigned perk's slot takes no clicks.
            enabled = perk == null;
            // The override sprite is set only for an assigned perk; null restores the image's
            // default sprite.
            perkImg.overrideSprite = !enabled ? perk.image : null;
            Color color = perkImg.color;
            // Empty slots and active perks are fully opaque; an assigned perk that is not active
            // is drawn at half alpha.
            color.a = (enabled || isActive) ? 1f : 0.5f;
            perkImg.color = color;
        }

        public Skill.Template Perk {
            get { return perk; }
        }

        public RectTransform HintGO {
            get {
                if (perk == null) {
                    return null;
                } else {
                    var hint = Camp2DUIController.instance.mouseHint.perkHint;
                    hint.Init(perk);
                    return hint.GetComponent<RectTransform>();
                }
            }
        }
    }
}
