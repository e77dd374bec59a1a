/*
 * Shows the brigade's officer slot on the stats page: portrait, rank image, rank text, name and a
 * progress fill. Each time it is enabled, it reads the edited brigade from the brigade info
 * controller, looks up the minimum officer rank for the brigade's kind, and fills in either the
 * officer's data or an empty slot showing that minimum rank. HintGO gives a hint only for the
 * empty slot, naming the required rank, and returns null when an officer is assigned. A left click
 * switches the brigade info screen to the Officer state.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class OfficerPanel : MonoBehaviour, IPointerClickHandler, iMouseHint {
        [SerializeField]
        private OfficerPortret officerImage;

        [SerializeField]
        private Image rankImage;

        [SerializeField]
        private Text rankText;

        [SerializeField]
        private Text officerName;

        [SerializeField]
        private Image officerProgress;

        [System.NonSerialized]
        public GOAP.UnitOfficer officer;

        /// <summary>
        /// Minimum rank for the brigade's kind. It is set in OnEnable and used both by the
        /// empty-slot display and by the hint.
        /// </summary>
        private EOfficerRank minRank;

        public RectTransform HintGO {
            get {
                if (officer == null) {
                    MouseHint.TextHint hint = Camp2DUIController.instance.mouseHint.textHint;
                    // The {[RANK]} placeholder in the localized text is replaced with the
                    // upper-case name of the minimum rank.
                    hint.UpdateHint(
                        ScriptLocalization.Get("Camp/Army/BrigadeInfo/Stats/MinRankHint").Replace("{[RANK]}", StaticKey.OfficerRank(minRank).ToUpper()),
                        ESide.Any
                    );
                    return hint.rectTransform;
                } else {
                    return null;
                }
            }
        }

        void OnEnable() {
            BrigadeModelInitData brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            minRank = Config.gameSettings.officer.minRank.GetRank(brigade.Kind);
            officer = brigade.officer;
            // Empty slot: the portrait is hidden, the minimum rank's image and name are shown, the
            // name uses the shared placeholder, and the fill is zero.
            if (officer == null) {
                officerImage.Hide();
                rankImage.sprite = OfficerTemplate.GetRankImage(minRank, brigade.Side);
                rankText.text = StaticKey.OfficerRank(minRank).ToUpper();
                officerName.text = StaticKey.Shared.EmptyOfficerName;
                officerProgress.fillAmount = 0;
            } else {
                // Officer branch: rank image and text are explicitly activated, and the fill takes
                // the same Progress value that the tooltip shows out of 100.
                officerImage.Init(officer, brigade.Side);
                rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, brigade.Side);
                rankImage.gameObject.SetActive(true);
                rankText.text = officer.RankName.ToUpper();
                rankText.gameObject.SetActive(true);
                StringUtil.FillWithOfficerName(officerName, officer.OfficerName.ToUpper());
                officerProgress.fillAmount = officer.Progress;
            }
        }

        #region Event handlers

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) {
                Camp2DUIController.instance.pages.army.brigadeInfo.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.Officer;
                // The click sound plays only when a CampSound instance exists.
                if (CampSound.instance != null) {
                    CampSound.instance.Click();
                }
            }
        }

        #endregion
    }
}
