/*
 * Lets the player set the new brigade's size with a slider whose steps are staff counts per
 * weapon. It writes the resulting HP to the brigade and asks CreatePanel to recompute costs. Init
 * caches the brigade and must run before OnEnable, which sets the slider range and position from
 * the brigade's HP.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace UI.Camp2D.Army.BrigadeNew.StatsState
{
    public class SoldiersPanel: MonoBehaviour
    {
        [SerializeField] private Image kindImage;
        [SerializeField] private Text soldiersLabel;
        [SerializeField] private Text soldiersCountText;
        [SerializeField] private Text maxCountText;
        [SerializeField] private Slider soldiersSlider;
        [SerializeField] private Button incButton;
        [SerializeField] private Button decButton;


        /// <summary>
        /// Set while this code writes slider limits and value, so that UpdateSoldiersText, if
        /// triggered by those writes, leaves brigade.hp unchanged.
        /// </summary>
        private bool ignoreUpdate;
        private BrigadeModelInitData brigade;

        public void Init()
        {
            brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;

            ignoreUpdate = true;
            soldiersLabel.text = StaticKey.Shared.HpLabel(brigade).ToUpper();

            kindImage.sprite = (brigade.Kind == EUnitKind.Cavalry && brigade.Weapon.meleeDamage < Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold) ? 
                brigade.Sprites.kindBig : 
                brigade.Sprites.kindBig;

            // Artillery shows its weapon count instead of HP.
            soldiersCountText.text = (brigade.kind != EUnitKind.Artillery ? brigade.IntHP : brigade.WeaponCount).ToString();
            ignoreUpdate = false;
        }

        void OnEnable()
        {
            maxCountText.text = brigade.weaponTemplate.CountForHP(brigade.entity.MaxHp).ToString();

            ignoreUpdate = true;
            
            // The lowest step is floor(hp.min / cannonRequiredStaff), e.g. 25 / 4 gives 6.
            int minStaff = Mathf.FloorToInt(brigade.entity.createSettings.hp.min / brigade.weaponTemplate.cannonRequiredStaff);
            int maxStaff =  brigade.weaponTemplate.CountForHP(brigade.entity.MaxHp);

            soldiersSlider.minValue = minStaff;
            soldiersSlider.maxValue = maxStaff;
            
            // Maps HP linearly onto the slider: hp 70 between 20 and 120 gives 0.5, placing the
            // handle midway between the steps.
            float progress = (brigade.hp - brigade.entity.createSettings.hp.min )/ (brigade.entity.MaxHp - brigade.entity.createSettings.hp.min);
            soldiersSlider.value = (maxStaff - minStaff) * progress + minStaff;
            ignoreUpdate = false;

            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.statsState.createPanel.UpdateCost();
        }

        public void UpdateSoldiersText()
        {
            if (ignoreUpdate)
                return;

            // HP is the step times cannonRequiredStaff, clamped to hp.min and MaxHp; step 10 with
            // staff 4 gives 40.
            brigade.hp = Mathf.Min( Mathf.Max(soldiersSlider.value * brigade.weaponTemplate.cannonRequiredStaff, brigade.entity.createSettings.hp.min),  brigade.entity.MaxHp);
            soldiersCountText.text = (brigade.kind != EUnitKind.Artillery ? brigade.IntHP : brigade.WeaponCount).ToString();

            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.statsState.createPanel.UpdateCost();
        }
    }
}
