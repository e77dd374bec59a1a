/*
 * Shows and checks the gold needed to found the drafted corps. The price is zero when the
 * commander's officer is already in the player's reserve, and otherwise it is his buy price for
 * his experience. The total is recomputed on enable and on each gold change while the panel is
 * visible. That sets the cost colour and disables the create button when the player cannot pay,
 * and Gold hands the last total to the create click.
 */
namespace UI.Camp2D.Army.CorpsNew.StatsState
{
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;

  public class CreatePanel : MonoBehaviour
  {
    [SerializeField]
    Text createCostGold;

    [SerializeField]
    Color normalTextColor;

    [SerializeField]
    Color disabledTextColor;


    [SerializeField]
    Button createButton;


    // ----- Fields -----

    int gold = -1;


    // ----- Methods -----

    void Start()
    {
      // Start runs once per component, so this subscribes once; Destroy removes it.
      PlayerController.instance.OnGoldChanged += this.OnGoldChanged;
    }

    void OnEnable()
    {
      this.UpdateCost();
    }

    void OnGoldChanged(int gold)
    {
      // Hidden panels skip the update, and OnEnable catches up when they are shown again.
      if(this.gameObject.activeInHierarchy)
        this.UpdateCost();
    }

    public void UpdateCost()
    {
      var general = Camp2DUIController.instance.pages.army.corpsNew.Commander;

      // Reset field
      this.gold = 0;

      // Gold
      var officer = general.Officer;
      if(officer != null)
      {
        // Check office in the reserve
        if(PlayerController.instance.GetReserveOfficer(officer.id) == null)
        {
          this.gold += Config.gameSettings.officer.GetBuyPrice(officer.Experience);
        }
      }
      

      // Update cost
      createCostGold.text = this.gold.ToString();
      // Equality passes: a cost of 120 with exactly 120 gold keeps the button active.
      var haveGoldEnought = this.gold <= PlayerController.instance.Gold;
      this.createCostGold.color = haveGoldEnought ? this.normalTextColor : this.disabledTextColor;
      this.createButton.interactable = haveGoldEnought;
    }

    public int Gold
    {
      get
      {
        return this.gold;
      }
    }


    // ----- Clean -----

    public void Destroy()
    {
      PlayerController.instance.OnGoldChanged -= this.OnGoldChanged;
    }
  }
}
