/*
 * Shows the officer card of the division info page and opens the officer picker on a left click.
 * On each enable it reads the saved division's officer. With none, it hides the portrait, rank
 * image and rank text, shows the shared empty-officer name and empties the progress bar; otherwise
 * it fills all of them from the officer. The click sound plays only when a CampSound instance
 * exists.
 */
namespace UI.Camp2D.Army.DivisionInfo.StatsState
{
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;
  using I2.Loc;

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
      // Get data
      var officer = Camp2DUIController.instance.pages.army.divisionInfo.savedDivision.officer;
      // A division may have no officer, so this branch resets every field the other branch fills,
      // and a panel reused for another division shows nothing left over from the previous one.
      if(officer == null)
      {
        // Without data
        this.officerImage.Hide();

        this.rankImage.gameObject.SetActive(false);
        this.rankText.gameObject.SetActive(false);
        this.officerName.text = StaticKey.Shared.EmptyOfficerName;
        this.officerProgress.fillAmount = 0f;
      }
      else
      {
        // With data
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
        this.officerProgress.fillAmount = officer.Progress;
      }
    }


    // ----- Event handlers -----

    public void OnPointerClick(PointerEventData eventData)
    {
      // Check sender
      if(eventData.button != PointerEventData.InputButton.Left)
        return;


      // Change state
      Camp2DUIController.instance.pages.army.divisionInfo.State = DivisionInfo.RootController.EState.Officer;


      // Play sound
      if(CampSound.instance != null)
        CampSound.instance.Click();
    }
  }
}
