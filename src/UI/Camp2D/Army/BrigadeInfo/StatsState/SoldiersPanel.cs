/*
 * Controls how many soldiers or cannons the brigade is reinforced to, and whether the new men are
 * rookies or veterans. Init binds the edited and saved brigades, then sets the stars, label, kind
 * image and count. It shows the rookie and veteran toggles only when the average clamped stat
 * exceeds toggleThreshold, locks the slider at full strength, and restores the last toggle choice
 * from PlayerPrefs. OnEnable sets the slider's range and position from the HP gap, and
 * UpdateSoldiersText turns the slider value back into HP. ignoreUpdate blocks the change handlers
 * while code sets values, and each user change ends in the stats state's UpdateData.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class SoldiersPanel : MonoBehaviour {
        public enum LevelState { None, Rookie, Veteran }

        [SerializeField]
        private GameObject[] stars;

        [SerializeField]
        private Toggle rookieToggle;

        [SerializeField]
        private Toggle veteranToggle;

        [SerializeField]
        private Image kindImage;

        [SerializeField]
        private Text soldiersLabel;

        [SerializeField]
        private Text soldiersCountText;

        [SerializeField]
        private Text maxCountText;

        [SerializeField]
        private Slider soldiersSlider;

        [SerializeField]
        private Button incButton;

        [SerializeField]
        private Button decButton;

        /// <summary>
        /// The average of the five clamped stats must exceed this value. Stats of 20, 10, 15, 18
        /// and 12 average exactly 15, so the toggles stay hidden.
        /// </summary>
        [SerializeField]
        private float toggleThreshold = 15;

        private bool ignoreUpdate;

        #region Members

        private BrigadeModelInitData brigade;
        private BrigadeModelInitData savedBrigade;

        #endregion


        public void Init() {
            brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            savedBrigade = Camp2DUIController.instance.pages.army.brigadeInfo.savedBrigade;

            // Blocks the change handlers while set-up changes the controls.
            ignoreUpdate = true;

            UpdateData();

            float avgCriticalPercent = 
                (brigade.currentData.StaminaClamped + brigade.currentData.EfficiencyClamped + brigade.currentData.MeleeClamped + brigade.currentData.FirearmsClamped + brigade.currentData.MoraleClamped) / 5;

            bool showToggle = false;
            if (avgCriticalPercent > toggleThreshold) {
                showToggle = true;
            }
            rookieToggle.gameObject.SetActive(showToggle);
            veteranToggle.gameObject.SetActive(showToggle);

            soldiersLabel.text = StaticKey.Shared.HpLabel(savedBrigade).ToUpper();

            // At or above the entity's maximum HP, all controls are disabled and the slider is
            // pinned at 1 on a 0 to 1 range.
            if (savedBrigade.hp >= savedBrigade.entity.MaxHp) {
                soldiersSlider.interactable = false;
                incButton.interactable = false;
                decButton.interactable = false;
                soldiersSlider.minValue = 0;
                soldiersSlider.maxValue = 1;
                soldiersSlider.value = 1;
            } else {
                soldiersSlider.interactable = true;
                incButton.interactable = true;
                decButton.interactable = true;
            }
            // Cavalry whose weapon melee damage is below the shock threshold uses the carbine
            // sprite; every other unit uses kindBig.
            kindImage.sprite = brigade.Kind != EUnitKind.Cavalry || 
                               brigade.Weapon.meleeDamage >= Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold ? brigade.Sprites.kindBig : brigade.Sprites.carbineCavalryBig;
            // Artillery shows its weapon count; other kinds show integer HP.
            soldiersCountText.text = (brigade.kind == EUnitKind.Artillery ? brigade.WeaponCount : brigade.IntHP).ToString();

            // Cleared before the toggles are set, so setting them below is not blocked by the
            // flag.
            ignoreUpdate = false;

            if (PlayerPrefs.HasKey("rookie")) {
                // A stored 1 selects rookie and any other stored value selects veteran; with no
                // stored key, rookie is the default.
                int leveling = PlayerPrefs.GetInt("rookie");
                rookieToggle.isOn = (leveling == 1 ? true : false);
                veteranToggle.isOn = (leveling == 1 ? false : true);
            } else {
                rookieToggle.isOn = true;
                veteranToggle.isOn = false;
            }
        }

        void OnEnable() {
            // The maximum count uses the larger of the entity's maximum HP and the current HP.
            maxCountText.text = brigade.weaponTemplate.CountForHP(Mathf.Max(brigade.entity.MaxHp, brigade.hp)).ToString();
            // A non-interactable slider means full strength, so range set-up is skipped and only
            // the stats page is refreshed.
            if (!soldiersSlider.interactable) { // update on veteran selected
                Camp2DUIController.instance.pages.army.brigadeInfo.statsState.UpdateData();
                return;
            }

            ignoreUpdate = true;
            // The minimum is saved HP divided by the staff per cannon, floored; the maximum is the
            // count for the entity's maximum HP. With saved HP 40 and 10 staff per cannon, the
            // minimum is 4.
            int minCannonCount = Mathf.FloorToInt(savedBrigade.hp / brigade.weaponTemplate.cannonRequiredStaff);
            int maxCannonCount = brigade.weaponTemplate.CountForHP(savedBrigade.entity.MaxHp);
            soldiersSlider.minValue = minCannonCount;
            soldiersSlider.maxValue = maxCannonCount;
            // The slider is placed at the fraction of the HP gap already filled. With saved HP 40,
            // maximum 100 and current 70, the fraction is 0.5, so on a 4 to 10 range the value
            // becomes 7.
            float newValuePart = (brigade.hp - savedBrigade.hp) / (savedBrigade.entity.MaxHp - savedBrigade.hp);
            soldiersSlider.value = (maxCannonCount - minCannonCount) * newValuePart + minCannonCount;
            ignoreUpdate = false;
            Camp2DUIController.instance.pages.army.brigadeInfo.statsState.UpdateData();

        }

        #region Event handlers

        public void UpdateSoldiersText() {
            if (ignoreUpdate) {
                return;
            }
            // HP is the slider value times the staff per cannon, kept between the saved HP and the
            // entity's maximum HP. With 10 staff per cannon, a value of 7.5 gives 75.
            brigade.hp = Mathf.Min(Mathf.Max(soldiersSlider.value * brigade.weaponTemplate.cannonRequiredStaff, savedBrigade.hp), brigade.entity.MaxHp);
            soldiersCountText.text = (brigade.kind == EUnitKind.Artillery ? brigade.WeaponCount : brigade.IntHP).ToString();

            Camp2DUIController.instance.pages.army.brigadeInfo.statsState.UpdateData();
        }

        #endregion

        public void UpdateData() {
            int availableStars = brigade.Stars;
            // Star i is active only when i is below the brigade's Stars count.
            for (int i = stars.Length - 1; i >= 0; i--) {
                stars[i].SetActive(i < availableStars);
            }
        }

        public void SetRookie() {
            // Stores 1 for rookie and 0 otherwise; Init reads this key back.
            PlayerPrefs.SetInt("rookie", (rookieToggle.isOn == true ? 1 : 0));
        }

        #region Event handlers

        public void OnLevelChange() {
            if (ignoreUpdate) {
                return;
            }
            Camp2DUIController.instance.pages.army.brigadeInfo.statsState.UpdateData();
        }

        #endregion

        public LevelState State {
            get {
                // Rookie wins if both toggles are on; None is returned only when neither is on.
                if (rookieToggle.isOn) {
                    return LevelState.Rookie;
                } else if (veteranToggle.isOn) {
                    return LevelState.Veteran;
                } else {
                    return LevelState.None;
                }
            }
        }
    }
}
