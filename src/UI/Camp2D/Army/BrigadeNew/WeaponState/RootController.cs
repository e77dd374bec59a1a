/*
 * Drives the weapon selection state of the brigade editor. On each enable it collects the entity's
 * weapons that the player can still get, sorts them by price, and fills a pool of list elements
 * that grows as needed and is never shrunk. Selecting an element refreshes the comparison panel
 * and the cost line. Apply writes the selected weapon to the brigade and returns to the stats
 * state, while cancel returns without changes. Destroy detaches the gold handler that Start
 * attaches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace UI.Camp2D.Army.BrigadeNew.WeaponState
{
    public class RootController : MonoBehaviour
    {
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private RectTransform weaponPrefab;
        [SerializeField] private Button applyButton;
        [SerializeField] private CurrentWeaponPanel currentWeaponPanel;
        [SerializeField] private Text weaponCount;
        [SerializeField] private Color normalTextColor;
        [SerializeField] private Color disabledTextColor;
        [SerializeField] private Text weaponCost;
        [SerializeField] private GameObject emptyGo;

        /// <summary>
        /// The editor root found in Awake; its brigade is read in OnEnable, so it must be a parent.
        /// </summary>
        private UI.Camp2D.Army.BrigadeNew.RootController root;
        private StockWeaponElement selectedElement;
        private List<StockWeaponElement> weaponElements = new List<StockWeaponElement>();
        private List <WeaponTemplate> availableWeapons = new List<WeaponTemplate>();
        
        void Awake()
        {
            root = GetComponentInParent<UI.Camp2D.Army.BrigadeNew.RootController>();
        }

        void Start()
        {
            PlayerController.instance.OnGoldChanged += OnGoldChanged;
        }

        /// <summary>
        /// Gold changes can flip affordability, so the cost line is refreshed while visible.
        /// </summary>
        void OnGoldChanged(int gold)
        {
            if (gameObject.activeInHierarchy)
            UpdateCost();
        }

        public void Destroy()
        {
            PlayerController.instance.OnGoldChanged -= OnGoldChanged;
        }
        void OnEnable()
        {
            // Scrolls the list back to the top on each visit.
            scroll.verticalNormalizedPosition = 1f;
  
  
            availableWeapons.Clear();      
            var entity = root.brigade.entity;
                                    
            var weapons = entity.availableWeapons;
            var minMaxData = entity.GetMinMaxWeaponData();
            for (int i = weapons.Length - 1; i >= 0; i--) 
            {
                var w = weapons[i];
                var wRec = PlayerController.instance.GetWeapon(w);
                 // Skips weapons with nothing in shop or stock; a stockCount of -1 keeps the
                 // weapon listed.
                 if (wRec.shopCount <= 0 && wRec.stockCount <= 0 && wRec.stockCount != -1) 
                    continue;
                    
                availableWeapons.Add(w);
            
            }
            
            int count = availableWeapons.Count;
            // Exchange sort by ascending price; weapons with equal price may end in any order.
            for (int i = 0; i < count - 1; ++i)
            {
                for (int j = i + 1; j < count; ++j)
                {
                    if (availableWeapons[i].price > availableWeapons[j].price)
                    {
                        var temp = availableWeapons[j];
                        availableWeapons[j] = availableWeapons[i];
                        availableWeapons[i] = temp; 
                    }
                }
            }
            

            // Reuses existing elements first: with 5 pooled and 3 weapons, elements 0 to 2 are
            // filled and 3 to 4 hidden; with 2 pooled, the second loop creates one more.
            int index = 0;
            int min = availableWeapons.Count;
            for (; index < weaponElements.Count; index++)
            {
                StockWeaponElement weaponElement = weaponElements[index];
                if (index < min)
                {
                    weaponElement.Init(availableWeapons[index], minMaxData, entity.properties.kind);
                    weaponElement.gameObject.SetActive(true);
                } else
                {    
                    weaponElement.gameObject.SetActive(false);
                }
            }
            for (; index < min; index++)
            {
                var weaponElement = AddWeaponElement();
                weaponElement.Init(availableWeapons[index], minMaxData, entity.properties.kind);
            }

            // The empty notice shows only when no weapon qualifies.
            emptyGo.SetActive(min == 0);
            
            UpdateCost();
        }

        void OnDisable()
        {
            // Clearing the selection through the property also deselects the element and refreshes
            // the panel and cost.
            SelectedElement = null;
        }

        StockWeaponElement AddWeaponElement()
        {
            // Clones the prefab into the prefab's own parent without keeping world position; the
            // prefab itself is not added to the pool.
            RectTransform go = (RectTransform)Instantiate(weaponPrefab);
            go.SetParent(weaponPrefab.parent, false);
            StockWeaponElement weaponElement = go.GetComponent<StockWeaponElement>();
            weaponElement.gameObject.SetActive(true);
            weaponElements.Add(weaponElement);
            return weaponElement;
        }

        public StockWeaponElement SelectedElement
        {
            get
            { 
                return selectedElement; 
            }
            set
            {
                // Returns early on the same element, so repeated clicks cause no refresh.
                if (selectedElement == value)
                return;

                if (selectedElement != null)
                    selectedElement.Selected = false;

                selectedElement = value;
                if (selectedElement != null)
                    selectedElement.Selected = true;
                    
                currentWeaponPanel.UpdateProgress();
                UpdateCost();
            }
        }
        void UpdateCost()
        {
            var controller = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew;
            // Without a selection, cost is shown for the brigade's current weapon.
            WeaponTemplate weapon = selectedElement != null ? selectedElement.Weapon : controller.brigade.Weapon;
            PlayerController.WeaponRec weaponRec = PlayerController.instance.GetWeapon(weapon);
            int weaponCount = weapon.CountForHP(controller.brigade.HP);
            
            int price;
            if (weaponRec.stockCount == -1)
            {
                price = 0;
            }
            else
            {
                // Only the missing count is bought: 50 needed, 30 in stock and price 4 gives 80;
                // surplus stock gives 0.
                int toBuy = weaponCount - weaponRec.stockCount;
                if (toBuy < 0)
                    toBuy = 0;
                price = weaponRec.BuyPrice * toBuy;
            }

            weaponCost.text = price.ToString();
            weaponCost.color = price > PlayerController.instance.Gold ? disabledTextColor : normalTextColor;

            this.weaponCount.text = weaponCount.ToString();

            // Apply stays disabled without a selection, even when the current weapon is
            // affordable.
            if (selectedElement == null)
            { 
                applyButton.interactable = false;
                return;
            }
            applyButton.interactable = price <= PlayerController.instance.Gold && weaponRec.HasCount(weaponCount);
        }

        public void OnCancelClick()
        {
            root.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Stats;
        }

        public void OnApplyClick()
        {
            // Guards the double-click path in StockWeaponElement, which calls this directly.
            if (!applyButton.interactable)
                return;
            root.brigade.weaponTemplate = selectedElement.Weapon;
            root.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Stats;
        }
    }
}
