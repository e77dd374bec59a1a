/*
 * Abstract base for the entries of the reputation shop. Init stores the shop item and shows its
 * cost. Each enable clears the selection mark and then follows reputation changes, marking the
 * entry unavailable when buying it would leave too little reputation. A click of any mouse button
 * on an available entry makes it the shop's selected element. OnOrderClick, which subclasses
 * extend, deselects and hides the entry, pays the cost and removes the item from the current
 * stage's list.
 */
namespace UI.Camp2D.Army.FameShop
{
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;

  [RequireComponent(typeof(MouseOver))]
  public abstract class Element : MonoBehaviour, IPointerClickHandler, iSelectable 
  {
    [SerializeField]
    Text costText;


    [SerializeField]
    GameObject disableGo;


    [SerializeField]
    GameObject selectGo;


    // ----- Fields -----

    MouseOver mouseOver;
    RootController root;


    // ----- Values -----

    protected Campaign.ReputationShopItem item;


    // ----- Methods -----

    public virtual void Init(Campaign.ReputationShopItem item)
    {
      // Cache
      this.item = item;


      // Cost
      this.costText.text = item.cost.ToString();
    }

    void Awake()
    {
      // Find components
      this.mouseOver = GetComponent<MouseOver>();
      this.root = this.GetComponentInParent<UI.Camp2D.Army.FameShop.RootController>();
    }

    /// <summary>
    /// Init must have set item before this runs, since the reputation check below reads its cost.
    /// </summary>
    protected virtual void OnEnable()
    {
      // Default
      this.selectGo.SetActive(false);
      this.disableGo.SetActive(false);

      // Subscribe
      PlayerController.instance.OnReputationChanged += this.OnReputationChanged;

      // Update
      this.OnReputationChanged(PlayerController.instance.Reputation);
    }

    protected virtual void OnDisable()
    {
      // Unsubscribe
      PlayerController.instance.OnReputationChanged -= this.OnReputationChanged;
      // Hiding the entry in OnOrderClick runs this method, which is why OnOrderClick first copies
      // item to a local.
      this.item = null;
    }

    void OnReputationChanged(int reputation)
    {
      // With reputation 50 and cost 30, 20 remains: a minimum limit of 10 allows the order, and a
      // limit of 25 blocks it.
      var enableOrder = (reputation - item.cost >= Config.gameSettings.other.reputationShopMinLimit);
      this.disableGo.SetActive(!enableOrder);
      this.mouseOver.enabled = enableOrder;
    }


    // ----- Event handlers -----

    public virtual void OnOrderClick()
    {
      // Save item before deselect
      var item = this.item;


      // Deselect
      this.root.SelectedElement = null;


      // Hide
      this.gameObject.SetActive(false);


      // Pay for reward
      PlayerController.instance.Reputation -= item.cost; 


      // Remove from list
      CampaignController.instance.CurrentStage.reputationShopItems.Remove(item);
    }

    /// <summary>
    /// Any mouse button selects, and entries marked unavailable are ignored.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
      // Check that element is enable for buy
      if(this.disableGo.activeSelf)
        return;

      
      // Select this element
      this.root.SelectedElement = this;
    }


    // ----- iSelectable -----

    public bool Selected
    {
      get
      {
        return this.selectGo.activeSelf;
      }

      set
      {
        // Check state
        if(this.selectGo.activeSelf == value)
          return;


        // Update UI
        this.selectGo.SetActive(value);
      }
    }
  }
}
