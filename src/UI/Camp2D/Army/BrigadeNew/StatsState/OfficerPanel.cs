/*
 * Each time the panel is enabled, it shows the officer chosen for the new brigade, or an empty
 * placeholder. A left click switches the brigade editor to its officer state.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UI.Camp2D.Army.BrigadeNew;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.BrigadeNew.StatsState
{
    public class OfficerPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private OfficerPortret officerImage;
        [SerializeField] private Image rankImage;
        [SerializeField] private Text rankText;
        [SerializeField] private Text officerName;
        [SerializeField] private Image officerProgress;

        void OnEnable()
        {
            var officer = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.Officer;

            // With no officer, the portrait, rank icon and rank text are hidden, the name shows
            // the empty placeholder and the progress bar is zeroed.
            if (officer == null)
            {
                officerImage.Hide();
                rankImage.gameObject.SetActive(false);
                rankText.gameObject.SetActive(false);
                officerName.text = StaticKey.Shared.EmptyOfficerName;
                officerProgress.fillAmount = 0;
            }
            else
            {
                // The portrait and rank icon are chosen for the player's side.
                officerImage.Init(officer, RuntimeVars.playerSide);
                rankImage.sprite = OfficerTemplate.GetRankImage(officer.Rank, RuntimeVars.playerSide);
                rankImage.gameObject.SetActive(true);
                rankText.text = officer.RankName.ToUpper();
                rankText.gameObject.SetActive(true);
                officerName.FillWithOfficerName(officer.OfficerName.ToUpper());
                officerProgress.fillAmount = officer.Progress;
            }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button opens the officer state; other buttons are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
            return;
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Officer;
        }
    }
}
