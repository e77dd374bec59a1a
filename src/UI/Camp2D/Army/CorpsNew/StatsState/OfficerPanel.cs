/*
 * Fills the commander card of the new-corps page each time it is enabled, using the drafted
 * commander's portrait, rank image, upper-cased rank and name, and progress bar. A left click
 * switches the page to the officer picker and plays a click sound. There is no branch for a
 * missing officer, so the commander made by the corps page's Init must carry one.
 */
namespace UI.Camp2D.Army.CorpsNew.StatsState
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
      var general = Camp2DUIController.instance.pages.army.corpsNew.Commander;
      var officer = general.Officer;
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
      Camp2DUIController.instance.pages.army.corpsNew.State = CorpsNew.RootController.EState.Officer;


      // Play sound
      GlobalSoundManager.instance.PlayClickEffect();
    }
  }
}
