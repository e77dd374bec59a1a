/*
 * One entry of the weapon selection list. Init shows a weapon's name, image, stock, shop count,
 * buy price and stat bars scaled against the entity's best values. A left click selects the entry
 * through the enclosing weapon state root, and a double click also applies it. Selected only
 * toggles the highlight object, and the hint describes the weapon set by Init.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeNew.WeaponState
{

    public class StockWeaponElement : MonoBehaviour, IPointerClickHandler, iMouseHint, iSelectable
    {
        [SerializeField] private Text weaponNameText;
        [SerializeField] private Image weaponImage;
        [SerializeField] private Text inStockCountText;
        [SerializeField] private Text inShopCountText;
        [SerializeField] private Text costValueText;
        [SerializeField] private GameObject selectGO;
        [SerializeField] private Image reloadingProgress;
        [SerializeField] private Image rangeProgress;
        [SerializeField] private Image meleeProgress;
        [SerializeField] private Text meleeText;

        private WeaponTemplate weapon;
        /// <summary>
        /// Cached in Awake from the parents; used for the double-click apply.
        /// </summary>
        private RootController root;

        public RectTransform HintGO 
        {
            get
            {
                var hint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.textHint;
                // Relies on Init having set the weapon before the entry is hovered.
                hint.UpdateHint(weapon.PrepareHint(), ESide.Any);
                return hint.rectTransform;
            }
        }

        void Awake()
        {
            root = GetComponentInParent<RootController>();
        }

        public void Init(WeaponTemplate weapon, Entity.MinMaxWeaponData minMaxWeaponData, EUnitKind kind)
        {
            this.weapon = weapon;

            PlayerController.WeaponRec weaponRec = PlayerController.instance.GetWeapon(weapon);

            weaponNameText.text = weapon.Name.ToUpper();
            weaponImage.sprite = weapon.weaponImage;
            inStockCountText.text = weaponRec.StockCountText;
            inShopCountText.text = weaponRec.ShopCountText;
            costValueText.text = weaponRec.BuyPrice.ToString();

            // Reload is inverted so faster weapons fill more, e.g. baseReload 2 against a max of 8
            // gives 0.75.
            reloadingProgress.fillAmount = 1 - weapon.baseReload / minMaxWeaponData.baseReload.max;
            rangeProgress.fillAmount = weapon.effeciveRangeHint / minMaxWeaponData.effectiveRangeHint.max;

            string meleeLabel;
            float meleeProgressValue ;
            // Artillery lists use damage and the damage label; others use meleeDamage and the
            // melee label.
            if (kind == EUnitKind.Artillery)
            {
                meleeLabel = StaticKey.Shared.Weapon.Damage.ToUpper();
                meleeProgressValue = weapon.damage / minMaxWeaponData.damage.max;
            }
            else
            {
                meleeLabel = StaticKey.Shared.Weapon.Melee.ToUpper();;
                meleeProgressValue = weapon.meleeDamage / minMaxWeaponData.meleeDamage.max;
            }
            meleeText.text = meleeLabel;
            meleeProgress.fillAmount = meleeProgressValue;
        }


        public WeaponTemplate Weapon { get { return weapon; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (CampSound.instance != null) CampSound.instance.Click();
            var armyController = GetComponentInParent<RootController>();
            // Selecting first means the apply button state is current before a double click
            // applies.
            armyController.SelectedElement = this;
            // With clickCount 2 the first click already selected this entry; OnApplyClick still
            // refuses when apply is not interactable.
            if (eventData.clickCount > 1)
            {
                root.OnApplyClick();
            }
        }

        public bool Selected 
        {
            get { return selectGO.activeSelf; }
            set
            {
            // Skips SetActive when the highlight already matches.
            if (selectGO.activeSelf == value)
                return;

            selectGO.SetActive(value);
            }
        }

    }
}
