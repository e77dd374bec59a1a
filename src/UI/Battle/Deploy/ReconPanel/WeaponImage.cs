/*
 * Shows a weapon's sprite in the recon panel and supplies the shared text hint filled with that
 * weapon's description. Init must run before the hint is requested.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Deploy.ReconPanel
{
    public class WeaponImage : MonoBehaviour, iMouseHint
    {
        [SerializeField] Image img;

        WeaponTemplate weapon;

        public RectTransform HintGO 
        {
            get
            {
                // The text hint is shared, so its text is rewritten every time this property is
                // read.
                MouseHint.TextHint hint = Controller.Current.StandartHints.textHint;
                hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
                return hint.rectTransform;
            }
        }


        public void Init(WeaponTemplate weapon)
        {
            this.weapon = weapon;
            img.sprite = weapon.weaponImage;
        }
    }
}
