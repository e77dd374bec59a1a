/*
 * Shows the brigade's saved weapon next to the candidate picked in the weapon list, so each bar
 * compares the current value with the value the selection would give. The weapon state's
 * controller calls UpdateProgress whenever the selection changes. OnEnable captures the saved
 * brigade first, and OnDisable clears it so that calls made while the panel is hidden do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.WeaponState
{
    public class CurrentWeaponPanel : MonoBehaviour, iMouseHint
    {
        [SerializeField] private Text weaponNameText;
        [SerializeField] private Image weaponImage;
        [SerializeField] private UnitStatProgressBar reloadingProgress;
        [SerializeField] private UnitStatProgressBar rangeProgress;
        [SerializeField] private UnitStatProgressBar meleeProgress;
        [SerializeField] private Text meleeText;
        [SerializeField] private Text shopCount;
        [SerializeField] private Text armoryCount;

        BrigadeModelInitData brigade;
        WeaponTemplate weapon;
        public RectTransform HintGO
        {
            get
            {
                var hint = Camp2DUIController.instance.mouseHint.textHint;
                hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
                return hint.rectTransform;
            }
        }

        void OnEnable()
        {
            // Reads the saved brigade, not the edited one, so the panel reflects the weapon the
            // brigade actually holds.
            brigade = Camp2DUIController.instance.pages.army.brigadeInfo.savedBrigade;
            weapon = brigade.weaponTemplate;
            weaponNameText.text = weapon.Name.ToUpper();
            weaponImage.sprite = weapon.weaponImage;
            UpdateProgress();
        }

        void OnDisable()
        {
            brigade = null;
        }

        public void UpdateProgress()
        {
            // Null after OnDisable, so selection changes made while the panel is hidden are
            // ignored.
            if(brigade == null)
                return;
            
            var minmax = brigade.entity.GetMinMaxWeaponData ();

            var selectedElement = Camp2DUIController.instance.pages.army.brigadeInfo.weaponState.SelectedElement;

            // Each bar gets a current and a next value; with no selection the next value equals
            // the current one, and a brigade with no weapon shows 0.
            var currentProgress = brigade.weaponTemplate != null ? 1f - brigade.weaponTemplate.baseReload / minmax.baseReload.max : 0f;
            // Reload is inverted: a baseReload of 10 against a maximum of 40 gives 0.75.
            var nextProgress = selectedElement != null ? 1f - selectedElement.Weapon.baseReload / minmax.baseReload.max : currentProgress;
            reloadingProgress.Init(currentProgress, nextProgress);

            currentProgress = brigade.weaponTemplate != null ? brigade.weaponTemplate.effeciveRangeHint / minmax.effectiveRangeHint.max : 0f;
            nextProgress = selectedElement != null ? selectedElement.Weapon.effeciveRangeHint / minmax.effectiveRangeHint.max : currentProgress;
            rangeProgress.Init(currentProgress, nextProgress);

            // Artillery compares damage and other kinds compare melee damage, for both the current
            // weapon and the candidate.
            currentProgress = brigade.weaponTemplate != null
                ? brigade.kind != EUnitKind.Artillery
                    ? brigade.weaponTemplate.meleeDamage / minmax.meleeDamage.max
                    : brigade.weaponTemplate.damage / minmax.damage.max
                : 0f;
            nextProgress = selectedElement != null
                ? brigade.kind != EUnitKind.Artillery
                    ? selectedElement.Weapon.meleeDamage / minmax.meleeDamage.max
                    : selectedElement.Weapon.damage / minmax.damage.max
                : currentProgress;
            meleeProgress.Init(currentProgress, nextProgress);
            meleeText.text = brigade.kind != EUnitKind.Artillery ? I2.Loc.StaticKey.Shared.Weapon.Melee.ToUpper() : I2.Loc.StaticKey.Shared.Weapon.Damage.ToUpper();
            
            // The stock counts shown are for the brigade's own weapon, not for the selected
            // candidate.
            var stock = PlayerController.instance.GetWeapon(brigade.weaponTemplate);

            shopCount.text = stock.ShopCountText;
            armoryCount.text = stock.StockCountText;
        }
    }
}
