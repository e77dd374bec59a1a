/*
 * Reputation shop entry for an officer. The item's asset is read as an officer template to fill
 * the portrait, rank image and name. Ordering creates a new officer from that template and puts
 * him in the player's reserve; the base then pays the cost and removes the item.
 */
namespace UI.Camp2D.Army.FameShop
{
  using UnityEngine;
  using UI.Shared;
  using UnityEngine.UI;
  using GOAP;

  public class OfficerElement : Element
  {
    [SerializeField]
    OfficerPortret officerImage;

    [SerializeField]
    Image rankImage;

    [SerializeField]
    Text officerName;


    // ----- Logic -----

    public override void Init(Campaign.ReputationShopItem item)
    {
      // Parent
      base.Init(item);


      // Save data
      var officerTemplate = item.asset as OfficerTemplate;
      this.officerImage.Init(officerTemplate, RuntimeVars.playerSide);
      this.rankImage.sprite = OfficerTemplate.GetRankImage(officerTemplate.Rank, RuntimeVars.playerSide);
      this.officerName.text = officerTemplate.OfficerName;
    }

    /// <summary>
    /// The officer is built before the base call, which clears item.
    /// </summary>
    public override void OnOrderClick()
    {
      // Create new officer and add to the reserve
      var officer = new UnitOfficer(item.asset as OfficerTemplate);
      Debug.Log("Buy fame officer id=<color=yellow>" + officer.id +"</color>");
      PlayerController.instance.AddReserveOfficer(officer);


      // Parent, including pay cost
      base.OnOrderClick();
    }
  }
}
