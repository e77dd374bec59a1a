/*
 * Reputation shop entry that shows a recruit count and, when ordered, gives that many recruits of
 * the current campaign's recruit data.
 */
namespace UI.Camp2D.Army.FameShop
{
  using UnityEngine;
  using UI.Shared;
  using UnityEngine.UI;
  using GOAP;

  public class RecruitsElement : Element
  {
    [SerializeField]
    Text countText;


    // ----- Methods -----

    public override void Init(Campaign.ReputationShopItem item)
    {
      // Parent
      base.Init(item);


      // Count
      this.countText.text = item.count.ToString();
    }

    /// <summary>
    /// Recruits are added while item is still set, and the base call then pays the cost and clears
    /// item.
    /// </summary>
    public override void OnOrderClick()
    {
      // Add rewards
      PlayerController.instance.AddRecruits(
        CampaignController.instance.CurrentRecruitsData,
        item.count
      );


      // Parent, including pay cost
      base.OnOrderClick();
    }
  }
}
