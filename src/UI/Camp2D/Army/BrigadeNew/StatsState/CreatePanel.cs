/*
 * Shows the gold and recruit cost of creating the brigade being edited. It enables the create
 * button only when the player has enough of both and the weapon is available. Costs are recomputed
 * on enable and, while the panel is active, on each gold or recruit change reported by the player
 * controller. The last totals stay in gold and recruits so the stats root controller can charge
 * exactly what was shown. Destroy detaches the handlers that Start attaches.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UI.Camp2D.Army.BrigadeNew;

namespace UI.Camp2D.Army.BrigadeNew.StatsState
{

    public class CreatePanel: MonoBehaviour
    {
        [SerializeField] private Text createCostGold;
        [SerializeField] private Text createCostRecruits;
        [SerializeField] private Color normalTextColor;
        [SerializeField] private Color disabledTextColor;
        [SerializeField] private Button createButton;
        [SerializeField] private Image horseIcon;
        /// <summary>
        /// Both stay -1 until UpdateCost first runs.
        /// </summary>
        private int gold = -1;
        private int recruits = -1;
        private void Start()
        {
            PlayerController.instance.OnGoldChanged += OnGoldChanged;
            PlayerController.instance.OnRecruitsChanged += OnRecruitsChanged;
        }
        private void OnEnable()
        {
            UpdateCost();
        }
        void OnGoldChanged(int gold)
        {
            // While hidden the panel skips the work; OnEnable recomputes when it is shown again.
            if (gameObject.activeInHierarchy)
                UpdateCost();
        }
        void OnRecruitsChanged(int recruits)
        {
            if (gameObject.activeInHierarchy)
                UpdateCost();
        }


        public void UpdateCost()
        {
            BrigadeModelInitData brigade = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.brigade;

            horseIcon.gameObject.SetActive(brigade.kind == EUnitKind.Cavalry);

            gold = 0;
            recruits = 0;

            // Recruits equal the brigade's whole HP.
            recruits += brigade.IntHP;

            // Cavalry pays horseCost gold per recruit, e.g. 120 recruits at 3 adds 360 gold.
            if (brigade.kind == EUnitKind.Cavalry)
                gold += recruits * CampaignController.instance.CampSettings.horseCost;

            bool weaponAvailable;
            PlayerController.WeaponRec weaponRec =  PlayerController.instance.GetWeapon(brigade.weaponTemplate);
            // A stockCount of -1 adds no weapon gold and counts as available.
            if (weaponRec.stockCount == -1)
            {
                weaponAvailable = true;
            }
            else
            {
                int weaponCount = brigade.WeaponCount;
                // Only the shortfall is bought: with 50 needed, 30 in stock and BuyPrice 4, this
                // adds 80 gold.
                if (weaponRec.stockCount < weaponCount)
                    gold += weaponRec.BuyPrice * (weaponCount - weaponRec.stockCount);
                
                weaponAvailable = weaponRec.HasCount(weaponCount);
            }

            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.statsState.weaponPanel.Available = weaponAvailable;


            var officer = brigade.Officer;
            // An officer not found in the player's reserve is charged by experience.
            if (officer != null &&
                PlayerController.instance.GetReserveOfficer(officer.id) == null)
                gold += Config.gameSettings.officer.GetBuyPrice(officer.Experience);
                


            createCostGold.text = gold.ToString();
            var goldEnough = gold <= PlayerController.instance.Gold;
            createCostGold.color = goldEnough ? normalTextColor : disabledTextColor;


            createCostRecruits.text = recruits.ToString();
            var recruitsEnough = recruits <= PlayerController.instance.Recruits;
            createCostRecruits.color = recruitsEnough ? normalTextColor : disabledTextColor;

            createButton.interactable = goldEnough && recruitsEnough && weaponAvailable;
        }

        public int Gold { get { return gold; } }
        public int Recruits { get { return recruits; } }

        public void Destroy()
        {
            PlayerController.instance.OnGoldChanged -= OnGoldChanged;
            PlayerController.instance.OnRecruitsChanged -= OnRecruitsChanged;
        }
    }

}
