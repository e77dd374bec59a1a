/*
 * Summarizes the brigade's current weapon on the stats page: icon, name, and bars for reload,
 * range and melee or artillery damage, each scaled against the entity's best values, plus shop and
 * armory counts. CreatePanel sets Available to grey the name when the weapon can't be had.
 * Hovering shows the weapon's hint, and a left click opens the weapon selection state.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UI.Camp2D.Army.BrigadeNew;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeNew.StatsState
{
    public class WeaponPanel : MonoBehaviour, IPointerClickHandler, iMouseHint
    {
        [SerializeField] private Image weaponImage;
        [SerializeField] private Text weaponNameText;
        [SerializeField] private Image reloadingProgress;
        [SerializeField] private Image rangeProgress;
        [SerializeField] private Image meleeProgress;
        [SerializeField] private Text meleeText;
        [SerializeField] private Text shopCount;
        [SerializeField] private Text armoryCount;
        [SerializeField] private Color normalTextColor;
        [SerializeField] private Color disabledTextColor;

        public RectTransform HintGO
        {
            get 
            {
                // Reads the brigade on each hover, so the hint follows weapon changes without the
                // panel being re-enabled.
                var brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;
                var weapon = brigade.weaponTemplate;

                var hint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.textHint;
                hint.UpdateHint ( weapon.PrepareHint(), ESide.Any );
                return hint.rectTransform;
            }
        }

        /// <summary>
        /// Values are read only when the panel is enabled, so they refresh after returning from the
        /// weapon state.
        /// </summary>
        void OnEnable()
        {
        
            var brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;
            var weapon = brigade.weaponTemplate;
            var minMaxWeaponData = brigade.entity.GetMinMaxWeaponData();

            weaponImage.sprite = weapon.weaponImage;
            weaponNameText.text = weapon.Name.ToUpper();

            // Reload is inverted so faster weapons fill more: baseReload 3 against a max of 6
            // fills half.
            reloadingProgress.fillAmount = 1 - weapon.baseReload / minMaxWeaponData.baseReload.max;
            rangeProgress.fillAmount = weapon.effeciveRangeHint / minMaxWeaponData.effectiveRangeHint.max;
            
            string meleeLabel;
            float meleeProgressValue ;
            // Artillery is rated by its damage field and other kinds by meleeDamage; the label
            // follows the same choice.
            if (brigade.kind == EUnitKind.Artillery)
            {
                meleeLabel = StaticKey.Shared.Weapon.Damage;
                meleeProgressValue = weapon.damage / minMaxWeaponData.damage.max;
            }
            else
            {
                meleeLabel = StaticKey.Shared.Weapon.Melee;
                meleeProgressValue = weapon.meleeDamage / minMaxWeaponData.meleeDamage.max;
            }
            meleeText.text = meleeLabel.ToUpper();
            meleeProgress.fillAmount = meleeProgressValue;

            
            // Counts come from the player's weapon record as preformatted text.
            PlayerController.WeaponRec weaponRec = PlayerController.instance.GetWeapon(brigade.weaponTemplate);
            shopCount.text = weaponRec.ShopCountText;
            armoryCount.text = weaponRec.StockCountText;

        }

        /// <summary>
        /// Write-only: colours the weapon name normal or disabled.
        /// </summary>
        public bool Available 
        {
            set
            {
                weaponNameText.color = value ? normalTextColor : disabledTextColor;
            }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            // Non-left clicks are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Weapon;
        }
    }
}
