using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy.ReconPanel
{
    /// <summary>
    /// One enemy unit in the recon list; a hidden unit shows only question marks.
    /// </summary>
    public class BrigadeElement : MonoBehaviour
    {
        [SerializeField] Text unitName;
        [SerializeField] Text hpText;
        [SerializeField] Image kindImage;
        [SerializeField] WeaponImage weaponImage;

        public void Init(UnitModelInitData unit)
        {
            if (unit == null)
            {
                unitName.text = hpText.text = "?";
                kindImage.gameObject.SetActive(false);
                weaponImage.gameObject.SetActive(false);
                return;
            }
            unitName.text = unit.Name;
            // Artillery is counted in guns, every other kind in soldiers.
            hpText.text = (unit.Kind == EUnitKind.Artillery ? unit.WeaponCount : unit.IntHP) + " " + I2.Loc.StaticKey.Shared.HpLabel(unit);
            kindImage.sprite = unit.Sprites.normalContrl;
            if (unit.Weapon != null)
                weaponImage.Init(unit.Weapon);
            else
                weaponImage.gameObject.SetActive(false);
        }
    }
}
