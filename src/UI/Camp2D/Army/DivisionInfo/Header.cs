/*
 * On each enable, titles the division info page with the saved division's name followed by the
 * word DIVISION.
 */
namespace UI.Camp2D.Army.DivisionInfo
{
  using UnityEngine;
  using UnityEngine.UI;

  public class Header : MonoBehaviour
  {
    [SerializeField]
    Text divisionName;


    // ----- Methods -----

    void OnEnable()
    {
      this.divisionName.text = Camp2DUIController.instance.pages.army.divisionInfo.savedDivision.DivisionName + " DIVISION";
    }
  }
}
