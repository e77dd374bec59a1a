/*
 * Goods row for one weapon that shows its image and supplies the weapon's text hint on mouse
 * hover.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Goods
{
    public class WeaponElement : Element, iMouseHint
    {
        [SerializeField] Image weaponImage;
        
        private WeaponTemplate weapon;

        private MouseHint.TextHint hint
        {
            get
            {
                // Every read returns the single text hint owned by the battle UI controller, so
                // all rows share one hint object.
                return BattleUIController.instance.mouseHint.textHint;
            }
        }

        public RectTransform HintGO
        {
            get
            {
                // Each read refills the shared hint with this row's weapon text before returning
                // its RectTransform, overwriting what any other row put there.
                MouseHint.TextHint h = hint;
                h.UpdateHint(weapon.PrepareHint(), ESide.Any);
                return h.rectTransform;
            }
        }

        public WeaponTemplate Weapon
        {
            get
            {
                return weapon;
            }
            set
            {
                // The setter reads the new weapon's image, so it expects a non-null weapon;
                // setting the same weapon again does nothing.
                if (weapon == value)
                    return;
                weapon = value;
                weaponImage.sprite = weapon.weaponImage;
            }
        }
    }
}
