/*
 * Fills the officer card of the new-division page from the draft division's officer each time it
 * is enabled: portrait, rank image, upper-cased rank and name, and progress. A left click opens
 * the officer picker. There is no branch for a missing officer, so the draft made by Init must
 * have one, and no click sound is played here.
 */
namespace UI.Camp2D.Army.DivisionNew.StatsState
{
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;

  public class OfficerPanel : MonoBehaviour, IPointerClickHandler
  {
    [SerializeField]
    OfficerPortret officerImage;

    [SerializeField]
    Image rankImage;

    [SerializeField]
    Text rankText;

    [SerializeField]
    Text officerName;


    [SerializeField]
    Image officerProgress;


    // ----- Methods -----

    void OnEnable()
    {
      // Update gui
      var division = Camp2DUIController.instance.pages.army.divisionNew.Division;
      var officer = division.officer;
      this.officerImage.Init(
        officer, 
        RuntimeVars.playerSide
      );
      this.rankImage.sprite = OfficerTemplate.GetRankImage(
        officer.Rank,
        RuntimeVars.playerSide
      );
      this.rankImage.gameObject.SetActive(true);

      this.rankText.text = officer.RankName.ToUpper();
      this.rankText.gameObject.SetActive(true);

      StringUtil.FillWithOfficerName(this.officerName, officer.OfficerName.ToUpper());
      // Progress is used directly as the image's fill fraction.
      this.officerProgress.fillAmount = officer.Progress;
    }


    // ----- Event handlers -----

    public void OnPointerClick(PointerEventData eventData)
    {
      // Check sender
      if(eventData.button != PointerEventData.InputButton.Left)
        return;


      // Change state
      Camp2DUIController.instance.pages.army.divisionNew.State = DivisionNew.RootController.EState.Officer;
    }
  }
}
