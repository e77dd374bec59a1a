/*
 * Compares the brigade's current weapon with the one selected in the weapon list. Each
 * UnitStatProgressBar gets the current weapon's scaled value and the selected weapon's value,
 * which falls back to the current one when nothing is selected. The weapon state root calls
 * UpdateProgress whenever the selection changes. OnEnable also refreshes the name and image, which
 * stay those of the current weapon.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UI.Camp2D.Army.BrigadeNew;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeNew.WeaponState
{
    public class CurrentWeaponPanel : MonoBehaviour
    {
        [SerializeField] private Text weaponNameText;
        [SerializeField] private Image weaponImage;
        [SerializeField] private UnitStatProgressBar reloadingProgress;
        [SerializeField] private UnitStatProgressBar rangeProgress;
        [SerializeField] private UnitStatProgressBar meleeProgress;
        [SerializeField] private Text meleeText;
        [SerializeField] private Text shopCount;
        [SerializeField] private Text armoryCount;

        void OnEnable()
        {
            var brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;
            weaponNameText.text = brigade.weaponTemplate.Name.ToUpper();
            weaponImage.sprite = brigade.weaponTemplate.weaponImage;
            UpdateProgress();
        }

        public void UpdateProgress()
        {
            var brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;
            var minMaxData = brigade.entity.GetMinMaxWeaponData();
            // Null when no list element is selected.
            StockWeaponElement weapon = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.weaponState.SelectedElement;
            
            // Scaled as on the stats page: 1 minus reload over the entity's maximum reload, so a
            // faster reload gives a fuller bar; a missing weapon template gives 0.
            float brigadeReload = brigade.weaponTemplate != null ? 1f - brigade.weaponTemplate.baseReload / minMaxData.baseReload.max : 0f;
            // Without a selection the second value repeats the first, so the bar shows no
            // difference.
            float brigadeReloadCur = weapon != null ? 1f - weapon.Weapon.baseReload / minMaxData.baseReload.max : brigadeReload;
            reloadingProgress.Init(brigadeReload, brigadeReloadCur);

            float brigadeRange = brigade.weaponTemplate != null ? brigade.weaponTemplate.effeciveRangeHint / minMaxData.effectiveRangeHint.max : 0f;
            float brigadeRangeCur = weapon != null ? weapon.Weapon.effeciveRangeHint / minMaxData.effectiveRangeHint.max : brigadeRange;
            rangeProgress.Init(brigadeRange, brigadeRangeCur);

            // Artillery compares damage and other kinds compare meleeDamage, each divided by the
            // entity's maximum for that stat.
            float meleeDamage = brigade.weaponTemplate != null ? 
                (brigade.kind != EUnitKind.Artillery ? 
                brigade.weaponTemplate.meleeDamage / minMaxData.meleeDamage.max :
                brigade.weaponTemplate.damage / minMaxData.damage.max)
                : 0f;
            float meleeDamageCur = weapon != null ? 
                (brigade.kind != EUnitKind.Artillery ? 
                weapon.Weapon.meleeDamage / minMaxData.meleeDamage.max :
                weapon.Weapon.damage / minMaxData.damage.max)            
                : meleeDamage;
            meleeProgress.Init(meleeDamage, meleeDamageCur);
            meleeText.text = brigade.kind != EUnitKind.Artillery ? StaticKey.Shared.Weapon.Melee.ToUpper() : StaticKey.Shared.Weapon.Damage.ToUpper();


            // Shop and armory counts describe the current weapon, not the selected one.
            PlayerController.WeaponRec weaponRec = PlayerController.instance.GetWeapon(brigade.weaponTemplate);
            shopCount.text = weaponRec.ShopCountText;
            armoryCount.text = weaponRec.StockCountText;
        }

    }
}
