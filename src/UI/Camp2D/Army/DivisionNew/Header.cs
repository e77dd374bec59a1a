/*
 * Titles the new-division page with the ordinal of the division about to be added to the corps
 * that is shown.
 */
namespace UI.Camp2D.Army.DivisionNew
{
  using UnityEngine;
  using UnityEngine.UI;
  using Shared.SelectOfficer;

  public class Header : MonoBehaviour
  {
    public Text divisionName;


    // ----- Methods -----

    void OnEnable()
    {
      // One more than the divisions already in the corps, so a corps with three divisions gives 4
      // and the title 4th DIVISION.
      var divisionIndex = Camp2DUIController.instance.pages.army.corpsContent.Corps.divisions.Count + 1;
      string divisionString;
      switch(divisionIndex)
      {
        case 1:
        {
          divisionString = "1st";
          break;
        }

        case 2:
        {
          divisionString = "2nd";
          break;
        }

        case 3:
        {
          divisionString = "3rd";
          break;
        }

        default:
        {
          divisionString = divisionIndex + "th";
          break;
        }
      }

      
      this.divisionName.text = divisionString + " DIVISION";
    }
  }
}
